using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    // The elements a commander's blueprint may carry and the components the commander set-up
    // (CommanderInitializer) gives for each; an element is found among the commander element's data
    // by its key (its type's name).

    /// <summary>
    /// Data of the colour the entity is shown in.
    /// </summary>
    [AttributeType]
    public sealed class EntityColorAttributes : ObjectBase
    {
        public static readonly string Key = nameof(EntityColorAttributes);
    }

    public sealed class EntityColorComponent
    {
        public EntityColorAttributes Attributes;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityColorComponent Reserve(EntityColorAttributes attributes)
        {
            return new EntityColorComponent { Attributes = attributes };
        }
    }

    /// <summary>
    /// Data of the animations the entity plays.
    /// </summary>
    [AttributeType]
    public sealed class AnimationAttributes : ObjectBase
    {
        public static readonly string Key = nameof(AnimationAttributes);
    }

    public sealed class AnimationComponent
    {
        public AnimationAttributes Attributes;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AnimationComponent Reserve(AnimationAttributes attributes)
        {
            return new AnimationComponent { Attributes = attributes };
        }
    }

    /// <summary>
    /// Data of how the entity shakes the camera.
    /// </summary>
    [AttributeType]
    public sealed class ShakeAttributes : ObjectBase
    {
        public static readonly string Key = nameof(ShakeAttributes);
    }

    public sealed class ShakeComponent
    {
        public ShakeAttributes Attributes;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ShakeComponent Reserve(ShakeAttributes attributes)
        {
            return new ShakeComponent { Attributes = attributes };
        }
    }

    /// <summary>
    /// Data of the line of sight the commander commands with.
    /// </summary>
    [AttributeType]
    public sealed class CommandingLineOfSightAttributes : ObjectBase
    {
        public static readonly string Key = nameof(CommandingLineOfSightAttributes);
    }

    public sealed class CommandingLineOfSightComponent
    {
        public CommandingLineOfSightAttributes Attributes;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CommandingLineOfSightComponent Reserve(CommandingLineOfSightAttributes attributes)
        {
            return new CommandingLineOfSightComponent { Attributes = attributes };
        }
    }

    /// <summary>
    /// Data of the experience the commander gains.
    /// </summary>
    [AttributeType]
    public sealed class ExperienceAttributes : ObjectBase
    {
        public static readonly string Key = nameof(ExperienceAttributes);
    }

    public sealed class ExperienceComponent
    {
        public ExperienceAttributes Attributes;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ExperienceComponent Reserve(ExperienceAttributes attributes)
        {
            return new ExperienceComponent { Attributes = attributes };
        }
    }

    /// <summary>
    /// Data of how fast the entity moves.
    /// </summary>
    [AttributeType]
    public sealed class VelocityAttributes : ObjectBase
    {
        public static readonly string Key = nameof(VelocityAttributes);
    }

    /// <summary>
    /// Data of the name the entity is shown with.
    /// </summary>
    [AttributeType]
    public sealed class EntityNameAttributes : ObjectBase
    {
        public static readonly string Key = nameof(EntityNameAttributes);
    }

    public sealed class EntityNameComponent
    {
        public EntityNameAttributes Attributes;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityNameComponent Reserve(EntityNameAttributes attributes)
        {
            return new EntityNameComponent { Attributes = attributes };
        }
    }

    /// <summary>
    /// Data of how the entity finds its paths.
    /// </summary>
    [AttributeType]
    public sealed class PathingAttributes : ObjectBase
    {
        public static readonly string Key = nameof(PathingAttributes);
    }

    public sealed class PathingComponent
    {
        public PathingAttributes Attributes;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PathingComponent Reserve(PathingAttributes attributes)
        {
            return new PathingComponent { Attributes = attributes };
        }
    }

    /// <summary>
    /// Data of how the commander commands actively.
    /// </summary>
    [AttributeType]
    public sealed class ActiveCommandingAttributes : ObjectBase
    {
        public static readonly string Key = nameof(ActiveCommandingAttributes);
    }

    public sealed class ActiveCommandingComponent
    {
        public ActiveCommandingAttributes Attributes;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ActiveCommandingComponent Reserve(ActiveCommandingAttributes attributes)
        {
            return new ActiveCommandingComponent { Attributes = attributes };
        }
    }

    /// <summary>
    /// Data of the model the entity is shown with.
    /// </summary>
    [AttributeType]
    public sealed class DisplayModelAttributes : ObjectBase
    {
        public static readonly string Key = nameof(DisplayModelAttributes);
    }

    public sealed class DisplayModelComponent
    {
        public DisplayModelAttributes Attributes;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DisplayModelComponent Reserve(DisplayModelAttributes attributes)
        {
            return new DisplayModelComponent { Attributes = attributes };
        }
    }

    /// <summary>
    /// Data of the buffs the commander gives.
    /// </summary>
    [AttributeType]
    public sealed class CommanderBuffAttributes : ObjectBase
    {
        public static readonly string Key = nameof(CommanderBuffAttributes);
    }

    public sealed class CommanderBuffComponent
    {
        public CommanderBuffAttributes Attributes;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CommanderBuffComponent Reserve(CommanderBuffAttributes attributes)
        {
            return new CommanderBuffComponent { Attributes = attributes };
        }
    }

    /// <summary>
    /// Data of how the commander takes input commands.
    /// </summary>
    [AttributeType]
    public sealed class InputCommandableAttributes : ObjectBase
    {
        public static readonly string Key = nameof(InputCommandableAttributes);
    }

    public sealed class InputCommandableComponent
    {
        public InputCommandableAttributes Attributes;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static InputCommandableComponent Reserve(InputCommandableAttributes attributes)
        {
            return new InputCommandableComponent { Attributes = attributes };
        }
    }

    /// <summary>
    /// Data of the actions the commander runs together.
    /// </summary>
    [AttributeType]
    public sealed class AggregateActionsAttributes : ObjectBase
    {
        public static readonly string Key = nameof(AggregateActionsAttributes);
    }

    public sealed class AggregateActionsComponent
    {
        public AggregateActionsAttributes Attributes;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AggregateActionsComponent Reserve(AggregateActionsAttributes attributes)
        {
            return new AggregateActionsComponent { Attributes = attributes };
        }
    }

    /// <summary>
    /// Data of the actions the commander attempts together.
    /// </summary>
    [AttributeType]
    public sealed class AggregateAttemptActionsAttributes : ObjectBase
    {
        public static readonly string Key = nameof(AggregateAttemptActionsAttributes);
    }

    public sealed class AggregateAttemptActionsComponent
    {
        public AggregateAttemptActionsAttributes Attributes;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AggregateAttemptActionsComponent Reserve(AggregateAttemptActionsAttributes attributes)
        {
            return new AggregateAttemptActionsComponent { Attributes = attributes };
        }
    }

    /// <summary>
    /// Data of how the entity records the damage it takes.
    /// </summary>
    [AttributeType]
    public sealed class DamageRecordAttributes : ObjectBase
    {
        public static readonly string Key = nameof(DamageRecordAttributes);
    }

    public sealed class DamageRecordComponent
    {
        public DamageRecordAttributes Attributes;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DamageRecordComponent Reserve(DamageRecordAttributes attributes)
        {
            return new DamageRecordComponent { Attributes = attributes };
        }
    }

    /// <summary>
    /// The faction a commander plays.
    /// </summary>
    public sealed class FactionComponent
    {
        public FactionAttributes Faction;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static FactionComponent Reserve(FactionAttributes faction)
        {
            return new FactionComponent { Faction = faction };
        }
    }

    /// <summary>
    /// The experience a faction's reactors give: an amount per kind of experience.
    /// </summary>
    [AttributeType]
    public sealed class FactionExperienceAttributes : ObjectBase
    {
        public static readonly string Key = nameof(FactionExperienceAttributes);

        public Dictionary<string, int> FactionExperienceReactors { get; set; } = new Dictionary<string, int>();
    }

    /// <summary>
    /// How the stats of an entity are shown when it is examined.
    /// </summary>
    [AttributeType]
    public sealed class ExamineStatsAttributes : ObjectBase
    {
        public static readonly string Key = nameof(ExamineStatsAttributes);
    }

    public sealed class ExamineStatsComponent
    {
        public ExamineStatsAttributes Attributes;
        public bool Examined;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ExamineStatsComponent Reserve(ExamineStatsAttributes attributes, bool examined)
        {
            return new ExamineStatsComponent { Attributes = attributes, Examined = examined };
        }
    }

    /// <summary>
    /// Whether the commander reports what it needs to know when the game is over.
    /// </summary>
    [AttributeType]
    public sealed class GameOverCommandingInformationAttributes : ObjectBase
    {
        public static readonly string Key = nameof(GameOverCommandingInformationAttributes);
    }

    public sealed class GameOverCommandingInformationComponent
    {
        public IEventBroadcaster EventBroadcaster;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static GameOverCommandingInformationComponent Reserve(IEventBroadcaster eventBroadcaster)
        {
            return new GameOverCommandingInformationComponent { EventBroadcaster = eventBroadcaster };
        }
    }

    /// <summary>
    /// The mana the commander stores, which it reports through the broadcaster.
    /// </summary>
    [AttributeType]
    public sealed class ManaStorageAttributes : ObjectBase
    {
        public static readonly string Key = nameof(ManaStorageAttributes);
    }

    public sealed class ManaStorageComponent
    {
        public ManaStorageAttributes Attributes;
        public IEventBroadcaster EventBroadcaster;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ManaStorageComponent Reserve(ManaStorageAttributes attributes, IEventBroadcaster eventBroadcaster)
        {
            return new ManaStorageComponent { Attributes = attributes, EventBroadcaster = eventBroadcaster };
        }
    }

    /// <summary>
    /// The abilities the commander itself has.
    /// </summary>
    [AttributeType]
    public sealed class CommanderAbilitiesAttributes : ObjectBase
    {
        public static readonly string Key = nameof(CommanderAbilitiesAttributes);
    }

    public sealed class CommanderAbilitiesComponent
    {
        public CommanderAbilitiesAttributes Attributes;
        public object OwnerReference;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CommanderAbilitiesComponent Reserve(CommanderAbilitiesAttributes attributes)
        {
            return new CommanderAbilitiesComponent { Attributes = attributes };
        }
    }

    /// <summary>
    /// The resource the commander's abilities spend, which it reports through the broadcaster.
    /// </summary>
    [AttributeType]
    public sealed class CommanderAbilityResourceAttributes : ObjectBase
    {
        public static readonly string Key = nameof(CommanderAbilityResourceAttributes);
    }

    public sealed class CommanderAbilityResourceComponent
    {
        public CommanderAbilityResourceAttributes Attributes;
        public IEventBroadcaster EventBroadcaster;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CommanderAbilityResourceComponent Reserve(CommanderAbilityResourceAttributes attributes, IEventBroadcaster eventBroadcaster)
        {
            return new CommanderAbilityResourceComponent { Attributes = attributes, EventBroadcaster = eventBroadcaster };
        }
    }

    /// <summary>
    /// The common part of an entity's interaction.
    /// </summary>
    public sealed class CommonInteractionAttributes : ObjectBase
    {
    }

    public sealed class CommonInteractionComponent
    {
        public CommonInteractionAttributes Attributes;
        public object Entity;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CommonInteractionComponent Reserve(object entity, CommonInteractionAttributes attributes)
        {
            return new CommonInteractionComponent { Attributes = attributes, Entity = entity };
        }
    }

    /// <summary>
    /// The action part of an entity's interaction.
    /// </summary>
    public sealed class ActionAttributes : ObjectBase
    {
    }

    public sealed class ActionComponent
    {
        public ActionAttributes Attributes;
        public object Entity;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ActionComponent Reserve(object entity, ActionAttributes attributes)
        {
            return new ActionComponent { Attributes = attributes, Entity = entity };
        }
    }

    /// <summary>
    /// The bind part of an entity's interaction.
    /// </summary>
    public sealed class BindAttributes : ObjectBase
    {
    }

    public sealed class BindComponent
    {
        public BindAttributes Attributes;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BindComponent Reserve(BindAttributes attributes)
        {
            return new BindComponent { Attributes = attributes };
        }
    }

    /// <summary>
    /// The equip part of an entity's interaction.
    /// </summary>
    public sealed class EquipAttributes : ObjectBase
    {
    }

    public sealed class EquipComponent
    {
        public EquipAttributes Attributes;
        public object Entity;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EquipComponent Reserve(EquipAttributes attributes, object entity)
        {
            return new EquipComponent { Attributes = attributes, Entity = entity };
        }
    }

    /// <summary>
    /// The build part of an entity's interaction.
    /// </summary>
    public sealed class BuildAttributes : ObjectBase
    {
    }

    public sealed class BuildComponent
    {
        public BuildAttributes Attributes;
        public object Entity;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BuildComponent Reserve(BuildAttributes attributes, object entity)
        {
            return new BuildComponent { Attributes = attributes, Entity = entity };
        }
    }

    /// <summary>
    /// The faction experience of each faction in the game.
    /// </summary>
    public sealed class FactionExperienceManager
    {
        private readonly Dictionary<FactionAttributes, FactionExperienceTracker> mTrackers = new Dictionary<FactionAttributes, FactionExperienceTracker>();

        public FactionExperienceTracker this[FactionAttributes faction]
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (!mTrackers.TryGetValue(faction, out FactionExperienceTracker tracker))
                {
                    tracker = new FactionExperienceTracker();
                    mTrackers.Add(faction, tracker);
                }
                return tracker;
            }
        }
    }

    /// <summary>
    /// A faction's experience and the entities whose deeds give it.
    /// </summary>
    public sealed class FactionExperienceTracker
    {
        public readonly List<AddFactionExperienceReactorAction> Reactors = new List<AddFactionExperienceReactorAction>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddReactorToFactionExperienceTracker(AddFactionExperienceReactorAction reactor)
        {
            Reactors.Add(reactor);
        }
    }

    /// <summary>
    /// A reactor of a faction's experience: the kind and amount of experience an entity (or other
    /// source) gives.
    /// </summary>
    public sealed class AddFactionExperienceReactorAction
    {
        public AddFactionExperienceReactorMode AddReactorMode;
        public string ExperienceType;
        public int ExperienceValue;
        public object ReactorEntity;
    }

    public enum AddFactionExperienceReactorMode
    {
        Entity,
    }

    /// <summary>
    /// What an entity is to the simulation: a commander, a unit, ...
    /// </summary>
    public enum EntityKind
    {
        None = 0,
        Commander,
        Unit,
    }

    public sealed class EntityKindComponent
    {
        public EntityKind Kind;
    }

    /// <summary>
    /// The data of a blueprint element, found by key: the element itself and the objects its
    /// properties hold or refer to.
    /// </summary>
    public readonly struct ElementAttributeBag
    {
        private readonly EntityBlueprintElement mElement;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ElementAttributeBag(EntityBlueprintElement element)
        {
            mElement = element;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasAttribute(string key)
        {
            return Find(key) != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T GrabAttribute<T>(string key) where T : class
        {
            return Find(key) as T;
        }

        private object Find(string key)
        {
            if (mElement == null)
            {
                return null;
            }
            if (mElement.GetType().Name == key)
            {
                return mElement;
            }
            foreach (System.Reflection.PropertyInfo property in mElement.GetType().GetProperties())
            {
                if (property.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                object value = property.GetValue(mElement);
                if (value is IReference reference)
                {
                    value = reference.Target;
                }
                if (value != null && value.GetType().Name == key)
                {
                    return value;
                }
            }
            return null;
        }
    }

    public static class CommanderEntityExtensions
    {
        /// <summary>
        /// The base set-up of every simulation entity: its kind.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SimBaseInitializer<TEntity>(this Entity<TEntity> entity, EntityKind kind, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint) where TEntity : EntityType
        {
            entity.AddComponent(new EntityKindComponent { Kind = kind });
        }

        /// <summary>
        /// The entity takes the tag: its tags component gains it (an entity without tags keeps
        /// none).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddTag<TEntity>(this Entity<TEntity> entity, Tag tag) where TEntity : EntityType
        {
            if (entity.TryGetComponent(out TagsComponent<TEntity> tags))
            {
                tags.AddTag(tag);
            }
        }
    }
}

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// What an AI commander keeps beside its commander: its harvesting (its resource nodes and the
    /// ability that makes its workers) and its infrastructure (its build order, what it produces).
    /// </summary>
    public sealed class AICommanderExtraComponent
    {
        public AIHarvestingComponent AIHarvestingComponent;
        public AIInfrastructureComponent AIInfrastructureComponent;
    }

    /// <summary>
    /// A team's plan of its AI: the templates of its workers, the selected one giving the ability
    /// that makes them.
    /// </summary>
    public sealed class AIBehaviorPlanComponent
    {
        public readonly TemplateSelector WorkerTemplateSelector = new TemplateSelector();

        public sealed class TemplateSelector
        {
            public readonly Template SelectedTemplate = new Template();
        }

        public sealed class Template
        {
            public AbilityAttributes Ability;
        }
    }

    /// <summary>
    /// An entity that produces: the abilities it produces with, and what it produces now.
    /// </summary>
    public sealed class Production
    {
        public readonly Collection<Reference<AbilityAttributes>> Abilities = new Collection<Reference<AbilityAttributes>>();
        public EntityBlueprint ActiveBlueprint;
        public int ActiveQueueQuantity;
    }

    /// <summary>
    /// The entities of a game by id, as the AI looks through them.
    /// </summary>
    public sealed class EntityIDMap<TEntity> where TEntity : EntityType
    {
        public readonly Collection<Entity<TEntity>> Values = new Collection<Entity<TEntity>>();

        public Entity<TEntity> this[int index] => Values[index];
    }

    /// <summary>
    /// A resource node the AI's workers harvest at.
    /// </summary>
    public sealed class AIResourceNodeComponent
    {
        public InventoryAttributes Resource;
    }

    /// <summary>
    /// The activities of a worker that builds, and of one whose building is complete.
    /// </summary>
    public sealed class BuildActivity
    {
    }

    public sealed class BuildingCompleteActivity
    {
    }

    /// <summary>
    /// The resource nodes an AI commander harvests changed (one appeared or went).
    /// </summary>
    public sealed class ResourceNodesUpdatedEvent : SynchronousEvent<ResourceNodesUpdatedEvent>
    {
        public Entity<Sim> ResourceNode;

        public ResourceNodesUpdatedEvent()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ResourceNodesUpdatedEvent(Entity<Sim> resourceNode)
        {
            ResourceNode = resourceNode;
        }
    }

    /// <summary>
    /// The AI cannot afford the ability that produces its units.
    /// </summary>
    public sealed class AITechProductionAbilityIncapableEvent : SynchronousEvent<AITechProductionAbilityIncapableEvent>
    {
        public AbilityAttributes Ability;

        public AITechProductionAbilityIncapableEvent()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AITechProductionAbilityIncapableEvent(AbilityAttributes ability)
        {
            Ability = ability;
        }
    }

    /// <summary>
    /// The resources the AI harvests first, in order.
    /// </summary>
    public sealed class AIHarvestingPriority
    {
        public Reference<InventoryAttributes> Resource;
    }

    /// <summary>
    /// The AI's game data the harvesting reads.
    /// </summary>
    public sealed class DolphinGameAttributes
    {
        public readonly Collection<AIHarvestingPriority> AIHarvestingPriorityAttributes = new Collection<AIHarvestingPriority>();
    }
}

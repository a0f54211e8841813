using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// An AI commander's assigned entities: the units its tasks were given to.
    /// </summary>
    public sealed class AICommanderComponent
    {
        public readonly Collection<Entity<Sim>> AssignedEntities = new Collection<Entity<Sim>>();
        public readonly Collection<Entity<Sim>> Commanders = new Collection<Entity<Sim>>();

        /// <summary>
        /// A team's AI commanders by their role: the captain leads the others.
        /// </summary>
        public enum CommanderType
        {
            Captain,
            Lieutenant,
        }

        public readonly Dictionary<CommanderType, Collection<Entity<Sim>>> AICommanders = new Dictionary<CommanderType, Collection<Entity<Sim>>>
        {
            { CommanderType.Captain, new Collection<Entity<Sim>>() },
            { CommanderType.Lieutenant, new Collection<Entity<Sim>>() },
        };
    }

    /// <summary>
    /// What an entity knows of its surroundings: the nearest enemy unit within a radius.
    /// </summary>
    public sealed class EntityStatsComponent
    {
        private readonly Entity<Sim> mEntity;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntityStatsComponent(Entity<Sim> entity)
        {
            mEntity = entity;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasEnemyWithinRange(RTSGameMap gameMap, TeamMap teamMap, Real radius, out Entity<Sim> enemy)
        {
            enemy = Entity<Sim>.None;
            if (!mEntity.TryGetComponent(out PositionComponent position) || !mEntity.TryGetComponent(out CommanderOwnership<Sim> ownership))
            {
                return false;
            }
            TeamAttributes team = ownership.CommanderEntity.GetComponent<Commander<Sim>>()?.Team;
            Real nearest = radius * radius;
            foreach (Entity<Sim> other in mEntity.EntityManager.Query().HasAll<CommanderOwnership<Sim>>().HasAll<PositionComponent>())
            {
                Commander<Sim> otherCommander = other.GetComponent<CommanderOwnership<Sim>>().CommanderEntity.GetComponent<Commander<Sim>>();
                if (otherCommander == null || otherCommander.Team == team)
                {
                    continue;
                }
                Real distance = (other.GetComponent<PositionComponent>().Position2 - position.Position2).SqrMagnitude;
                if (distance <= nearest)
                {
                    nearest = distance;
                    enemy = other;
                }
            }
            return enemy.IsValid;
        }
    }

    /// <summary>
    /// The damage an entity took, by the resource of its source, and the damage already counted.
    /// </summary>
    public sealed class DamageHistoryComponent
    {
        public readonly Dictionary<InventoryAttributes, Real> CalculatedDamage = new Dictionary<InventoryAttributes, Real>();
        private readonly Dictionary<InventoryAttributes, Real> mTimeSinceDamage = new Dictionary<InventoryAttributes, Real>();

        /// <summary>
        /// The time since the source last damaged the entity (never: the largest time).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real GetDamageTakenFromSource(InventoryAttributes source)
        {
            return source != null && mTimeSinceDamage.TryGetValue(source, out Real time) ? time : Real.MaxValue;
        }
    }

    /// <summary>
    /// The resource an entity is made of.
    /// </summary>
    public sealed class MaterialComponent
    {
        public InventoryAttributes Resource;
    }

    /// <summary>
    /// How likely an entity is to call for help when attacked.
    /// </summary>
    public sealed class AssistProbabilityComponent
    {
        public Real Probability;
    }

    /// <summary>
    /// Marks an entity whose AI is turned off.
    /// </summary>
    public sealed class DeactivatedComponent
    {
    }

    /// <summary>
    /// The objects the simulation running on this thread registered: its entities.
    /// </summary>
    public static class SimRegistry
    {
        [System.ThreadStatic]
        private static EntityProcess<Sim, SimCreationPayload> sCurrent;

        /// <summary>
        /// The process whose objects the registry lists on this thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Use(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            sCurrent = entityProcess;
        }

        public static Collection<Entity<Sim>> Objects
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var objects = new Collection<Entity<Sim>>();
                if (sCurrent?.EntitySystem != null)
                {
                    foreach (Entity<Sim> entity in sCurrent.EntitySystem.Query())
                    {
                        objects.Add(entity);
                    }
                }
                return objects;
            }
        }
    }

    /// <summary>
    /// The tasks the AI's task board hands out: doing nothing, calling off a rally, gathering a
    /// defence force, garrisoning, using an ability.
    /// </summary>
    public sealed class DoNothingTask : Task<DoNothingTask>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Validate(TaskValidationContext context)
        {
            return true;
        }
    }

    public sealed class DefenseCancelRallyTask : Task<DefenseCancelRallyTask>
    {
        public Vector2 RallyLocation;
        public Real RallyRadius;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetRallyLocation(Vector2 location, Real radius)
        {
            RallyLocation = location;
            RallyRadius = radius;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Validate(TaskValidationContext context)
        {
            return true;
        }
    }

    public sealed class DefenseTaskForceTask : Task<DefenseTaskForceTask>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Validate(TaskValidationContext context)
        {
            return true;
        }
    }

    public sealed class GarrisonTask : Task<GarrisonTask>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Validate(TaskValidationContext context)
        {
            return true;
        }
    }

    public sealed class ExecuteAbilityTask : Task<ExecuteAbilityTask>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(AbilityAttributes ability)
        {
            Ability = ability;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Validate(TaskValidationContext context)
        {
            return Ability != null;
        }
    }

    /// <summary>
    /// Makes the queues of task boards.
    /// </summary>
    public static class TaskQueueFactory
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TaskQueue Reserve()
        {
            return new TaskQueue();
        }
    }

    /// <summary>
    /// What the world shows of the AI's tasks: nothing the simulation keeps.
    /// </summary>
    public static class World
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void OnTaskAssigned(TaskBase task, Entity<Sim> commander, Entity<Sim> assignee)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void OnAIMassiveAttack(TaskBase task)
        {
        }
    }

    /// <summary>
    /// The task lists of the task manager's boards: a single attack of the commander's army, and
    /// a single spawn of its minions.
    /// </summary>
    public static class SingleAttackAssignmentProcessor
    {
        public sealed class TaskList : TaskList<InfrastructureTaskType>
        {
            public TaskAttributes Attributes;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static TaskList Create(TaskAttributes attributes)
            {
                return new TaskList { Attributes = attributes };
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void Update(Entity<Sim> entity, ReporterService reporterService)
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void GetTasks(Collection<TaskBase<InfrastructureTaskType>> taskCollection)
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void RemoveTask(TaskBase<InfrastructureTaskType> task)
            {
            }
        }
    }

    public static class SingleSpawnMinionAssignmentProcessor
    {
        public sealed class TaskList : TaskList<InfrastructureTaskType>
        {
            public TaskAttributes Attributes;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static TaskList Create(TaskAttributes attributes)
            {
                return new TaskList { Attributes = attributes };
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void Update(Entity<Sim> entity, ReporterService reporterService)
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void GetTasks(Collection<TaskBase<InfrastructureTaskType>> taskCollection)
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void RemoveTask(TaskBase<InfrastructureTaskType> task)
            {
            }
        }
    }

    public static class AITaskEntityExtensions
    {
        /// <summary>
        /// The team the entity plays for: its commander's (the entity's own when it commands).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TeamAttributes GetTeam(this Entity<Sim> entity)
        {
            Entity<Sim> commander = entity.TryGetComponent(out CommanderOwnership<Sim> ownership) ? ownership.CommanderEntity : entity;
            return commander.GetComponent<Commander<Sim>>()?.Team;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TeamAttributes GetTeamAttributes(this Entity<Sim> entity)
        {
            return entity.GetTeam();
        }

        /// <summary>
        /// Where the entity stands in the world (the origin without a position).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 GetWorldPosition(this Entity<Sim> entity)
        {
            return entity.TryGetComponent(out PositionComponent position) ? position.Position3 : Vector3.Zero;
        }

        /// <summary>
        /// The commander's task manager.
        /// </summary>
        extension(EntityComponents<Sim> components)
        {
            public TaskManagerComponent TaskManager => components.Get<TaskManagerComponent>();
        }
    }

    /// <summary>
    /// A set of entity ids.
    /// </summary>
    public sealed class EntityIdSet
    {
        private readonly HashSet<int> mIds = new HashSet<int>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsValid(int id)
        {
            return mIds.Contains(id);
        }
    }

    /// <summary>
    /// The AI's economy of massive attacks: a task when the economy can afford one (none here).
    /// </summary>
    public sealed class AIAttackEconomy
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TaskBase GetTaskIfEnoughInEconomy()
        {
            return null;
        }
    }
}

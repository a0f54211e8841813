using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The AI commander's data as the tactical processor reads it: the kinds of group it leads.
    /// </summary>
    public static class AICommanderAttributes
    {
        public enum AIGroupType
        {
            ArmyGroup,
            WorkerGroup,
            TaskGroup,
        }
    }

    /// <summary>
    /// The stage of an entity's life the AI reacts to.
    /// </summary>
    public enum LifetimeStage
    {
        None,
        Created,
        Destroyed,
        Released = Destroyed,
    }

    /// <summary>
    /// The game an entity process plays: the entities the AI manages (the teams it plays) and the
    /// game's primary components (its time).
    /// </summary>
    public sealed class Game
    {
        private readonly EntityProcess<Sim, SimCreationPayload> mEntityProcess;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Game(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEntityProcess = entityProcess;
        }

        /// <summary>
        /// The game's AI commander: the captain of the first team the AI plays (none: the empty
        /// handle).
        /// </summary>
        public Entity<Sim> CommanderEntity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (mEntityProcess?.EntitySystem == null)
                {
                    return Entity<Sim>.None;
                }
                foreach (Entity<Sim> team in mEntityProcess.EntitySystem.Query().HasAll<Team<Sim>>().HasAll<AICommanderComponent>())
                {
                    Collection<Entity<Sim>> captains = team.GetComponent<AICommanderComponent>().AICommanders[AICommanderComponent.CommanderType.Captain];
                    if (captains.Count > 0)
                    {
                        return captains[0];
                    }
                }
                return Entity<Sim>.None;
            }
        }

        /// <summary>
        /// Adds the team entities the AI plays.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetEntities(Collection<Entity<Sim>> entities)
        {
            if (mEntityProcess?.EntitySystem == null)
            {
                return;
            }
            foreach (Entity<Sim> team in mEntityProcess.EntitySystem.Query().HasAll<Team<Sim>>().HasAll<AITacticalComponent>())
            {
                entities.Add(team);
            }
        }

        /// <summary>
        /// The game's component of the kind: its time.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public T GetPrimaryComponent<T>() where T : class
        {
            if (typeof(T) == typeof(EntityIDMap<Sim>))
            {
                var map = new EntityIDMap<Sim>();
                if (mEntityProcess?.EntitySystem != null)
                {
                    foreach (Entity<Sim> entity in mEntityProcess.EntitySystem.Query())
                    {
                        map.Values.Add(entity);
                    }
                }
                return map as T;
            }
            if (typeof(T) == typeof(GameTimeComponent))
            {
                var simulation = mEntityProcess as Sim.Simulation;
                Real time = simulation == null ? Real.Zero : simulation.TicksPerSecond > 0 ? (Real)(int)(simulation.SimHead.Absolute - 1) / simulation.TicksPerSecond : Real.Zero;
                return new GameTimeComponent { Time = time } as T;
            }
            return null;
        }
    }

    /// <summary>
    /// The time the game has run, in seconds.
    /// </summary>
    public sealed class GameTimeComponent
    {
        public Real64 Time;
    }

    /// <summary>
    /// Who commands a unit by hand, if a person does.
    /// </summary>
    public sealed class UserInputComponent
    {
        public Entity<Sim> ControlledBy;
    }

    /// <summary>
    /// A person's unit is ordered back to base at the target entity.
    /// </summary>
    public sealed class UserEntityReturnToBaseEvent : SynchronousEvent<UserEntityReturnToBaseEvent>
    {
        public Entity<Sim> OrderingControls;
        public Entity<Sim> Entity;
        public Entity<Sim> TargetEntity;
        public bool Clear;
        public bool AddToFront;

        public UserEntityReturnToBaseEvent()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UserEntityReturnToBaseEvent(Entity<Sim> orderingControls, Entity<Sim> entity, Entity<Sim> targetEntity, bool clear, bool addToFront)
        {
            OrderingControls = orderingControls;
            Entity = entity;
            TargetEntity = targetEntity;
            Clear = clear;
            AddToFront = addToFront;
        }
    }

    /// <summary>
    /// The AI commander is asked for a task taking the member (tracked by the component of the
    /// kind) back to base at the target.
    /// </summary>
    public sealed class ReturnToBaseTaskEvent<TTracker> : SynchronousEvent<ReturnToBaseTaskEvent<TTracker>>
    {
        public Entity<Sim> Member;
        public Entity<Sim> Target;

        public ReturnToBaseTaskEvent()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ReturnToBaseTaskEvent(Entity<Sim> member, Entity<Sim> target)
        {
            Member = member;
            Target = target;
        }
    }

    /// <summary>
    /// The AI's tracking of an entity (its workers are tracked so).
    /// </summary>
    public sealed class EntityTrackerComponent
    {
    }

    /// <summary>
    /// A unit's activities (what it is busy doing), by kind.
    /// </summary>
    public sealed class ActivityComponent
    {
        private readonly List<object> mActivities = new List<object>();

        public int Count => mActivities.Count;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasActivityOfType<T>()
        {
            foreach (object activity in mActivities)
            {
                if (activity is T)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// The activity of a unit that moves.
    /// </summary>
    public sealed class MovementActivity
    {
    }

    /// <summary>
    /// A unit on its way back to base.
    /// </summary>
    public sealed class AIReturnToBaseComponent
    {
        public Entity<Sim> Target;
    }

    /// <summary>
    /// A group member with a change of its group pending.
    /// </summary>
    public sealed class AIModifyGroupMemberMessageComponent<TEntity> where TEntity : EntityType
    {
        public GroupModification Modification;
    }

    /// <summary>
    /// A team's attack waves changed: a wave went in (Attack) or came back (Retreat).
    /// </summary>
    public sealed class AIWaveChangedEvent : SynchronousEvent<AIWaveChangedEvent>
    {
        public enum WaveChangedReason
        {
            Attack,
            Retreat,
        }

        public Team<Sim> Team;
        public int WaveCount;
        public WaveChangedReason Reason;

        public AIWaveChangedEvent()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AIWaveChangedEvent(Team<Sim> team, int waveCount, WaveChangedReason reason)
        {
            Team = team;
            WaveCount = waveCount;
            Reason = reason;
        }

        /// <summary>
        /// The event goes out through the entity's simulation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Send(Entity<Sim> entity)
        {
            entity.SendEvent(this);
        }
    }

    /// <summary>
    /// What the tactical processor reports while it decides: nothing the simulation keeps (the
    /// reporter collects it for debugging).
    /// </summary>
    public static class TacticalManagementDiagnosticsUtility
    {
        public static void LogChooseAttackWaveExit(object reporter, Team<Sim> team) { }
        public static void LogReturnToBaseStart(object reporter, Team<Sim> team) { }
        public static void LogReturnToBaseAttackWave(object reporter, Team<Sim> team, int attackWaveIndex) { }
        public static void LogReturnToBaseActions(object reporter, Team<Sim> team, int attackWaveIndex, Entity<Sim> commanderEntity, int targetsCount, Entity<Sim> groupMemberEntity) { }
        public static void LogReturnToBaseFailedNoTargets(object reporter, Team<Sim> team, int attackWaveIndex, Entity<Sim> commanderEntity, Entity<Sim> groupMemberEntity) { }
        public static void LogReturnToBaseActionsFallbackEntityIdle(object reporter, Team<Sim> team, Entity<Sim> commanderEntity, Entity<Sim> groupMemberEntity) { }
        public static void LogReturnToBaseActionsAttackMove(object reporter, Team<Sim> team, Entity<Sim> commanderEntity, Entity<Sim> groupMemberEntity, Entity<Sim> attackMoveTarget) { }
        public static void LogTargetPriorityChange(object reporter, Team<Sim> team, string newOrder) { }
        public static void LogResourceNode(object reporter, Entity<Sim> commander, int resourceNodeCount) { }
        public static void LogResourceNodeExit(object reporter, Entity<Sim> commander) { }
        public static void LogOrderHarvest(object reporter, Team<Sim> team, Entity<Sim> commanderEntity, AIResourceNode selectedNode, System.Collections.Generic.Dictionary<string, object> dictionary) { }
    }

    /// <summary>
    /// The orders the game gives a unit for the AI.
    /// </summary>
    public sealed class SimulationOrders
    {
        /// <summary>
        /// The unit moves to the point attacking what it meets: its attack ability (its move
        /// ability without one) is ordered at the point.
        /// </summary>
        /// <summary>
        /// The producer produces with the ability: the ability is ordered to it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OrderProductionAbility(Entity<Sim> entity, AbilityAttributes ability, object reporter)
        {
            if (ability == null)
            {
                return;
            }
            Entity<Sim> commander = entity.TryGetComponent(out CommanderOwnership<Sim> ownership) ? ownership.CommanderEntity : entity;
            entity.SendEvent(EnqueueAbilityOrderEvent.GetEvent(commander, ability, entity, Target<Sim>.Create(entity), OrderQueueOption.Enqueue));
        }

        /// <summary>
        /// The worker harvests the resource node: its harvesting ability is ordered at the node.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OrderHarvestResource(Entity<Sim> entity, Entity<Sim> resource, AbilityAttributes ability, object reporter)
        {
            if (ability == null || !resource.IsValid)
            {
                return;
            }
            Entity<Sim> commander = entity.TryGetComponent(out CommanderOwnership<Sim> ownership) ? ownership.CommanderEntity : entity;
            entity.SendEvent(EnqueueAbilityOrderEvent.GetEvent(commander, ability, entity, Target<Sim>.Create(resource), OrderQueueOption.ClearAndEnqueue));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OrderAttackMove(Entity<Sim> unit, Vector3 point, object reporter)
        {
            AbilityAttributes ability = AIGroupService.FindAbilityOfType(unit, AbilityType.Attack) ?? AIGroupService.FindAbilityOfType(unit, AbilityType.Move);
            if (ability == null)
            {
                return;
            }
            Entity<Sim> commander = unit.TryGetComponent(out CommanderOwnership<Sim> ownership) ? ownership.CommanderEntity : unit;
            unit.SendEvent(EnqueueAbilityOrderEvent.GetEvent(commander, ability, unit, Target<Sim>.Create(point), OrderQueueOption.ClearAndEnqueue));
        }
    }
}

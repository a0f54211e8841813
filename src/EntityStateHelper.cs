using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// State queries for entities. A null entity always gives false.
    /// </summary>
    public static class EntityStateHelper
    {
        /// <summary>
        /// Determines if a given entity is immobilized (holds an immobile stack).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsImmobile(Entity<Sim> entity)
        {
            if (entity == null)
                return false;

            if (entity.TryGetComponent(out ImmobileComponent tagsComponent) == false)
                return false;

            return tagsComponent.Stacks > 0;
        }

        /// <summary>
        /// Determines if a given entity is silenced.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsSilenced(Entity<Sim> entity)
        {
            if (entity == null)
                return false;

            return entity.HasComponent<SilenceComponent>();
        }

        /// <summary>
        /// Determines if a given entity is under attack: its commander keeps a record of an enemy
        /// that hit it last (the fog of war keeps it for the attacker's reveal duration).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsUnderAttack(Entity<Sim> entity)
        {
            if (entity == null)
                return false;

            Entity<Sim> commander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity);
            if (!commander.IsValid || commander.TryGetComponent(out CommanderFogOfWarComponent commanderFogOfWar) == false)
                return false;

            foreach (AttackRecord record in commanderFogOfWar.AttackRecords)
            {
                if (record.Target == entity)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Determines if a given entity idles in every respect the filter names: its movement
        /// (no movement state, or the idle one) and its orders (no goals, or only its default
        /// goal). Weapons are not checked. A filter naming nothing never reports idling.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsIdling(Entity<Sim> entity, IdleConditionsFilter filter)
        {
            if (entity == null || !entity.IsAlive)
                return false;

            // Filters not listed here never report idling.
            if (filter == IdleConditionsFilter.None)
                return false;

            if ((filter & IdleConditionsFilter.Movement) != 0)
            {
                MovementStateComponent movementSM = entity.GetComponent<MovementStateComponent>();
                // Counts as idle only while the idle state is current.
                if (movementSM != null && !(movementSM.CurrentState is IdleMovementState))
                    return false;
            }

            if ((filter & IdleConditionsFilter.Orders) != 0)
            {
                GoalsComponent goalsComponent = entity.GetComponent<GoalsComponent>();
                if (goalsComponent != null)
                {
                    GoalBase currentGoal = GoalsProcessor.GetCurrentGoal(entity);
                    if (goalsComponent.PendingGoalQueue.Count > 0 || (currentGoal != null && currentGoal != goalsComponent.DefaultGoal))
                        return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// External event reporting the state a caster's ability orders moved to. It is pooled, and its
    /// fields are cleared on release.
    /// </summary>
    public sealed class AbilityOrdersExecutionStateChangedEvent : ExternalEvent<AbilityOrdersExecutionStateChangedEvent>
    {
        public Entity<Sim> CasterEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public AbilityOrdersExecutionState ToState { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static AbilityOrdersExecutionStateChangedEvent()
        {

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override AbilityOrdersExecutionStateChangedEvent Clone()
        {
            return GetEvent(CasterEntity, ToState);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AbilityOrdersExecutionStateChangedEvent GetEvent(Entity<Sim> casterEntity, AbilityOrdersExecutionState toState)
        {
            AbilityOrdersExecutionStateChangedEvent newEvent = Reserve();
            newEvent.CasterEntity = casterEntity;
            newEvent.ToState = toState;
            return newEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            CasterEntity = null;
            ToState = default;
        }
    }
}

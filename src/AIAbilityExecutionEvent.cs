/*
 * Carries one AI ability execution (entity, ability and status) as a synchronous event. GetEvent
 * reuses an instance from the shared stack pool when it holds any and fills all three values.
 * OnEventReleased clears them.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Memory;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class AIAbilityExecutionEvent : SynchronousEvent<AIAbilityExecutionEvent>
    {
        #region Public API

        public Entity<Sim> Entity { get; private set; }

        public AbilityAttributes Ability { get; private set; }

        public AIAbilityExecutionStatus Status { get; private set; }

        /// <summary>
        /// How many executions of the ability the event stands for.
        /// </summary>
        public int MaximumAbilityEventCount => 1;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AIAbilityExecutionEvent GetEvent(Entity<Sim> entity, AbilityAttributes ability, AIAbilityExecutionStatus status)
        {
            // A pooled instance is taken only when the shared pool is non-empty; otherwise a new
            // event is allocated, so GetEvent works with an empty pool.
            var ev = StackPool<AIAbilityExecutionEvent>.Shared.Count != 0
                ? StackPool<AIAbilityExecutionEvent>.Shared.TakeLast()
                : new AIAbilityExecutionEvent();

            ev.Entity = entity;
            ev.Ability = ability;
            ev.Status = status;
            return ev;
        }

        #endregion

        #region Event Overrides

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Resetting all three keeps a reused instance from carrying the previous entity,
            // ability or status.
            Entity = default;
            Ability = default;
            Status = default;
        }

        #endregion
    }
}

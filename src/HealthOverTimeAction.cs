/*
 * Applies a fixed vitals change to the principal in pulses for a set duration. Each execute uses
 * as much of the thread's tick time as the remaining duration allows, counts it off both the total
 * and interval timers, and applies one change per interval boundary crossed. OnNewState fills the
 * state from the provider's duration, interval and amount. The action succeeds when the duration
 * runs out, or at once if the principal is dead or has no Store<Sim> component. The thread's owner
 * is passed as the source of each change.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    ///  This action deals a sepecified amount of damage or heal to a target over a period of time.
    /// </summary>
    public sealed class HealthOverTimeAction : AccessoryActionBase<HealthOverTimeAction.State, HealthOverTimeActionProvider>
    {
        public class State : ActionStateContainer
        {
            public Real RemainingTotalTime;
            public Real RemainingIntervalTime;
            public Real Amount;

            public override Int32 GetChecksum()
            {
                return Carbon.Core.Checksum.Combine(
                        RemainingTotalTime.GetHashCode(),
                        RemainingIntervalTime.GetHashCode(),
                        Amount.GetHashCode());
            }
        }

        protected sealed override void OnNewState(State state)
        {
            state.RemainingTotalTime = mActionProvider.Duration;
            state.RemainingIntervalTime = mActionProvider.IntervalLength;
            state.Amount = mActionProvider.Amount;
        }
        
        public HealthOverTimeAction(HealthOverTimeActionProvider actionProvider) :
            base(actionProvider, false)
        {}

        protected override ActionResult OnExecute(State state, Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            return Execute(principal, accessory, thread.ActionCollectionOwner, mActionProvider.IntervalLength,
                mActionProvider.Operation, mActionProvider.CanKill, state,
                mActionProvider.VitalsExclusionAttributes, dependencies.GameAttributes, dependencies.EntityProcess, thread);
        }

        private static ActionResult Execute(Entity<Sim> principal, Target<Sim> accessory, Entity<Sim> damageSource, Real intervalLength,
            VitalsOperator operation, bool canKill, State state, VitalsExclusionAttributes vitalsExclusionAttributes, GameAttributes gameAttributes,
            IEventBroadcaster eventBroadcaster, ActionThread thread)
        {
            // A dead principal or one without a store ends the action as success, not failure, and
            // no tick time is consumed.
            if (EntityLifetimeHelper.IsEntityDead(principal) ||
                !principal.HasComponent<Store<Sim>>())
            {
                // No longer need to execute since the entity isn't allowed to be damaged
                return ActionResult.Success;
            }

            // Example: 0.5 remaining in total and 1 of tick time consumes 0.5, leaving the other
            // 0.5 of the tick for later actions on the thread.
            Real timeConsumed = Real.Min(state.RemainingTotalTime, thread.RemainingTickTime);
            state.RemainingTotalTime -= timeConsumed;
            state.RemainingIntervalTime -= timeConsumed;
            thread.ConsumeTickTime(timeConsumed);

            // Example: interval 1, 0.25 left on the interval and 2.25 consumed leaves -2; the loop
            // adds 1 three times (-1, 0, then 1), applying three changes.
            while (state.RemainingIntervalTime <= Real.Zero)
            {
                state.RemainingIntervalTime += intervalLength;
                // Applies the vital changes from execution of this action.
                Int32 amount = Real.IntValue(state.Amount);
                VitalsProcessor.ApplyVitalChangeToEntity(principal, accessory,
                    damageSource, amount, operation, EmptyArray<WeaponDamageModifierAttributes>.Empty,
                    vitalsExclusionAttributes, canKill, gameAttributes, eventBroadcaster, false);

                // With a zero or negative interval the timer would never rise above zero, so at
                // most one change is applied per call.
                if (intervalLength <= Real.Zero)
                {
                    break;
                }
            }

            // Return success if we have damaged/healed for all the time needed.
            if (state.RemainingTotalTime <= Real.Zero)
            {
                return ActionResult.Success;
            }

            return ActionResult.Executing;
        }
    }
}

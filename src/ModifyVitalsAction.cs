/*
 * Heals or damages the principal entity. A pooled State copies the provider's amount, operator,
 * modifiers and kill flag when created, and clears its modifiers on release. OnExecute takes the
 * amount from the state, or a crit override, and picks the damage source. It then passes the
 * amount and provider values to the static Execute. Execute scales the amount by efficiency and
 * hands the whole-number change to VitalsProcessor, then posts a first-engagement event.
 */
using Carbon;
using System.Collections.Generic;
using Carbon.Core.Entities;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;
using Carbon.Core.Events;
using Carbon.Core.Collections;

namespace Carbon.Simulation
{
    public sealed class ModifyVitalsAction : AccessoryActionBase<ModifyVitalsAction.State, ModifyVitalsActionProvider>
                                           , IHitEventTrigger
    {
        /// <summary>
        /// Per-instance copy of the provider values, held in a reusable state container.
        /// </summary>
        public class State : ActionStateContainer
        {
            public Real Amount;
            public VitalsOperator Operator;
            /// <summary>
            /// Starts with room for three modifiers and is refilled from the provider on each
            /// OnNewState.
            /// </summary>
            public readonly Collection<WeaponDamageModifierAttributes> DamageModifiers = new Collection<WeaponDamageModifierAttributes>(3);
            public bool CanKill;

            /// <summary>
            /// The checksum covers only Amount; the operator, modifiers and kill flag do not affect
            /// it.
            /// </summary>
            public override int GetChecksum() => Amount.GetHashCode();
        }

        /// <summary>
        /// When the provider has no modifiers, the state's collection stays empty.
        /// </summary>
        protected sealed override void OnNewState(State state)
        {
            state.Amount = mActionProvider.Amount;
            state.Operator = mActionProvider.Operation;
            if (mActionProvider.DamageModifiers != null)
            {
                state.DamageModifiers.AddRange(mActionProvider.DamageModifiers);
            }
            state.CanKill = mActionProvider.CanKill;
        }

        /// <summary>
        /// Clearing on release matters because OnNewState appends with AddRange. A reused container
        /// would otherwise keep the previous modifiers as duplicates.
        /// </summary>
        protected sealed override void OnReleaseStateContainer(State state)
        {
            state.DamageModifiers.Clear();
        }

        public ModifyVitalsAction(ModifyVitalsActionProvider actionProvider)
            : base(actionProvider, true)
        {
            // empty.
        }

        /// <inheritdoc cref="AccessoryActionBase{State, ModifyVitalsActionProvider}.OnExecute(State, Entity{Sim}, Target{Sim}, ref ActionContext, ActionDependencies, Carbon.ActionThread)"/>
        protected override ActionResult OnExecute(State state, Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            // A nonzero crit amount replaces the stored amount for this run only; the state keeps
            // its base amount.
            Real amount = state.Amount;
            // A crit context with a zero crit amount does not override the stored amount.
            if (thread.ActionTriggerContext is ICritActionContext critActionContext &&
                critActionContext.CritDamageAmount != Real.Zero)
            {
                amount = critActionContext.CritDamageAmount;
            }

            // Example: a unit's weapon action on an enemy credits the unit that owns the
            // collection. If the owner is invalid or is the principal itself, the executing
            // commander is credited instead.
            Entity<Sim> damageSource = (thread.ActionCollectionOwner.IsValid &&
                                        (thread.ActionCollectionOwner != principal))
                                            ? thread.ActionCollectionOwner
                                            : thread.ExecutingCommander;

            // Of the state values, only the amount is passed on; the operator, kill flag and
            // modifiers are read from the provider.
            return Execute(principal,
                           accessory,
                           damageSource,
                           amount,
                           context.EfficiencyScalar,
                           mActionProvider.Operation,
                           mActionProvider.CanKill,
                           mActionProvider.DamageModifiers,
                           mActionProvider.VitalsExclusionAttributes,
                           dependencies.GameAttributes,
                           dependencies.EntityProcess,
                           dependencies.Profiler,
                           thread.ActionCollectionOwner,
                           mActionProvider.IsCommanderAbility);
        }

        /// <summary>
        /// Always returns Success, even when no change is applied.
        /// </summary>
        public static ActionResult Execute(Entity<Sim> principal,
                                           Target<Sim> accessory,
                                           Entity<Sim> damageSource,
                                           Real amount,
                                           Real efficiencyScalar,
                                           VitalsOperator damageOperator,
                                           bool canKill,
                                           Data.WeaponDamageModifierAttributes[] weaponDamageModifiers,
                                           VitalsExclusionAttributes vitalsExclusionAttributes,
                                           GameAttributes gameAttributes,
                                           IEventBroadcaster eventBroadcaster,
                                           ScopeBasedProfiler<SimProfilerCategory> profiler,
                                           Entity<Sim> damageEntity,
                                           bool isCommanderAbility)
        {
            using (profiler.StartSample(SimProfilerCategory.Actions, nameof(ModifyVitalsAction) + " Execute"))
            {
                // Zero or negative amounts and the None operator skip both the vital change and
                // the engagement event.
                if (amount > Real.Zero &&
                    damageOperator != VitalsOperator.None)
                {
                    // Example: efficiency 0.5 and amount 40 give a change of 20, turned into an
                    // int by Real.IntValue.
                    int modifiedVitalChangeValue = Real.IntValue(efficiencyScalar * amount);

                    VitalsProcessor.ApplyVitalChangeToEntity(principal,
                                                             accessory,
                                                             damageSource,
                                                             modifiedVitalChangeValue,
                                                             damageOperator,
                                                             weaponDamageModifiers,
                                                             vitalsExclusionAttributes,
                                                             canKill,
                                                             gameAttributes,
                                                             eventBroadcaster,
                                                             isCommanderAbility);
                    // Posted after the vital change. It receives the action collection owner,
                    // which may differ from the chosen damage source.
                    VitalsProcessor.PostVitalFirstEngagementEvent(principal, accessory, damageEntity, eventBroadcaster);
                }

                return ActionResult.Success;
            }
        }

        #region HitEvents
        /// <summary>
        /// Heal and Damage map to matching hit types; every other operator reports None.
        /// </summary>
        HitEvent.HitType IHitEventTrigger.GetHitType()
        {
            switch(mActionProvider.Operation)
            {
                case VitalsOperator.Heal:
                    return HitEvent.HitType.Heal;
                case VitalsOperator.Damage:
                    return HitEvent.HitType.Damage;
                default:
                    return HitEvent.HitType.None;
            }
        }
        #endregion HitEvents
    }
}

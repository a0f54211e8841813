/*
 * Grants the provider's vitals to the principal and remembers each vital's value from before the
 * grant, so that Undo can shift it back. OnExecute records the old value and then calls
 * GrantVitalAmount for each vital. Undo applies the opposite of each vital's change since the
 * record and then clears the record. GetChecksum hashes the recorded values.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using Carbon.Core.Numerics.Q64;

#endregion Using Directives

namespace Carbon.Simulation
{
    /// <summary>
    /// Action that changes the value of an entity's vital.
    /// </summary>
    public sealed partial class GrantVitalsAction : PrincipalActionBase<GrantVitalsAction.State, GrantVitalsActionProvider>, IUndoAction
    {
        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override void OnNewState(State state)
        {
            base.OnNewState(state);
            // Each acquired state gets a new dictionary, and release drops it again.
            state.OldVitalValues = new Dictionary<VitalID, Real>();
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override void OnReleaseStateContainer(State state)
        {
            state.OldVitalValues = null;
            base.OnReleaseStateContainer(state);
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            var entityVitalsData = principal.Data.Get<VitalsData>();

            var vitalIDsToGrant = ActionProvider.VitalIDsToGrant;
            var canAffectDeadEntities = ActionProvider.CanAffectDeadEntities;

            // An empty list grants nothing and succeeds.
            for (int i = 0; i < vitalIDsToGrant.Length; i++)
            {
                var currentVitalID = vitalIDsToGrant[i];
                var oldValue = entityVitalsData.GetCurrentValue(currentVitalID);

                // The old value is recorded before the grant, so a vital whose grant fails is
                // still in the record for Undo. An ID that is already in the dictionary, such as
                // one listed twice, makes Add throw.
                state.OldVitalValues.Add(currentVitalID, oldValue);

                // The first failed grant returns at once, so later vitals are neither recorded nor
                // granted. The wasDead output is not read.
                if (!entityVitalsData.GrantVitalAmount(principal, currentVitalID, canAffectDeadEntities, out bool wasDead))
                {
                    return ActionResult.FailureResult;
                }
            }

            return ActionResult.SuccessResult;
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Undo(ActionStateContainer state)
        {
            var typedState = (State)state;

            var oldVitalValues = typedState.OldVitalValues;
            var principalEntity = typedState.Thread.Entity;

            // With no entity or no record, as after release, there is nothing to undo.
            if (principalEntity == Entity<Sim>.Null ||
                oldVitalValues == null)
            {
                return;
            }

            var entityVitalsData = principalEntity.Data.Get<VitalsData>();

            using (var keysEnumerator = oldVitalValues.Keys.GetEnumerator())
            {
                while (keysEnumerator.MoveNext())
                {
                    var currentVitalID = keysEnumerator.Current;
                    var oldValue = oldVitalValues[currentVitalID];

                    // The change is measured from the current value. For example, an old value of
                    // 40 and a current value of 65 give a delta of 25, and the vital is then
                    // changed by -25.
                    var deltaChangeValue = entityVitalsData.GetCurrentValue(currentVitalID) - oldValue;

                    entityVitalsData.ChangeVitalAmount(principalEntity, currentVitalID, -deltaChangeValue);
                }
            }

            // Clearing the record means a second Undo changes nothing.
            oldVitalValues.Clear();
        }

        public partial class State : ActionStateContainer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override int GetChecksum()
            {
                var hash = base.GetChecksum();
                unchecked
                {
                    // Only the values are hashed, in dictionary enumeration order; the keys do not
                    // contribute.
                    using (var valueEnumerator = OldVitalValues.GetEnumerator())
                    {
                        while (valueEnumerator.MoveNext())
                        {
                            var currentValue = valueEnumerator.Current.Value;

                            hash = (hash * 23) + currentValue.RawValue;
                        }
                    }
                }

                return hash;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public State()
            {
            }
        }
    }
}

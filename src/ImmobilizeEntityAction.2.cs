/*
 * Makes the principal immobile. When the provider gives a positive ImmobilizeDuration, it also
 * schedules a tick operation for this action and state, so that Undo can make the entity mobile
 * again. Undo restores mobility only for an entity that is still in the Normal data state. The
 * state holds nothing beyond the base fields.
 */
#region Using Directives

using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Movement;
using Carbon.Simulation.Data;

#endregion

namespace Carbon.Simulation
{
    /// <summary>
    /// Sets/Removes an Entity's ability to move.
    /// </summary>
    public class ImmobilizeEntityAction : PrincipalActionBase<ImmobilizeEntityAction.State, ImmobilizeEntityActionProvider>, IUndoAction
    {
        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            // The entity is immobilized before any scheduling, so a zero or negative duration
            // leaves it immobile with no timed undo.
            ImmobilizeEntity(principal);

            var immobilizeDuration = ActionProvider.ImmobilizeDuration;

            if (immobilizeDuration > 0)
            {
                // Create undo for Mobilizing Unit.
                dependencies.TickScheduler.AddTickOperation(
                    new TickOperation(this, state, principal.ID, principal.IsCachedIDValid),
                    immobilizeDuration,
                    true);
            }

            return ActionResult.SuccessResult;
        }

        /// <summary>
        /// Lets the entity move again.
        /// </summary>
        /// <param name="state">The state.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Undo(ActionStateContainer state)
        {
            var principalEntity = state.Thread.Entity;

            if (principalEntity == Entity<Sim>.Null)
            {
                return;
            }

            // Any data state other than Normal leaves the entity as it is.
            switch(principalEntity.DataState)
            {
                case EntityDataState.Normal:
                    RemobilizeEntity(principalEntity);
                    break;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ImmobilizeEntity(Entity<Sim> entity)
        {
            var entityMovementData = entity.Data.Get<EntityMovementData>();

            entityMovementData.MobilityType = EntityMobilityType.Immobile;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RemobilizeEntity(Entity<Sim> entity)
        {
            var entityMovementData = entity.Data.Get<EntityMovementData>();

            // Undo always sets Mobile, whatever mobility type the entity had before OnExecute.
            entityMovementData.MobilityType = EntityMobilityType.Mobile;
        }

        public class State : ActionStateContainer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override int GetChecksum()
            {
                // Nothing beyond the base state is hashed.
                var hash = base.GetChecksum();
                return hash;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public State()
            {
            }
        }
    }
}

/*
 * Sets the NoCollision flag on the thread entity's collision identity, its affect identity or
 * both, as the provider chooses, and keeps the values returned by the setters in the state. When
 * ImmobilizeDuration is positive, it schedules a tick operation for this action and state. Undo
 * clears the flag again for each identity that the state marks as holding a value.
 */
#region Using Directives

using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Physics;
using Carbon.Simulation.Data;

#endregion

namespace Carbon.Simulation
{
    /// <summary>
    /// Disable Entity from affecting/being affected by collision.
    /// </summary>
    public sealed partial class DisableEntityCollisionAction : PrincipalActionBase<DisableEntityCollisionAction.State, DisableEntityCollisionActionProvider>, IUndoAction
    {
        public partial class State : ActionStateContainer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override int GetChecksum()
            {
                var hash = base.GetChecksum();
                unchecked
                {
                    // The checksum covers only the two stored identities.
                    hash = (hash * 23) + ToggledCollisionIdentity.GetHashCode();
                    hash = (hash * 23) + ToggledAffectIdentity.GetHashCode();
                }

                return hash;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public State()
            {
            }
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override void OnNewState(State state)
        {
            // The same fresh values are written on acquire and on release, so a pooled state does
            // not keep identities from its last use.
            state.ToggledCollisionIdentity = new CachedCollisionIdentity();
            state.ToggledAffectIdentity = new CachedCollisionIdentity();
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override void OnReleaseStateContainer(State state)
        {
            state.ToggledCollisionIdentity = new CachedCollisionIdentity();
            state.ToggledAffectIdentity = new CachedCollisionIdentity();
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            // The thread's entity is used here; it is the same principal that PrincipalActionBase
            // passed in.
            var physicsData = state.Thread.Entity.Data.Get<PhysicsData>();

            if (ActionProvider.DisableEntityCollision)
            {
                // OR adds NoCollision and keeps every other bit. Undo checks the setter's return
                // value with HasValue.
                state.ToggledCollisionIdentity = physicsData.SetCollisionIdentity(physicsData.CurrentCollisionIdentity | CollisionIdentity.NoCollision);
            }

            if (ActionProvider.DisableEntityAffected)
            {
                state.ToggledAffectIdentity = physicsData.SetAffectIdentity(physicsData.CurrentAffectIdentity | CollisionIdentity.NoCollision);
            }

            var immobilizeDuration = ActionProvider.ImmobilizeDuration;

            // A zero or negative duration schedules no timed undo.
            if (immobilizeDuration > 0)
            {
                // Create undo for disabling collision.
                dependencies.TickScheduler.AddTickOperation(
                    new TickOperation(this, state, principal.ID, principal.IsCachedIDValid),
                    immobilizeDuration,
                    true);
            }

            return ActionResult.SuccessResult;
        }

        /// <summary>
        /// Undos the specified state.
        /// </summary>
        /// <param name="state">The state.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUndoAction.Undo(ActionStateContainer state)
        {
            var principalEntity = state.Thread.Entity;

            // An entity that no longer exists leaves nothing to restore.
            if (principalEntity == Entity<Sim>.Null)
            {
                return;
            }

            var physicsData = principalEntity.Data.Get<PhysicsData>();

            var typedState = (State)state;

            if (typedState.ToggledCollisionIdentity.HasValue)
            {
                // AND with the complement clears only NoCollision. For example, an identity of
                // NoCollision plus one other flag keeps the other flag.
                physicsData.SetCollisionIdentity(physicsData.CurrentCollisionIdentity & ~CollisionIdentity.NoCollision);
            }

            if (typedState.ToggledAffectIdentity.HasValue)
            {
                physicsData.SetAffectIdentity(physicsData.CurrentAffectIdentity & ~CollisionIdentity.NoCollision);
            }
        }
    }
}

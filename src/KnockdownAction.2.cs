/*
 * Knocks the principal down. It plays the knockdown animation, moves the entity onto the ground
 * collision layer while remembering its original layer, and schedules a tick operation after the
 * provider's Duration in seconds so that Undo can restore the layer. The HasStoredCollisionLayer
 * flag keeps RestoreCollisionLayer from writing a layer that was never saved.
 */
#region Using Directives

using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Graphics;
using Carbon.Core.Movement;
using Carbon.Simulation.Constants;
using Carbon.Simulation.Data;
using Carbon.Core.Numerics.Q64;

#endregion

namespace Carbon.Simulation
{
    /// <summary>
    /// Knockdown two-piece action.
    /// </summary>
    public partial class KnockdownAction : PrincipalActionBase<KnockdownAction.State, KnockdownActionProvider>, IUndoAction
    {
        public partial class State : ActionStateContainer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override int GetChecksum()
            {
                var hash = base.GetChecksum();
                unchecked
                {
                    // Only the saved layer enters the hash.
                    hash = (hash * 23) + OriginalCollisionLayerID.GetHashCode();
                }

                return hash;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public State()
            {
            }

            /// <summary>
            /// ChangeAndStoreCollisionLayer sets this flag and OnNewState clears it.
            /// </summary>
            internal bool HasStoredCollisionLayer;
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override void OnNewState(State state)
        {
            // Nothing is stored yet, which RestoreCollisionLayer checks for.
            state.OriginalCollisionLayerID = CollisionLayerID.Default;
            state.HasStoredCollisionLayer = false;
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            // Start knockdown animation.
            dependencies.EventBroadcaster.PublishEvent(new PlayAnimationEvent(principal, AnimationID.Ground_Knockdown));

            // Change Collision Layer to Ground Layer.
            ChangeAndStoreCollisionLayer(principal, state);

            // Create undo for restoring the collision layer.
            dependencies.TickScheduler.AddTickOperation(
                new TickOperation(this, state, principal.ID, principal.IsCachedIDValid),
                TimeSpan.FromSeconds(ActionProvider.Duration),
                true);

            return ActionResult.SuccessResult;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ChangeAndStoreCollisionLayer(Entity<Sim> principal, State state)
        {
            var collisionData = principal.Data.Get<CollisionData>();

            // The original layer is saved before the switch, even when it is already Ground.
            state.OriginalCollisionLayerID = collisionData.CollisionLayerID;
            state.HasStoredCollisionLayer = true;

            var groundCollisionLayerID = CollisionLayerID.Ground;

            // No write happens when the entity is already on Ground.
            if (state.OriginalCollisionLayerID != groundCollisionLayerID)
            {
                collisionData.CollisionLayerID = groundCollisionLayerID;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RestoreCollisionLayer(State moveToGroundActionState)
        {
            // Nothing is restored when no layer was stored.
            if (!moveToGroundActionState.HasStoredCollisionLayer)
            {
                return;
            }

            // The entity comes from JointPrincipalEntity, not from the thread.
            var principal = moveToGroundActionState.JointPrincipalEntity.GetValueOrDefault();
            var collisionData = principal.Data.Get<CollisionData>();

            var collisionLayerID = moveToGroundActionState.OriginalCollisionLayerID;

            // For example, a saved Default against a current Ground writes Default back, while a
            // saved Ground against a current Ground writes nothing.
            var replaceCollisionLayerOnDataBecauseItHasChanged = collisionData.CollisionLayerID != collisionLayerID;

            if (replaceCollisionLayerOnDataBecauseItHasChanged)
            {
                collisionData.CollisionLayerID = collisionLayerID;
            }
        }

        /// <summary>
        /// Undos the specified state.
        /// </summary>
        /// <param name="state">The state.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUndoAction.Undo(ActionStateContainer state)
        {
            var typedState = (State)state;
            var entity = typedState.JointPrincipalEntity.GetValueOrDefault();

            // A missing joint principal skips the restore entirely.
            if (entity == null)
            {
                return;
            }

            RestoreCollisionLayer(typedState);
        }
    }
}

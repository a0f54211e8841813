/*
 * Handles a power-up location after it closes. On entering, it posts a despawn for the location's
 * power-up entity if one is valid, records that in Landed, reports the close to the manager and
 * keeps the entity. Its tick reports the whole time spent in the state as leftover time, since the
 * closing time is zero. Release clears the stored entity and both flags for the next use.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics;
using Carbon.Core.Pooling;
using Carbon.Core.Repository;
using Carbon.Simulation.Actor;
using Carbon.Simulation.Buff.Components;
using Carbon.Simulation.Buff.Locator;
using Carbon.Simulation.Buff.Processors;
using Carbon.Simulation.Data;
using Carbon.Simulation.Navigation.AreaGraph;
using Carbon.Simulation.Navigation.Data;
using Carbon.Simulation.Navigation.Relative;
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    [PooledType]
    public sealed class ClosedPowerUpInstanceState : PowerUpInstanceStateBase<ClosedPowerUpInstanceState>
    {
        private Collection<BuffAttributes> mBuffScratchpad = new Collection<BuffAttributes>();
        private Entity<Sim> mEntity;
        /// <summary>
        /// Cleared on enter and exit; a tick sets it only when the time spent is still below the
        /// closing time.
        /// </summary>
        private bool mIsResetReady;

        /// <summary>
        /// Set when the stored entity is despawned. Only Release clears it.
        /// </summary>
        public bool Landed
        {
            get;
            private set;
        }

        #region IReleasable

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Release()
        {
            mEntity = Entity<Sim>.None;
            mIsResetReady = false;
            Landed = false;
        }

        #endregion

        #region PowerUpInstanceState
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnEnter(PowerUpInstanceStatePayload payload)
        {
            Entity<Sim> entity = payload.Instance.Version.PowerUpEntity;

            // The power-up leaves the map once it is closed, whether it was picked up or its time
            // ran out.
            if (entity.IsValid)
            {
                payload.EntityProcess.Post(TriggerEntityDespawnEvent.GetEvent(entity));
                Landed = true;
            }

            // Get reset flag: this version's power-up actions always wait out the closing.
            mIsResetReady = false;

            // The manager is told about the close even when there was no valid entity to despawn.
            payload.PowerUpManagerComponent.OnPowerUpClosed(entity, payload.Instance);

            mEntity = entity;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnExit(PowerUpInstanceStatePayload payload)
        {
            mIsResetReady = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override PowerUpInstanceStateTickResult OnTickState(Real deltaTime, PowerUpInstanceStatePayload payload)
        {
            // This version's manager attributes give no closing time, so the closing is over at
            // once.
            Real closingTime = Real.Zero;

            Real remainingDeltaTime = deltaTime;
            bool shouldTransition = false;

            if (mIsResetReady)
            {
                shouldTransition = true;
            }
            else
            {
                // With a closing time of zero, this holds for any time spent that is not negative.
                if (Real.OpGreaterThanOrEqual(payload.Instance.Version.TimeSpentInState, closingTime))
                {
                    shouldTransition = true;
                    // The whole time spent is returned as leftover; a tick of 0.1 on top of 0.2
                    // already spent reports 0.3.
                    remainingDeltaTime = payload.Instance.Version.TimeSpentInState - closingTime;
                }
                else if (!mIsResetReady)
                {
                    // Otherwise, mark as reset ready
                    mIsResetReady = true;
                }
            }
            return new PowerUpInstanceStateTickResult(null, remainingDeltaTime);
        }

        #endregion

        #region IChecksumable
        [MethodImpl(MethodImplOptions.NoInlining)]
        public sealed override int GetChecksum()
        {
            unchecked
            {
                // Only the type-name hash from the base; the stored entity and flags are not
                // included.
                return base.GetChecksum()
                    ;
            }
        }
        #endregion
    }
}

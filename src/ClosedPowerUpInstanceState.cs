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
        /// <summary>
        /// This scratch list is on a shared singleton and is not used in this class.
        /// </summary>
        private Collection<BuffAttributes> mBuffScratchpad = new Collection<BuffAttributes>();
        private Entity<Sim> mEntity;
        private bool mIsResetReady;

        /// <summary>
        /// Set when the stored entity is destroyed. Only Release clears it.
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
            Entity<Sim> entity = mEntity;
            EntityLifetimeStageEvent<Sim>.Action.RemoveListener(entity, EntityLifetimeStageEventHandler);
            mIsResetReady = false;
            Landed = false;
        }

        #endregion

        #region PowerUpInstanceState
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnEnter(PowerUpInstanceStatePayload payload)
        {
            Entity<Sim> entity = payload.Instance.Version.CurrentPowerUpAttributes;

            // Probes are detached again when entering, matching what the open state does on exit.
            for (int i = 0; i < Data.PowerUpManagerAttributes.kProbeIdx.Length; ++i)
            {
                if (!ReferenceEquals(payload.PowerUpManagerComponent.mProbes[Data.PowerUpManagerAttributes.kProbeIdx[i]], null))
                {
                    payload.PowerUpManagerComponent.mProbes[Data.PowerUpManagerAttributes.kProbeIdx[i]].Entity.GetComponent<ProbeComponent>().Detach();
                }
            }

            // Get reset flag
            PowerUpActionAttributes action = payload.Instance.Version.CurrentPowerUpAction;
            mIsResetReady = action.ShouldReset;

            payload.PowerUpManagerComponent.OnPowerUpClosed(entity, payload.Instance.Version);

            EntityLifetimeStageEvent<Sim>.Action.AddListener(entity, EntityLifetimeStageEventHandler);
            mEntity = entity;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnExit(PowerUpInstanceStatePayload payload)
        {
            Entity<Sim> entity = payload.Instance.Version.CurrentPowerUpAttributes;
            EntityLifetimeStageEvent<Sim>.Action.RemoveListener(entity, EntityLifetimeStageEventHandler);
            mIsResetReady = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override PowerUpInstanceStateTickResult OnTickState(Real deltaTime, PowerUpInstanceStatePayload payload)
        {
            PowerUpManagerAttributes attrs = payload.PowerUpManagerComponent.Attributes;

            Real remainingDeltaTime = deltaTime;
            bool shouldTransition = false;

            // On the tick after entering with ShouldReset, or after the first tick below the
            // closing maximum, the flag is set and the overshoot is not computed.
            if (mIsResetReady)
            {
                shouldTransition = true;
            }
            else
            {
                if (Real.OpGreaterThanOrEqual(payload.Instance.Version.TimeSpendInState, attrs.ClosingTimeRange.Max))
                {
                    shouldTransition = true;
                    // The overshoot past the closing maximum is carried forward.
                    remainingDeltaTime = payload.Instance.Version.TimeSpendInState - attrs.ClosingTimeRange.Max;
                }
                else if (!mIsResetReady)
                {
                    // Otherwise, mark as reset ready
                    mIsResetReady = true;
                }
            }
            // The transition flag is computed but never returned, so this state never names a next
            // state.
            return new PowerUpInstanceStateTickResult(null, remainingDeltaTime);
        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
            if (ev.Entity == mEntity && ev.Type == EntityLifetimeStageEvent<Sim>.EventType.Destroyed)
            {
                Landed = true;
            }
        }
        #region IChecksumable
        [MethodImpl(MethodImplOptions.NoInlining)]
        public sealed override int GetChecksum()
        {
            unchecked
            {
                return base.GetChecksum()
                    ;
            }
        }
        #endregion
    }
}

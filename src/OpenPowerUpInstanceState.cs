using Q64 = Carbon.Core.Numerics.Q64;
using Carbon.Core.Entities;
using Carbon.Core.Numerics;
using Carbon.Core.Pooling;
using Carbon.Core.Utils;
using Carbon.Simulation.Buff.Components;
using Carbon.Simulation.Data;
using Carbon.Simulation.TriggerVolume;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    [PooledType]
    public sealed partial class OpenPowerUpInstanceState : PowerUpInstanceStateBase<OpenPowerUpInstanceState>
    {
        /// <summary>
        /// Stored on a shared singleton, so only the most recently opened instance's entity is kept
        /// here.
        /// </summary>
        private Entity<Sim> mEntity;
        private Entity<Sim> mTriggeringEntity = null;

        #region IReleasable
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Release()
        {
            // Removes the listener from the last stored entity only.
            EntityLifetimeStageEvent<Sim>.Action.RemoveListener(mEntity, EntityLifetimeStageEventHandler);
            mTriggeringEntity = null;
        }
        #endregion

        #region PowerUpState

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnEnter(PowerUpInstanceStatePayload payload)
        {
            // Create trigger volume with attributes
            Entity<Sim> entity = payload.Instance.Version.CurrentPowerUpAttributes;

            // Probes are attached before the manager is told the power-up is open.
            CreateTriggerVolumes(payload, entity);

            payload.PowerUpManagerComponent.OnPowerUpOpened(entity, payload.Instance.Version);

            EntityLifetimeStageEvent<Sim>.Action.AddListener(entity, EntityLifetimeStageEventHandler);
            mEntity = entity;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnExit(PowerUpInstanceStatePayload payload)
        {
            Entity<Sim> entity = payload.Instance.Version.CurrentPowerUpAttributes;
            // The listener is removed before the probes are detached and the manager is notified
            // of closing.
            EntityLifetimeStageEvent<Sim>.Action.RemoveListener(entity, EntityLifetimeStageEventHandler);


            // Make sure to remove trigger volume
            RemoveTriggerVolumes(payload, entity);
            payload.PowerUpManagerComponent.OnPowerUpClosed(entity, payload.Instance.Version);

            mTriggeringEntity = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override PowerUpInstanceStateTickResult OnTickState(Q64.Real deltaTime, PowerUpInstanceStatePayload payload)
        {
            Q64.Real remainingDeltaTime = deltaTime;
            bool shouldTransition = false;
            // Always returns no next state, so leaving the open state has to be driven from
            // elsewhere.
            return new PowerUpInstanceStateTickResult(shouldTransition ? ClosedPowerUpInstanceState.Instance : null, remainingDeltaTime);
        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TriggerVolumeContentsModifiedHandler(TriggerVolumeContentsModified ev)
        {
            // Reacts only when the contents include the stored entity and the entering entity is
            // in play. The triggering entity is kept until exit or release.
            if (ev.TriggerVolumeContents.Contains(mEntity) && ev.TriggerVolumeContentsDelta.IsInPlayStatus())
            {
                mTriggeringEntity = ev.TriggerVolumeContentsDelta;
                OnTriggerVolumeTriggered(mTriggeringEntity);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CreateTriggerVolumes(PowerUpInstanceStatePayload payload, Entity<Sim> entity)
        {
            Data.PowerUpManagerAttributes.PowerUpAttachmentPointType powerUpAttachPointType = payload.PowerUpManagerComponent.Attributes.PowerUpAttachmentPointType;
            // Probe slots that are null are skipped.
            for (int i = 0; i < Data.PowerUpManagerAttributes.kProbeIdx.Length; ++i)
            {
                if (!ReferenceEquals(payload.PowerUpManagerComponent.mProbes[Data.PowerUpManagerAttributes.kProbeIdx[i]], null))
                {
                    ProbeComponent probeComponent = payload.PowerUpManagerComponent.mProbes[Data.PowerUpManagerAttributes.kProbeIdx[i]].Entity.GetComponent<ProbeComponent>();
                    switch (powerUpAttachPointType)
                    {
                        case Data.PowerUpManagerAttributes.PowerUpAttachmentPointType.Entity:
                        default:
                            probeComponent.Attach(entity);
                            break;
                        case Data.PowerUpManagerAttributes.PowerUpAttachmentPointType.Location:
                        case Data.PowerUpManagerAttributes.PowerUpAttachmentPointType.CustomScriptableNode:
                            probeComponent.Attach(payload.Instance.Version.CustomPowerUpSpawnPoint, payload.Instance.LocationName);
                            break;
                        case Data.PowerUpManagerAttributes.PowerUpAttachmentPointType.LocationInheritOrientation:
                            probeComponent.Attach(payload.Instance.Version.CustomPowerUpSpawnPoint, true);
                            break;
                        case Data.PowerUpManagerAttributes.PowerUpAttachmentPointType.LocationInheritFullOrientation:
                            probeComponent.Attach(payload.Instance.Version.CustomPowerUpSpawnPoint, true, true);
                            break;
                    }
                    probeComponent.FireDurationMaximum = payload.Instance.Version.CurrentPowerUpAction.TriggerDuration;
                    probeComponent.SetProbeRadius(payload.Instance.Version.CurrentPowerUpAction.TriggerRadius);
                    probeComponent.SetProbeHeightOffset(payload.Instance.Version.CurrentPowerUpAction.ProbeHeightOffset);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RemoveTriggerVolumes(PowerUpInstanceStatePayload payload, Entity<Sim> entity)
        {
            for (int i = 0; i < Data.PowerUpManagerAttributes.kProbeIdx.Length; ++i)
            {
                if (!ReferenceEquals(payload.PowerUpManagerComponent.mProbes[Data.PowerUpManagerAttributes.kProbeIdx[i]], null))
                {
                    payload.PowerUpManagerComponent.mProbes[Data.PowerUpManagerAttributes.kProbeIdx[i]].Entity.GetComponent<ProbeComponent>().Detach();
                }
            }
        }
        #region IChecksumable
        [MethodImpl(MethodImplOptions.NoInlining)]
        public sealed override int GetChecksum()
        {
            unchecked
            {
                return base.GetChecksum()
                    + (mTriggeringEntity?.GetChecksum() ?? 0)
                    ;
            }
        }
        #endregion
    }
}

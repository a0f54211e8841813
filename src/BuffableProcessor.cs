using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Events;
using Carbon.Core.Pooling;
using Carbon.Network;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Collects buff requests from events and applies them to entity buckets during DoProcess, so
    /// events arriving at any time take effect at one fixed point in the update.
    /// </summary>
    public class BuffableProcessor : SimProcessorBase
    {
		private readonly Collection<ModifyBuffRequest<Sim>> mBuffRequests = new Collection<ModifyBuffRequest<Sim>>();

		private IEventBroadcaster mEventBroadcaster;
		
        #region IProcessor Interface
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
			// The buffer pool must exist before any bucket is initialized. Shutdown releases it
			// last, after queued requests are returned.
			BuffBucket<Sim>.InitializePool();

			ModifyBuffRequest<Sim>.EnsurePoolRegistration();

			entityProcess.EventMediator.RegisterListener(ModifyBuffRequestEvent.kEventID, ModifyBuffRequestEventHandler);
			entityProcess.EventMediator.RegisterListener(EntityLifetimeStageEvent<Sim>.kEventID, EntityLifetimeStageEventHandler);

			mEventBroadcaster = entityProcess.CreationPayload.EventBroadcaster;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
			for (int i = 0; i < mBuffRequests.Count; ++i)
			{
				ModifyBuffRequest<Sim> request = mBuffRequests[i];
				request.ReleaseToPool();
			}
			mBuffRequests.Clear();

			ModifyBuffRequest<Sim>.ShutdownPool();

            entityProcess.EventMediator.UnregisterListener(ModifyBuffRequestEvent.kEventID, ModifyBuffRequestEventHandler);
			entityProcess.EventMediator.UnregisterListener(EntityLifetimeStageEvent<Sim>.kEventID, EntityLifetimeStageEventHandler);

			mEventBroadcaster = null;

			BuffBucket<Sim>.ShutdownPool();
        }
        #endregion
        
        #region ProcessorBase overrides
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            EntitySystem<Sim> entitySystem = entityProcess.EntitySystem;

            for (int i = 0; i < mBuffRequests.Count; ++i)
            {
                ModifyBuffRequest<Sim> request = mBuffRequests[i];

				Entity<Sim> entity;
				// Requests for entities that are gone, or that have no buffable component, are
				// dropped. Each request is still returned to the pool.
				if(!entitySystem.TryGetEntityByInstanceID(request.Entity, out entity))
                {
					request.ReleaseToPool();
					continue;
                }

				var component = entity.GetComponent<BuffableComponent<Sim>>();
				if(component == null)
                {
					request.ReleaseToPool();
					continue;
				}

				if (request.Action == ModificationOperation.Add)
				{
					component.Bucket.AddBuff(request.Buff, request.Scalar);
				}
				else
				{
					component.Bucket.RemoveBuff(request.Buff, request.Scalar);
				}

				request.ReleaseToPool();
            }

            mBuffRequests.Clear();
        }
        #endregion

        #region Event Handlers
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ModifyBuffRequestEventHandler(ModifyBuffRequestEvent ev)
        {
			// Add() hands out a pooled request stored in the list. Every field is overwritten, so
			// nothing remains from its last use.
			ModifyBuffRequest<Sim> request = mBuffRequests.Add();

			request.Entity = ev.Entity;
			request.Buff = ev.Buff;
			request.Scalar = ev.Scalar;
			request.Action = ev.Action;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
		private void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
        }
        #endregion
    }
}

/*
 * Runs buff handling for Sim entities as a simulation processor. OnInitialize sets up the
 * component, buffer and request pools and subscribes to events. ModifyBuffRequestEvent only queues
 * a pooled ModifyBuffRequest; DoProcess later applies each queued request to its entity's bucket,
 * and then every buffable bucket recalculates its dirty buffers. OnShutdown releases any queued
 * requests, unsubscribes and shuts down the pools that OnInitialize set up.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;
using Carbon.Network;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public class BuffableProcessor : SimProcessorBase
    {
		private readonly Collection<ModifyBuffRequest<Sim>> mBuffRequests = new Collection<ModifyBuffRequest<Sim>>();
		/// <summary>
		/// Shared by every bucket in one DoProcess pass and cleared at the end of it, so nothing
		/// carries over between updates.
		/// </summary>
		private readonly Collection<BuffModifiedAction> mModificationScratchpad = new Collection<BuffModifiedAction>();

		private IEventBroadcaster mEventBroadcaster;
		
        #region IProcessor Interface
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
			BuffableComponent<Sim>.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);

			// BuffBucket counts its pool users, so this call pairs with the ShutdownPool in
			// OnShutdown.
			BuffBucket<Sim>.InitializePool();

			ModifyBuffRequest<Sim>.InitializePool();

			entityProcess.AddHandler<ModifyBuffRequestEvent>(ModifyBuffRequestEventHandler);
			entityProcess.AddHandler<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);

			mEventBroadcaster = entityProcess;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
			// Requests still queued at shutdown go back to their pool before that pool shuts down.
			for (int i = 0; i < mBuffRequests.Count; ++i)
			{
				ModifyBuffRequest<Sim> request = mBuffRequests[i];
				ModifyBuffRequest<Sim>.Release(request);
			}
			mBuffRequests.Clear();

			ModifyBuffRequest<Sim>.ShutdownPool();

            entityProcess.RemoveHandler<ModifyBuffRequestEvent>(ModifyBuffRequestEventHandler);
			entityProcess.RemoveHandler<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);

			mEventBroadcaster = null;

			BuffBucket<Sim>.ShutdownPool();

			BuffableComponent<Sim>.ShutdownPooledComponentID();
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

				Entity<Sim> entity = request.EntityToBuff;
				// A request for an entity that is gone or has no buffable component is released
				// and dropped.
				if(!entitySystem.Contains(entity))
                {
					ModifyBuffRequest<Sim>.Release(request);
					continue;
                }

				var component = entity.GetComponent<BuffableComponent<Sim>>();
				if(component == null)
                {
					ModifyBuffRequest<Sim>.Release(request);
					continue;
				}

				// Every buff in a request uses the same operation and stack count; any operation
				// other than Add becomes a removal.
				for (int j = 0; j < request.BuffsToApply.Count; ++j)
				{
					if (request.BuffModification == ModificationOperation.Add)
					{
						component.Bucket.AddBuff(request.BuffsToApply[j], request.Scalar);
					}
					else
					{
						component.Bucket.RemoveBuff(request.BuffsToApply[j], request.Scalar);
					}
				}

				// Released after use; the list is cleared after the loop, so released requests are
				// not reached again.
				ModifyBuffRequest<Sim>.Release(request);
            }

            mBuffRequests.Clear();

			// The buckets recalculate the buffers the requests made dirty, so the buffed copies
			// show the changes from this point of the update on.
			foreach (Entity<Sim> entity in entitySystem.Query().HasAll<BuffableComponent<Sim>>())
			{
				// The requests above marked buffers dirty or queued bucket requests, and this call
				// processes both; buckets with nothing dirty return false and add nothing to the
				// scratchpad.
				entity.GetComponent<BuffableComponent<Sim>>().Bucket.RecalculateDirtyBuffs(mModificationScratchpad);
			}
			mModificationScratchpad.Clear();
        }
        #endregion

        #region Event Handlers
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ModifyBuffRequestEventHandler(ModifyBuffRequestEvent ev)
        {
			// Reserve hands out a pooled request that is stored in the list. Every field is
			// overwritten, so nothing remains from its last use.
			ModifyBuffRequest<Sim> request = ModifyBuffRequest<Sim>.Reserve(ev.EntityToBuff, ev.BuffsToApply, ev.BuffModification, ev.Scalar);
			mBuffRequests.Add(request);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
		private void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
        }
        #endregion
    }
}

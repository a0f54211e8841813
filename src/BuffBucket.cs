/*
 * Holds one AttributeBuffer per buffable object of an entity, each reserved from a process-wide
 * pool and keyed by its object's ID. Buff changes arrive through AddBuff, RemoveBuff or
 * ApplyBuffModification. A change to a buff already applied edits its stack count and marks the
 * buffer dirty, while a first add or a final removal is queued in mBuffRequests.
 * RecalculateDirtyBuffs turns those requests into BuffModifiedActions on their buffers, has each
 * dirty buffer recalculate, and reports the processed actions to the caller. InitializePool must
 * have run before Initialize; buffers go back to the pool in Initialize and Clear.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public class BuffBucket<TEntity> : IEnumerable<ObjectBase> where TEntity : EntityType
	{
		/// <summary>
		/// A deferred first add or final removal for one buffer, kept until ProcessBuffRequests
		/// turns it into a BuffModifiedAction.
		/// </summary>
		private struct BuffRequest
		{
			public readonly AttributeBuffer Buffer;
			public readonly BuffAttributes Buff;
			public readonly ModificationOperation Operation;
			public readonly int Scalar;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public BuffRequest(AttributeBuffer buffer, BuffAttributes buff, ModificationOperation operation, int scalar)
			{
				Buffer = buffer;
				Buff = buff;
                Operation = operation;
				Scalar = scalar;
			}
		}
		
		// We use a pool for attribute buffers to preallocate some pretty expensive resources. These buffers will get reused across component/entity
		// pool lifetimes, which further reduces allocation overhead. Pretty hacky, unfortunately, but it gives us VERY substantial improvements to
		// GC and creation performance.
		private static StackPool<AttributeBuffer> sAttributeBuffers;
		// The pool is the process's: peers of one game in one process share it, the first to
		// initialize makes it and the last to shut down ends it.
		private static int sAttributeBufferUsers;
		/// <summary>
		/// Given to the pool as its InitialCapacity, with the growth step below as its
		/// GrowthAmount.
		/// </summary>
		private const int kMaxExpectedAttributeBuffers = 7000;
		private const int kAttributeBufferPoolGrowthAmount = 1000;
		private const int kEstimatedBuffableAttributesPerEntity = 12;

		public const int kEstimatedBuffModificationsPerFrame = 10;
		
		private int mDirtyBuffAttributesChecksum;
		private int mAppliedBuffsChecksum;
		private int mBuffMapChecksum;
		
		public readonly AttributeBufferCollection BufferMap = new AttributeBufferCollection();
		/// <summary>
		/// Buffers awaiting recalculation, stored by ID; RecalculateDirtyBuffs checks membership by
		/// key and empties it afterward.
		/// </summary>
		private readonly SortedCollection<Suid, AttributeBuffer> mDirtyBuffAttributes = new SortedCollection<Suid, AttributeBuffer>();
		/// <summary>
		/// Set only through Reparent and reset to null by Initialize and Clear.
		/// </summary>
		private BuffBucket<TEntity> mBaseBucket;
		
		private readonly Collection<BuffRequest> mBuffRequests = new Collection<BuffRequest>();
		/// <summary>
		/// Scratch list reused by RecalculateDirtyBuffs to collect each dirty buffer's actions
		/// before CalculateBuffs clears them.
		/// </summary>
		private readonly Collection<BuffModifiedAction> mParentBuffModifications = new Collection<BuffModifiedAction>();

		#region Properties
		public BuffBucket<TEntity> BaseBucket { [MethodImpl(MethodImplOptions.NoInlining)] get { return mBaseBucket; } }
		/// <summary>
		/// Yields lazily, so each enumeration walks BufferMap as it is at that moment.
		/// </summary>
		public IEnumerable<Suid> BuffedSuids
        {
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				using (var iterator = BufferMap.GetEnumerator())
				{
					while (iterator.MoveNext())
					{
						yield return iterator.Current.ID;
					}
				}
			}
        }
		#endregion

        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
		public static void InitializePool()
		{
			// Post-increment: only the call that finds the count at zero builds the pool; later
			// calls only count another user.
			if (sAttributeBufferUsers++ > 0)
			{
				return;
			}
			ASSERT.IsTrue(sAttributeBuffers == null, "Invalid Entrance");

			// ItemInitializer throws, so buffers are set up by AttributeBuffer.Initialize after
			// ReserveItem, and the releaser does no work.
			sAttributeBuffers = new StackPool<AttributeBuffer>
			{
				ItemCreator = delegate { return new AttributeBuffer(); },
				ItemInitializer = delegate (AttributeBuffer obj) { throw new InvalidOperationException("This should never, ever be called."); },
				ItemReleaser = delegate { },
				InitialCapacity = kMaxExpectedAttributeBuffers,
				GrowthAmount = kAttributeBufferPoolGrowthAmount,
				DebugName = "Buff Bucket AttributeBuffers"
			};
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ShutdownPool()
		{
			// Pre-decrement: the pool is disposed only when the last user leaves; for example, two
			// initializations need two shutdowns, and only the second one disposes it.
			if (--sAttributeBufferUsers > 0)
			{
				return;
			}
			ASSERT.IsTrue(sAttributeBuffers != null, "Invalid Exit");

			sAttributeBuffers.Dispose();
			sAttributeBuffers = null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Initialize<TObjEnumerable>(TObjEnumerable attributes) where TObjEnumerable : IEnumerable<ObjectBase>
		{
			ASSERT.IsTrue(sAttributeBuffers != null, "sAttributeBuffers is null, make sure we are calling InitializePool at the proper time");

			// Release all attributes and clear their lists.
			using (var iterator = BufferMap.GetEnumerator())
			{
				while (iterator.MoveNext())
				{
					// This bucket is reused along with its pooled component, so buffers from its
					// previous use go back to the pool before the map is emptied.
					sAttributeBuffers.ReleaseItem(iterator.Current);
				}
			}
			BufferMap.Clear();

			mBuffRequests.Clear();
			mParentBuffModifications.Clear();
			mBaseBucket = null;
			mDirtyBuffAttributes.Clear();
			// All three checksum fields start at zero for each use.
			mDirtyBuffAttributesChecksum = mAppliedBuffsChecksum = mBuffMapChecksum = 0;
			
			// Re-initialize all of the attributes.
			using (var iterator = attributes.GetEnumerator())
			{
				while (iterator.MoveNext())
				{
					var obj = iterator.Current;

					// Each object gets a pooled buffer that Initialize re-targets at it and keys
					// by its ID.
					AttributeBuffer attributeBuffer = sAttributeBuffers.ReserveItem();
					attributeBuffer.Initialize(obj, BuffUtilities.kDefaultAttributeDuplicationCharacteristics);

					BufferMap.Add(attributeBuffer);
				}
			}
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public int GetChecksum()
		{
			ASSERT.IsEmulator();

			// 17 << 5 = 544 and 544 * 23 = 12512, plus mAppliedBuffsChecksum. The step repeats for
			// mBuffMapChecksum, so swapping the two values changes the result.
			int hash = 17;
			
			hash <<= 5;
			hash = (hash * 23) + mAppliedBuffsChecksum;
			
			hash <<= 5;
			hash = (hash * 23) + mBuffMapChecksum;
			
			return hash;
		}

		/// <summary>
		/// Recalculates all of the AttributeBuffers that we have enqueued for recalculation in our BufferMap
		/// by applying any modifications we've accrued. Clears out the dirty set on success.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool RecalculateDirtyBuffs(Collection<BuffModifiedAction> modificationScratchpad)
		{
			// Requests are turned into modifications first, so the buffers they touch are already
			// dirty when the check below runs.
			ProcessBuffRequests();
			
			if (mDirtyBuffAttributes.Count != 0)
			{
				mParentBuffModifications.Clear();

				using (var iterator = BufferMap.GetEnumerator())
				{
					while (iterator.MoveNext())
					{
						AttributeBuffer dirtyBuff = iterator.Current;
						// The walk follows BufferMap order; buffers outside the dirty set are left
						// alone.
						if (!mDirtyBuffAttributes.ContainsKey(dirtyBuff.ID))
						{
							continue;
						}

						// Copied before CalculateBuffs runs, because it clears
						// UnprocessedBuffModifications.
						for (int i = 0; i < dirtyBuff.UnprocessedBuffModifications.Count; ++i)
						{
							mParentBuffModifications.Add(dirtyBuff.UnprocessedBuffModifications[i]);
						}

						dirtyBuff.CalculateBuffs();
					}
				}

				// Hand the processed modifications to the caller so they can be cascaded to child buckets.
				for (int i = 0; i < mParentBuffModifications.Count; ++i)
				{
					// Appended rather than replaced, so the caller's scratchpad keeps whatever it
					// already held.
					modificationScratchpad.Add(mParentBuffModifications[i]);
				}

				mDirtyBuffAttributes.Clear();
				
				return true;
			}
			
			// With no dirty buffers, nothing is recalculated and the scratchpad is left untouched.
			return false;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ProcessBuffRequests()
		{
			for (int i = 0; i < mBuffRequests.Count; ++i)
			{
				BuffRequest request = mBuffRequests[i];
				BuffModifiedAction bma;

				// Any operation other than Add, including the Subtract that UpdateBuffRequests
				// queues, becomes a Remove action.
				if(request.Operation == ModificationOperation.Add)
				{
					bma = new BuffModifiedAction(ModificationOperation.Add, new AppliedBuffEntry(request.Buff, request.Scalar), request.Buffer.ID);
				}
                else
                {
					bma = new BuffModifiedAction(ModificationOperation.Remove, new AppliedBuffEntry(request.Buff, request.Scalar), request.Buffer.ID);
				}

				// Routed through ApplyBuffModification, so a request whose buffer ID is not in
				// BufferMap is dropped.
				ApplyBuffModification(bma);
			}

			// ApplyBuffModification queues no requests, so the loop sees a fixed list before it is
			// cleared.
			mBuffRequests.Clear();
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Reparent(BuffBucket<TEntity> newBaseBucket)
		{
			// Only records the new base bucket; no buffer is recalculated here.
			mBaseBucket = newBaseBucket;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		/// <summary>
		/// Given a Collection of parent BuffModifiedActions, add all of them to this Bucket's dirty list.
		/// </summary>
		public void FlagAsDirtyByParent(Collection<BuffModifiedAction> parentModifications)
		{
			using (var iterator = BufferMap.GetEnumerator())
			{
				while (iterator.MoveNext())
				{
					var attributeBuffer = iterator.Current;

					// Buffers that are already dirty receive no parent actions in this call.
					if (mDirtyBuffAttributes.ContainsKey(attributeBuffer.ID))
					{
						continue;
					}

					for (int i = 0; i < parentModifications.Count; ++i)
					{
						BuffModifiedAction parentBuffMod = parentModifications[i];
						// Only actions aimed at other IDs are appended, and the buffer is marked
						// dirty once at least one has been added.
						if(parentBuffMod.TargetID != attributeBuffer.ID)
						{
							attributeBuffer.UnprocessedBuffModifications.Add(parentBuffMod);
							mDirtyBuffAttributes[attributeBuffer.ID] = attributeBuffer;
						}
					}
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Clear()
		{
			using (var iterator = BufferMap.GetEnumerator())
			{
				while (iterator.MoveNext())
				{
					AttributeBuffer buffer = iterator.Current;

                    // Clones of the original objects are reserved from our pool here and not the Attributedatabase
                    // We need to release our attributes to the pool in order to prevent a memory leak.
                    sAttributeBuffers.ReleaseItem(buffer);
				}
			}

			mDirtyBuffAttributes.Clear();
			BufferMap.Clear();
			
			mBaseBucket = null;
		}
		
		/// <summary>
		/// Direct lookup by ID through BufferMap.
		/// </summary>
		public AttributeBuffer this[Suid id] { [MethodImpl(MethodImplOptions.NoInlining)] get { return BufferMap[id]; } }
		#endregion
		
		#region Buff methods
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ApplyBuffModification(BuffModifiedAction bma)
		{
			ASSERT.IsTrue(bma.IsValid);
			
			AttributeBuffer buffer;
			// Actions for IDs that this bucket does not hold are ignored.
			if(BufferMap.TryGetValue(bma.TargetID, out buffer))
			{
				buffer.UnprocessedBuffModifications.Add(bma);
				mDirtyBuffAttributes[bma.TargetID] = buffer;
			}
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddBuff(BuffAttributes buff, int scalar = 1)
		{
			AddOrRemoveBuff(buff, ModificationOperation.Add, scalar);
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RemoveBuff(BuffAttributes buff, int scalar = 1)
		{
			// Removal passes Subtract, which UpdateBuffRequests treats as lowering the stack
			// count.
			AddOrRemoveBuff(buff, ModificationOperation.Subtract, scalar);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AddOrRemoveBuff(BuffAttributes buff, ModificationOperation buffAction, int scalar)
		{
			ASSERT.IsTrue(buffAction == ModificationOperation.Add || buffAction == ModificationOperation.Subtract, "Expected buff to be added or removed.");

			AddOrRemoveBuffForID(buff, buffAction, buff.Target, scalar);
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AddOrRemoveBuffForID(BuffAttributes buff, ModificationOperation buffAction, Suid id, int scalar)
		{
			ASSERT.IsTrue(buffAction == ModificationOperation.Add || buffAction == ModificationOperation.Subtract, "Expected buff to be added or removed.");

			// Check if the BuffAttribute has a wildcard ID, which corresponds to all buffable objects in the Bucket
			if(id == Suid.Zero)
			{
				using (var iterator = BufferMap.GetEnumerator())
				{
					while (iterator.MoveNext())
					{
						var attributeBuffer = iterator.Current;
						// Skips the buffer whose raw object is the one keyed by Suid.Zero, so the
						// wildcard reaches every other buffer; this lookup needs BufferMap to hold
						// a Suid.Zero entry.
						if(ReferenceEquals(attributeBuffer.RawObject, BufferMap[Suid.Zero].RawObject))
                        {
							continue;
                        }
						
						UpdateBuffRequests(attributeBuffer, buff, buffAction, scalar);
					}
				}
			}
			else
			{
				// A specific target is looked up by its ID.
				UpdateBuffRequests(BufferMap[id], buff, buffAction, scalar);
			}
		}

		/// <summary>
		/// A buff already applied (matched by reference) has its stack count edited in place, and
		/// its buffer is recalculated with the new count. Only a first add, or a removal that takes
		/// the count to zero or below, is queued as a request for the buffer.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateBuffRequests(AttributeBuffer attributeBuffer, BuffAttributes buff, ModificationOperation buffAction, int scalar)
        {
			AppliedBuffEntry appliedBuffEntry = default;
			int foundAt = -1;
			for (int i = 0; i < attributeBuffer.AppliedBuffs.Count; ++i)
			{
				appliedBuffEntry = attributeBuffer.AppliedBuffs[i];
				// Matching is by reference to the buff instance, and the first match wins.
				if (ReferenceEquals(buff, appliedBuffEntry.Buff))
				{
					foundAt = i;
					break;
				}
			}

			switch (buffAction)
			{
				case ModificationOperation.Add:
				{
					if(foundAt > -1)
                    {
						// Example: 3 stacks plus an add of 2 gives 5. The entry is written back
						// and the buffer marked dirty, so CalculateBuffs reapplies it with 5.
						appliedBuffEntry.Scalar += scalar;

						attributeBuffer.AppliedBuffs[foundAt] = appliedBuffEntry;
						mDirtyBuffAttributes[attributeBuffer.ID] = attributeBuffer;
					}
					else
                    {
						mBuffRequests.Add(new BuffRequest(attributeBuffer, buff, buffAction, scalar));
					}
				}
				break;
				case ModificationOperation.Subtract:
				{
					if(foundAt > -1)
					{
						appliedBuffEntry.Scalar -= scalar;

						// Example: 3 stacks minus 3 is 0, so a removal is queued; minus 1 leaves
						// 2, which is written back and the buffer marked dirty.
						if (appliedBuffEntry.Scalar <= 0)
						{
							mBuffRequests.Add(new BuffRequest(attributeBuffer, appliedBuffEntry.Buff, buffAction, scalar));
						}
						else
                        {
							attributeBuffer.AppliedBuffs[foundAt] = appliedBuffEntry;
							mDirtyBuffAttributes[attributeBuffer.ID] = attributeBuffer;
						}
                    }
					else
                    {
						// Removing a buff that is not applied only asserts; nothing is queued.
						ASSERT.AlwaysAssert($"Trying to remove buff: {buff}, which is not applied to Object: {attributeBuffer.RawObject}");
					}
				}
				break;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private int IndexOfMatchingAddRequest(BuffAttributes buffToRemove, AttributeBuffer buffer, int scalar)
        {
			for(int i = 0; i < mBuffRequests.Count; ++i)
            {
				BuffRequest buffRequest = mBuffRequests[i];
				// Matches on buff equality and the same buffer instance; scalar and operation are
				// not compared. Returns -1 when no request matches.
				if(buffToRemove == buffRequest.Buff && ReferenceEquals(buffer, buffRequest.Buffer))
                {
					return i;
                }
            }

			return -1;

		}
		#endregion Buff methods

		#region IEnumerable<Attribute> Interface
		[MethodImpl(MethodImplOptions.NoInlining)]
		public IEnumerator<ObjectBase> GetEnumerator()
		{
			using (var iterator = BufferMap.GetEnumerator())
			{
				while (iterator.MoveNext())
				{
					var attributeBuffer = iterator.Current;
					// Enumerating the bucket yields the buffed copies, not the raw objects.
					yield return attributeBuffer.BuffedObj;
				}
			}
		}
		#endregion
		
		#region IEnumerable Interface
		[MethodImpl(MethodImplOptions.NoInlining)]
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion
	}
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using Carbon.Core;
using Carbon.Core.Pooling;
using JetBrains.Annotations;

namespace Carbon.Simulation
{
    /// <summary>
    /// Implements the <see cref="IConsistencyRecordStore"/> interface, allocating consistency records for each frame.
    /// </summary>
    /// <typeparam name="TRecord">The type of record to manage.</typeparam>
    /// <typeparam name="TRecordBuilder">The type of builder to record with.</typeparam>
    internal sealed partial class ConsistencyRecordStore<TRecord, TRecordBuilder> : IConsistencyRecordStore
        where TRecord : ConcreteConsistencyRecord, new()
        where TRecordBuilder : ConsistencyRecordBuilder<TRecord>, new()
    {
        #region Member Variables

        /// <summary>
        /// Used to serialize the debug output.
        /// </summary>
        private static readonly StringBuilder sStringBuilder = new StringBuilder();

        /// <summary>
        /// Used to build the consistency record of each frame.
        /// </summary>
        private static readonly TRecordBuilder sRecordBuilder = new TRecordBuilder();

        /// <summary>
        /// This object maintains the consistency records based on replicated frames handled. 
        /// </summary>
        private ObjectPool<TRecord> mRecordPool;

        /// <summary>
        /// Maximum number of records to retain in <see cref="ConsistencyRecordStore{TRecord,TRecordBuilder}.mActiveRecords"/> before discarding old data.
        /// </summary>
        private readonly Int32 mMaxRetainedRecords = Int32.MaxValue;

        /// <summary>
        /// Contains all active records that the consistency record store is hanging onto.  This queue contains stuff for in-progress frames
        /// and the completed records of recently completed frames.
        /// </summary>
        private readonly Queue<TRecord> mActiveRecords = new Queue<TRecord>();

        #endregion

        #region Implementation of IConsistencyRecordStore

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartRecording()
        {
            // Each recording session gets a fresh pool, and records are built on demand by the
            // parameterless constructor.
            mRecordPool = new StackPool<TRecord>(() => new TRecord());
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StopRecording()
        {
            // All active records go back to the pool before it is disposed, so none stays queued
            // against a disposed pool.
            while (mActiveRecords.Count > 0)
            {
                this.DiscardOldestFrameRecord();
            }
            
            // After this the pool is null, so BeginFrameRecord needs another StartRecording call
            // first.
            mRecordPool.Dispose();
            mRecordPool = null;
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IConsistencyRecord BeginFrameRecord(SimFrameNumber frameNumber)
        {
            TRecord record = mRecordPool.Acquire();

            // Initialize runs before enqueueing, so the queue only ever holds records stamped with
            // their frame.
            record.Initialize(frameNumber);
            mActiveRecords.Enqueue(record);

            // With the default limit of Int32.MaxValue this trim never runs, and history grows for
            // the whole session.
            if (mActiveRecords.Count > mMaxRetainedRecords)
            {
                // The oldest record is discarded only after the new one is queued, so the queue
                // can briefly hold one record over the limit.
                DiscardOldestFrameRecord();
            }
            
            return record;
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EndFrameRecord(IConsistencyRecord record, Checksum checksum)
        {
            // The frame being ended must be one still queued; finished records stay in the queue
            // as history, so it is the oldest only while nothing has finished before it.
            Debug.Assert(mActiveRecords.Count > 0);
            // Nothing is dequeued or changed here; finished records stay in the queue as history
            // until they are trimmed.
            Debug.Assert(mActiveRecords.Contains((TRecord)record));
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SerializeHistory(TextWriter textWriter)
        {
            // The builder is static and shared by every store of the same type arguments, so it is
            // cleared before each dump and calls must not overlap.
            sStringBuilder.Clear();
        
            foreach (TRecord record in mActiveRecords)
            {
                record.Write(sStringBuilder);
                sStringBuilder.AppendLine();
            }
        
            textWriter.WriteLine(sStringBuilder);
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SerializeHistoryRange(TextWriter textWriter, SimFrameNumber from, SimFrameNumber to)
        {
            sStringBuilder.Clear();
            
            foreach (TRecord record in mActiveRecords)
            {
                // Records are queued in frame order, so the scan skips frames before the range and
                // stops at the first frame past its end.
                if (record.FrameNumber < from)
                {
                    continue;
                }
                else if (record.FrameNumber > to)
                {
                    // Breaking here relies on frames rising through the queue; out-of-order frames
                    // after this point would be left out.
                    break;
                }
                
                record.Write(sStringBuilder);
                sStringBuilder.AppendLine();
            }
            
            textWriter.WriteLine(sStringBuilder);
        }
        #region Methods

        /// <summary>
        /// Helper that discards the oldest received frame record.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DiscardOldestFrameRecord()
        {
            // The dequeued record is handed back to the pool and must not be used again after
            // this.
            mRecordPool.Release(mActiveRecords.Dequeue());
        }

        #endregion

        #endregion
    }
}

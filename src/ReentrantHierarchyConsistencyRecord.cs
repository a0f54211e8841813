using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Pooling;
using Carbon.Core.Services;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

namespace Carbon.Simulation
{
    internal sealed class ReentrantHierarchyConsistencyRecord : ConcreteConsistencyRecord
    {
        /// <summary>
        /// 
        /// Using this class:
        /// 
        /// 1. Add sections to the record via the "***Section" calls.
        /// 2. Add elements to the sections via the "AddElement" calls.
        ///
        /// </summary>
        #region Nested Types

        private sealed class RecordElement
        {
            public Name ElementName;
            public Checksum ElementChecksum;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Initialize(Name name)
            {
                ElementName = name;
                ElementChecksum = Checksum.MakeInitializedChecksum();
            }
        }

        private sealed class ObjectPools
        {
            public readonly StackPool<Dictionary<int, List<RecordElement>>>
                mRecordSectionPool = 
                new StackPool<Dictionary<int, List<RecordElement>>>(() => new Dictionary<int, List<RecordElement>>());

            public readonly StackPool<List<Name>>
                mRecordFQNComponentPool = 
                new StackPool<List<Name>>(() => new List<Name>(kMaxSectionDepthAllocation));

            public readonly StackPool<Stack<int>>
                mRecordSectionStackPool = 
                new StackPool<Stack<int>>(() => new Stack<int>(kMaxSectionDepthAllocation));

            public readonly StackPool<List<RecordElement>>
                mRecordElementListPool = 
                new StackPool<List<RecordElement>>(() => new List<RecordElement>(kInitialPerSectionElementAllocation));

            public readonly StackPool<RecordElement>
                mRecordElementPool = 
                new StackPool<RecordElement>();

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Shutdown()
            {   
                // NOTE: Removed assertions due to synchronized consistency records in MT.
                // The usage of object pools is unsafe for cleanup which is why is was done this way in the first place,
                // and it triggered a large number of assertions in the process.
                
                mRecordElementPool.Shutdown();

                mRecordElementListPool.ReleaseValues();
                mRecordElementListPool.Shutdown();

                mRecordElementListPool.ReleaseValues();
                mRecordSectionStackPool.Shutdown();

                mRecordElementListPool.ReleaseValues();
                mRecordFQNComponentPool.Shutdown();

                mRecordElementListPool.ReleaseValues();
                mRecordSectionPool.Shutdown();

                mRecordElementListPool.ReleaseValues();
            }
        }

        #endregion

        const int                           kMaxSectionDepthAllocation = 8;
        const int                           kInitialPerRecordSectionAllocation = 64;
        const int                           kInitialPerSectionElementAllocation = 4;

        #region Initialization

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ReentrantHierarchyConsistencyRecord()
        {
            // Some direct consumers of this class don't give us a pool so we just allocate a normal one.
            mObjectPools = new ObjectPools();

            mAggregateChecksum = Checksum.MakeInitializedChecksum();
            mNoOpChecksum = Checksum.MakeInitializedChecksum();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ReentrantHierarchyConsistencyRecord(ObjectPools objPools)
        {
            #if DEBUG
            // This must be busted somehow if it's false.
            Assert.That(objPools != null);
            #endif

            SetActive(false);

            mObjectPools = objPools;
            mAggregateChecksum = Checksum.MakeInitializedChecksum();
            mNoOpChecksum = Checksum.MakeInitializedChecksum();
            mSectionOverflow = 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnInitialize()
        {
            #if DEBUG
            Assert.That(mAggregateChecksum.IsInitialized());
            Assert.That(mNoOpChecksum.IsInitialized());
            Assert.That(mSectionOverflow == 0);
            Assert.That(mSectionFQNComponents == null);
            Assert.That(mActiveSectionStack == null);
            Assert.That(mSections == null);
            #endif

            mSectionFQNComponents = mObjectPools.mRecordFQNComponentPool.Get();
            mActiveSectionStack = mObjectPools.mRecordSectionStackPool.Get();
            mSections = mObjectPools.mRecordSectionPool.Get();

            mSectionFQNComponents.Capacity = kMaxSectionDepthAllocation;

#if DEBUG
            // Base section assertion.
            int alwaysZeroBaseSectionChecksum;
            var baseSectionFQN = BuildFQNForCache(mSectionFQNComponents, out alwaysZeroBaseSectionChecksum);
            #endif

            // Build our base section.
            mActiveSection = mObjectPools.mRecordElementListPool.Get();
            mSections[0] = mActiveSection;
            #if DEBUG
            Assert.That(mActiveSection.Count == 0 &&
                        mActiveSection.Capacity >= kInitialPerSectionElementAllocation);

            Assert.That(mCurrentSectionFQNChecksum == 0);
            Assert.That(baseSectionFQN.Length == 0 && sSortedFQNLookup.ContainsKey(baseSectionFQN));
            #endif

            // The trailing zero here is a structural element of the hash.
            // This prevents a change in checksum as we exit a section against the base section,
            // since otherwise the section exit would hash nothing, which is the same as
            // when we started at the base section.
            mCurrentSectionFQNChecksum = 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnClear()
        {
            foreach(var kvPair in mSections)
            {
                var sectionValue = kvPair.Value;
#if DEBUG
                Assert.That(sectionValue.Count != 0 || kvPair.Key == 0);
                #endif

                for(var elementIndex = 0; elementIndex < sectionValue.Count; ++elementIndex)
                {
                    // Return the element.
                    var poolElem = sectionValue[elementIndex];

                    #if DEBUG
                    // Releasing the element.
                    Assert.That(poolElem.ElementName.Hash != 0);
                    #endif

                    mObjectPools.mRecordElementPool.Release(poolElem);
                }

                sectionValue.Clear();
                mObjectPools.mRecordElementListPool.Release(sectionValue);
            }

            mSections.Clear();
            mObjectPools.mRecordSectionPool.Release(mSections);

            mSectionFQNComponents.Clear();
            mObjectPools.mRecordFQNComponentPool.Release(mSectionFQNComponents);

            mActiveSectionStack.Clear();
            mObjectPools.mRecordSectionStackPool.Release(mActiveSectionStack);

            if(sSortedFQNLookup.Count > 0)
            {
                // When we clear a document we should can clear our lifetime cache.
                // This would be expensive to persist anyway due to varying framerate and should not be required to keep a
                // sizeable/effective cache alive long-term.
                sSortedFQNLookup.Clear();
                sFQNCache.Clear();
            }

            mSectionOverflow = 0;
            mCurrentSectionFQNChecksum = 0;
            mAggregateChecksum.Clear();
            mNoOpChecksum.Clear();
        }

        #endregion

        #region Modification API

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void BeginSection(Name sectionName)
        {
            if(!IsActive || !ServiceContext.Static.HasService<GameplayConsistencyDataService>()) { return; }

            if(mSectionOverflow != 0)
            {
                ++mSectionOverflow;
                return;
            }

            mSectionFQNComponents.Add(sectionName);

            if(mSectionFQNComponents.Count > kMaxSectionDepthAllocation)
            {
                mSectionFQNComponents.RemoveAt(mSectionFQNComponents.Count - 1);
                mSectionOverflow = 1;
                return;
            }

            mActiveSectionStack.Push(mCurrentSectionFQNChecksum);
            mCurrentSectionFQNChecksum = Checksum.ChecksumOptimizedArray(mCurrentSectionFQNChecksum, sectionName.Hash);

            if(!mSections.TryGetValue(mCurrentSectionFQNChecksum, out var section))
            {
                section = mObjectPools.mRecordElementListPool.Get();

                #if DEBUG
                Assert.That(section.Count == 0);
                var sectionFQN = BuildFQNForCache(mSectionFQNComponents, out int alwaysZeroSectionFQNChecksum);

                // Current section assertion.
                Assert.That(sSortedFQNLookup.ContainsKey(sectionFQN));
                #endif

                mSections[mCurrentSectionFQNChecksum] = section;
            }

            mActiveSection = section;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void EndSection(Name sectionName)
        {
            if(!IsActive || sectionName.Hash == 0 || !ServiceContext.Static.HasService<GameplayConsistencyDataService>()) { return; }

            Assert.That(mSectionFQNComponents.Count > 0);
            Assert.That(mActiveSectionStack.Count > 0);

            if(mSectionOverflow > 0)
            {
                --mSectionOverflow;
                return;
            }

            Assert.That(mSectionFQNComponents.Count > 0);
            mSectionFQNComponents.RemoveAt(mSectionFQNComponents.Count - 1);

            mCurrentSectionFQNChecksum = mActiveSectionStack.Pop();

            #if DEBUG
            var previousSectionFQN = BuildFQNForCache(mSectionFQNComponents, out int alwaysZeroPreviousSectionFQNChecksum);
            Assert.That(sSortedFQNLookup.ContainsKey(previousSectionFQN));
            #endif

            #if DEBUG
            Assert.That(mSections.TryGetValue(mCurrentSectionFQNChecksum, out var activeSection),
                               "I couldn't find the previously hashed element from this section!");
            #else
            if(!mSections.TryGetValue(mCurrentSectionFQNChecksum, out var activeSection)) { return; }
            #endif

            mActiveSection = activeSection;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void AddElement(Name name, int value)
        {
            if(!IsActive || !ServiceContext.Static.HasService<GameplayConsistencyDataService>()) { return; }

            var element = mObjectPools.mRecordElementPool.Get();
            element.Initialize(name);

            element.ElementChecksum = Checksum.ChecksumOptimizedArray(element.ElementChecksum, value);
            // The aggregate takes each element with the section it is added to.
            mAggregateChecksum.Add(mCurrentSectionFQNChecksum);
            mAggregateChecksum.Add(element.ElementChecksum);
            mActiveSection.Add(element);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void NoOp(Name name)
        {
            if(!IsActive || !ServiceContext.Static.HasService<GameplayConsistencyDataService>()) { return; }

            var element = mObjectPools.mRecordElementPool.Get();
            element.Initialize(name);

            mActiveSection.Add(element);
        }

        #endregion

        #region Accessors

        /// <summary>
        /// A record gathers only while active: one a consumer makes directly is active at once,
        /// one the builder makes for its pool waits until it is activated.
        /// </summary>
        private bool IsActive
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mIsActive; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetActive(bool active)
        {
            mIsActive = active;
        }

        public override int ConsistencyChecksum
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mAggregateChecksum.Value; }
        }

        #endregion

        #region Pretty Printing

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnWrite(StringBuilder stringBuilder, string indent)
        {
            var keyIterator = mSections.Keys.GetEnumerator();
            for(var sectionIndex = 0; sectionIndex < mSections.Count; ++sectionIndex)
            {
                keyIterator.MoveNext();
                var sectionHashKey = keyIterator.Current;

                var section = mSections[sectionHashKey];
                for(int elemIndex = 0; elemIndex < section.Count; ++elemIndex)
                {
                    var elem = section[elemIndex];
                    stringBuilder.AppendFormat(@"""{0}"" : ""{1}""", elem.ElementName, elem.ElementChecksum);

                    if(elemIndex + 1 < section.Count)
                    {
                        stringBuilder.Append(",");
                    }

                    stringBuilder.AppendLine();
                }
                if(sectionIndex + 1 < mSections.Count)
                {
                    stringBuilder.Append(",");
                }

                stringBuilder.AppendLine();
            }
        }

        #endregion

        #region Section reconstruction

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string BuildFQNForCache(List<Name> fqnComponents, out int cacheKey)
        {
            sStringBuilder.Clear();

            for(var sectionIndex = 0; sectionIndex < fqnComponents.Count; ++sectionIndex)
            {
                var sectionName = fqnComponents[sectionIndex];
                var separator = sectionIndex + 1 < fqnComponents.Count ? "." : "";

                sStringBuilder.AppendFormat("{0}{1}", sectionName, separator);
            }

            var sectionString = sStringBuilder.ToString();

            int sectionIndexInMap;
            string foundCacheKey;
            if(sSortedFQNLookup.TryGetIndexOf(sectionString, out sectionIndexInMap))
            {
                // A textual cache entry.
                var cacheElderString = sSortedFQNLookup.GetKeyAtIndex(sectionIndexInMap);

                #if DEBUG
                Assert.That(sFQNCache.TryGetValue(cacheElderString.GetHashCode(), out foundCacheKey));
                Assert.That(cacheElderString == sectionString);
                Assert.That(cacheElderString.GetHashCode() == sectionString.GetHashCode());
                #endif

                cacheKey = cacheElderString.GetHashCode();
                return cacheElderString;
            }

            // Found no cache entry; record it.
            sSortedFQNLookup[sectionString] = sectionIndexInMap;
            sFQNCache[sectionString.GetHashCode()] = sectionString;

            #if DEBUG
            Assert.That(sSortedFQNLookup.TryGetIndexOf(sectionString, out sectionIndexInMap));
            Assert.That(sFQNCache.TryGetValue(sectionString.GetHashCode(), out foundCacheKey));
            #endif

            cacheKey = sectionString.GetHashCode();
            return sectionString;
        }

        #endregion

        #region Statics
        static readonly    StringBuilder                   sStringBuilder = new StringBuilder();
        static readonly    Dictionary<int, string>         sFQNCache = new Dictionary<int, string>();
        static readonly    SortedCollection<string, int>   sSortedFQNLookup = new SortedCollection<string, int>();
        #endregion

        #region Fields
        private readonly Name kRootSectionName;
        private readonly ObjectPools mObjectPools;
        private readonly Checksum mAggregateChecksum;
        private readonly Checksum mNoOpChecksum;
        private int mSectionOverflow;
        private int mCurrentSectionFQNChecksum;
        private List<Name> mSectionFQNComponents;
        private Stack<int> mActiveSectionStack;
        private Dictionary<int, List<RecordElement>> mSections;
        private List<RecordElement> mActiveSection;
        private bool mIsActive = true;
        #endregion

        #region Builder

        public sealed class Builder : ConsistencyRecordBuilder<ReentrantHierarchyConsistencyRecord>
        {
            #region Builder Overrides

            [MethodImpl(MethodImplOptions.NoInlining)]
            protected override void OnInitialize()
            {
                // Object pools spawn from initiialization so that we dont
                // need to allocate the world for all instances of this record
                // any time someone builds an instance.
                mObjectPools = new ObjectPools();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            protected override void OnShutdown()
            {
                // Since we have object pools here, shutting down this type will
                // shutdown all the amortized caches.
                mObjectPools.Shutdown();
                mObjectPools = null;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override ReentrantHierarchyConsistencyRecord BuildRecord()
            {
                return new ReentrantHierarchyConsistencyRecord(mObjectPools);
            }

            #endregion

            #region Fields

            ObjectPools mObjectPools = null;

            #endregion
        }

        #endregion

    }
}

/*
 * Builds every behaviour tree once from the attribute database and caches it by attribute id for
 * later lookup. SetUp calls BuildBehaviourTrees, which reads tree attributes through the database
 * bound with IUse<IAttributeDatabase>, so that binding must happen before SetUp. Callers then
 * fetch trees either by a numeric key through the indexer or by attributes through
 * GetBehaviourTree. The node result consumer is only stored on Bind and cleared on Unbind.
 */
namespace Carbon.Simulation
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Attributes;
    using Core.Services;
    using BehaviourTree;

    /// <summary>
    /// Provides behaviour trees to Carbon.
    /// </summary>
    public class BehaviourTreeProviderService<TContext> : ISetUp, IUse<IAttributeDatabase>, IUse<INodeResultConsumer<TContext>>
        where TContext : ContextBase
    {
        /// <summary>
        /// Only the dictionary's starting capacity; it grows past twenty as trees are added.
        /// </summary>
        private const int kExpectedNumberOfBehaviourTrees = 20;

        private IAttributeDatabase mAttributeDatabase;
        private INodeResultConsumer<TContext> mNodeResultConsumer;
        /// <summary>
        /// Group trees, AI trees and sub trees all share this one map keyed by attribute id, so an
        /// id that appears twice across the three kinds makes Dictionary.Add throw during the
        /// build.
        /// </summary>
        private readonly Dictionary<Suid, IBehaviourTree<TContext>> mBehaviourTrees;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BehaviourTreeProviderService()
        {
            mBehaviourTrees = new Dictionary<Suid, IBehaviourTree<TContext>>(kExpectedNumberOfBehaviourTrees);
        }

        /// <summary>
        /// The tree built for the attributes whose key (their id as a number) is given; null when
        /// no tree was built for it.
        /// </summary>
        public IBehaviourTree<TContext> this[uint behaviourTreeKey]
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // This is a linear scan that compares each key's ToUInt32 value with the requested
                // key, so its cost grows with the number of cached trees.
                foreach (KeyValuePair<Suid, IBehaviourTree<TContext>> tree in mBehaviourTrees)
                {
                    if (tree.Key.ToUInt32() == behaviourTreeKey)
                    {
                        return tree.Value;
                    }
                }
                // An unknown key gives null rather than throwing, so callers must check the
                // result.
                return null;
            }
        }

        /// <summary>
        /// Gets a behaviour tree for the given BehaviourTreeAttributes.
        /// </summary>
        /// <param name="behaviourTreeAttributes">The attributes to create the behaviour tree with.</param>
        /// <returns>The created behaviour tree with the given attributes.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IBehaviourTree<TContext> GetBehaviourTree(BehaviourTreeAttributes<TContext> behaviourTreeAttributes)
        {
            Debug.Assert(behaviourTreeAttributes.Id != Suid.kNone, "behaviourTreeAttributes.Id != Suid.kNone");

            // A cached tree is returned as the same instance on every call, so all entities using
            // that id share it.
            if (mBehaviourTrees.ContainsKey(behaviourTreeAttributes.Id))
            {
                return mBehaviourTrees[behaviourTreeAttributes.Id];
            }

            // An id with no cached tree gets the builder's ToSubtree result instead, and that
            // result is not added to the map.
            return AiBehaviourTreeBuilder.Init<TContext>().ToSubtree(behaviourTreeAttributes.Id);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BuildBehaviourTrees()
        {
            // AI and group trees are taken only when BehaviourTreeEnabled is set, while every sub
            // tree is taken; this line fails if the database is unbound.
            var aiBehaviourTrees = mAttributeDatabase.GetObjectsWhere<AIBehaviourTreeAttributes>(b => b.BehaviourTreeEnabled).ToCollection();
            var aiGroupBehaviourTrees = mAttributeDatabase.GetObjectsWhere<AIGroupBehaviourTreeAttributes>(b => b.BehaviourTreeEnabled).ToCollection();
            var subTrees =  mAttributeDatabase.GetObjectsWhere<SubBehaviourTreeAttributes>(b => true).ToCollection();

            Log.Full("Compiling BTs", LogGroups.Simulation);
            Log.Full($"Found {aiBehaviourTrees.Count} behaviour trees", LogGroups.Simulation);
            Log.Full($"Found {aiGroupBehaviourTrees.Count} group behaviour trees", LogGroups.Simulation);
            Log.Full($"Found {subTrees.Count} sub trees", LogGroups.Simulation);

            // The stopwatch exists only for the timing that is logged at the end.
            Stopwatch timer = new Stopwatch();
            timer.Start();

            // Group trees are added first, then AI trees, then sub trees.
            foreach (var aiGroupBehaviourTree in aiGroupBehaviourTrees)
            {
                mBehaviourTrees.Add(aiGroupBehaviourTree.Id, AiBehaviourTreeBuilder.Init<TContext>().DefineRootFromAttributes(aiGroupBehaviourTree));
            }

            // OrderBy sorts by ascending Priority and is stable, so AI trees with equal Priority
            // keep their database order; the sort runs lazily inside the loop below.
            var orderedEnumerable = aiBehaviourTrees.OrderBy(a => a.Priority);

            foreach (var aiBehaviourTree in orderedEnumerable)
            {
                mBehaviourTrees.Add(aiBehaviourTree.Id, AiBehaviourTreeBuilder.Init<TContext>().DefineRootFromAttributes(aiBehaviourTree));
            }

            foreach (var btAttribute in subTrees)
            {
                mBehaviourTrees.Add(btAttribute.Id, AiBehaviourTreeBuilder.Init<TContext>().DefineRootFromAttributes(btAttribute));
            }

            timer.Stop();
            // The count includes trees of all three kinds.
            Log.Full($"{mBehaviourTrees.Count} BT found", LogGroups.Simulation);
            Log.Full($"Done compiling behaviour trees in {timer.ElapsedMilliseconds} ms", LogGroups.Simulation);
        }
        
        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<IAttributeDatabase>.Bind(IAttributeDatabase service)
        {
            mAttributeDatabase = service;
        }
        
        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<IAttributeDatabase>.Unbind(IAttributeDatabase service)
        {
            mAttributeDatabase = null;
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetUp()
        {
            // SetUp must run after the database is bound, and calling it a second time would Add
            // the same ids again and throw.
            BuildBehaviourTrees();
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TearDown()
        {
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<INodeResultConsumer<TContext>>.Bind(INodeResultConsumer<TContext> service)
        {
            mNodeResultConsumer = service;
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<INodeResultConsumer<TContext>>.Unbind(INodeResultConsumer<TContext> service)
        {
            mNodeResultConsumer = null;
        }
    }
}

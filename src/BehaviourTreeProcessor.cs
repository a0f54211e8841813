using System;
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Services;
using Carbon.Simulation.BehaviourTree;

namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Processes all entities embedding a <see cref="AIBehaviourTreeAttributes" />: each carries
    /// its tree and context in a <see cref="BehaviourTreeComponent{TContext}" />.
    /// </summary>
    public sealed class BehaviourTreeProcessor : SimProcessorBase, IUse<INodeResultConsumer<AIContext>>
    {
        private INodeResultConsumer<AIContext> mNodeResultConsumer;
        /// <summary>
        /// Delegate for the per-entity walk, held in a field so DoProcess passes the same instance
        /// every tick instead of creating a new one.
        /// </summary>
        private readonly Action<Entity<Sim>, IConsistencyRecord, INodeResultConsumer<AIContext>> mProcessBehaviourTreeDelegate;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BehaviourTreeProcessor()
            : base(SimProfilerCategory.AI, nameof(BehaviourTreeProcessor))
        {
            mProcessBehaviourTreeDelegate = ProcessBehaviourTree;
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            BehaviourTreeComponent<AIContext>.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            BehaviourTreeComponent<AIContext>.ShutdownPooledComponentID();
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // Runs ProcessBehaviourTree once for each entity with a behaviour tree component.
            entityProcess.EntitySystem.Query().HasAll<BehaviourTreeComponent<AIContext>>().Do(mProcessBehaviourTreeDelegate, consistencyRecord, mNodeResultConsumer);
        }

        /// <summary>
        /// Ticks one entity's tree with the context stored beside it, then hands the results on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessBehaviourTree(Entity<Sim> entity, IConsistencyRecord consistencyRecord, INodeResultConsumer<AIContext> nodeResultConsumer)
        {
            var behaviourTree = entity.GetComponent<BehaviourTreeComponent<AIContext>>();

            // The tree and its context come with the component when the tree is attached, so nothing
            // is resolved or built here; an entity without a tree yet runs nothing.
            if (behaviourTree.BehaviourTree != null)
            {
                // execute tree
                behaviourTree.BehaviourTree.Tick(behaviourTree.Context);
            }

            // The tree's nodes push their results to the consumer while ticking; it handles them here.
            nodeResultConsumer.Flush();
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<INodeResultConsumer<AIContext>>.Bind(INodeResultConsumer<AIContext> service)
        {
            mNodeResultConsumer = service;
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<INodeResultConsumer<AIContext>>.Unbind(INodeResultConsumer<AIContext> service)
        {
            mNodeResultConsumer = null;
        }
    }
}

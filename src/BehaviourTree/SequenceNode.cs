/*
 * Runs children one after another. A pooled per-context runtime keeps the index of the current
 * child, so a child that reports Executing is resumed there on the next tick, and the node
 * succeeds once the index passes the last child. A failing child ends the node with Failure unless
 * the attributes enable ContinueOnFailure, in which case the failure is passed over like a
 * success. Deactivation reaches the current child and those after it.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Pooling;

namespace Carbon.Simulation.BehaviourTree
{
    public sealed class SequenceNode<TContext> : FlowNodeBase<TContext> where TContext : ContextBase
    {
        public Collection<BehaviourTreeNodeBase<TContext>> Children;
        /// <summary>
        /// Read on each failure, so ContinueOnFailure changes on the attributes object reach
        /// existing nodes.
        /// </summary>
        private readonly SequenceNodeAttributes<TContext> mAttributes;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public SequenceNode(SequenceNodeAttributes<TContext> attributes)
        {
            mAttributes = attributes;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override NodeRuntimeBase ReserveRuntime()
        {
            // The runtime comes from the SequenceRuntime pool, giving each context its own
            // position in the sequence.
            return SequenceRuntime.Reserve();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnEnter(TContext context)
        {
            base.OnEnter(context);
            var runtime = GetRuntime<SequenceRuntime>(context);
            // Each entry starts at the first child.
            runtime.CurrentIndex = 0;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnTick(TContext context)
        {
            var runtime = GetRuntime<SequenceRuntime>(context);
            // Stays Executing until the loop below finishes or a failure stops it, so an early
            // return leaves the node running.
            runtime.Result = BehaviourTreeNodeResult.Executing;
            while (runtime.CurrentIndex < Children.Count)
            {
                // Example: children A, B, C; A succeeds and B returns Executing, so CurrentIndex
                // stays 1 and the next tick starts at B without ticking A again.
                var result = Children[runtime.CurrentIndex].Tick(context);
                // Success has no case of its own and falls through to the increment below.
                switch (result)
                {
                    case BehaviourTreeNodeResult.Executing:
                        return;
                    case BehaviourTreeNodeResult.Failure:
                        if (!mAttributes.ContinueOnFailure)
                        {
                            runtime.Result = result;
                            return;
                        }

                        // With ContinueOnFailure, a failure is skipped like a success and the
                        // sequence still ends Success.
                        break;
                }

                ++runtime.CurrentIndex;
            }

            // Also reached at once when there are no children, so an empty sequence succeeds on
            // its first tick.
            runtime.Result = BehaviourTreeNodeResult.Success;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnDeactivate(TContext context)
        {
            // Children before CurrentIndex have already finished, so only the current child and
            // those not yet reached are deactivated.
            var runtime = GetRuntime<SequenceRuntime>(context);
            for (var i = runtime.CurrentIndex; i < Children.Count; ++i)
            {
                Children[i].Deactivate(context);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void CollectDebugData(int depth, Collection<NodeDebugData> nodeDebugData)
        {
            nodeDebugData.Add(new NodeDebugData(GetType().Name, depth, mID));

            foreach (var child in Children)
            {
                child.CollectDebugData(depth + 1, nodeDebugData);
            }
        }

        private class SequenceRuntime : NodePooledRuntimeBase<SequenceRuntime>
        {
            public int CurrentIndex;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override void OnRuntimeReleased()
            {
                // Reset so the pooled runtime does not carry a position into its next use.
                CurrentIndex = 0;
                base.OnRuntimeReleased();
            }
        }
    }

    public abstract class SequenceNodeAttributes<TContext> :
        BehaviourTreeNodeAttributesBase<TContext>
        where TContext : ContextBase
    {
        /// <summary>
        /// Defaults to false, so by default the first failure ends the sequence.
        /// </summary>
        private bool mContinueOnFailure;
        private Reference<BehaviourTreeNodeAttributesBase<TContext>>[] mChildren;

        private const string kCategory = "Node";

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public SequenceNodeAttributes()
        {
        }

        [PropertyMetadata(true, "Continue On Failure", kCategory, "If this is enabled, the sequence node will execute all of its child regardless if any child fails.")]
        public bool ContinueOnFailure
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return mContinueOnFailure; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { mContinueOnFailure = value; }
        }

        [PropertyMetadata(true, "Children", kCategory, "The children of the sequence node. Each children will be executed sequentially when the previous one is done. If one child fails, the node fails.")]
        public Reference<BehaviourTreeNodeAttributesBase<TContext>>[] Children
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return mChildren; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { mChildren = value; }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override BehaviourTreeNodeBase<TContext> CreateSubTree(INodeResultProducer<TContext> resultProducer)
        {
            var sequenceNode = new SequenceNode<TContext>(this);
            sequenceNode.ResultProducer = resultProducer;
            sequenceNode.Children = new Carbon.Core.Collections.Collection<BehaviourTreeNodeBase<TContext>>();

            foreach (var child in Children)
            {
                // Children are built in array order, which is the order OnTick runs them; each
                // takes the sequence node as its result producer.
                sequenceNode.Children.Add(child.Target.CreateSubTree(sequenceNode));
            }

            return sequenceNode;
        }
    }
}

/*
 * Editable settings of a parallel node: success and failure rules plus an ordered array of child
 * references. CreateSubTree turns these into a ParallelNode whose children are built in the same
 * order.
 */
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.BehaviourTree
{
    public abstract class ParallelNodeAttributes<TContext> :
        BehaviourTreeNodeAttributesBase<TContext>
        where TContext : ContextBase
    {
        public enum SuccessConditionType
        {
            SingleSucceed, // Node Succeeds as soon as (as least) one Node succeeds
            AllSucceed // Node only succeeds if all Nodes succeed
        }

        public enum FailureConditionType
        {
            SingleFailed, // Node Fails as soon as (as least) one Node fails
            AllFailed // Node only fails if all Nodes fails
        }

        /// <summary>
        /// Uninitialized enum fields default to their first member, so a new attributes object uses
        /// SingleSucceed and SingleFailed.
        /// </summary>
        private SuccessConditionType mSuccessCondition;
        private FailureConditionType mFailureCondition;
        /// <summary>
        /// Read only by CreateSubTree; the built node holds its own collection of subtrees, so
        /// editing this array afterwards does not change an existing node.
        /// </summary>
        private Reference<BehaviourTreeNodeAttributesBase<TContext>>[] mChildren;

        private const string kCategory = "Node";

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ParallelNodeAttributes()
        {
        }

        [PropertyMetadata(true, "Success Condition", kCategory, "The condition for the node to succeed.")]
        public SuccessConditionType SuccessCondition
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return mSuccessCondition; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { mSuccessCondition = value; }
        }

        [PropertyMetadata(true, "Failure Condition", kCategory, "The condition for the node to fail.")]
        public FailureConditionType FailureCondition
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return mFailureCondition; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { mFailureCondition = value; }
        }

        [PropertyMetadata(true, "Children", kCategory, "The children of the parallel node. Each children is executed during the same update.")]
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
            // The node keeps this attributes object and reads both conditions from it on every
            // tick, so later changes to them reach the built node.
            var parallelNode = new ParallelNode<TContext>(this);
            parallelNode.ResultProducer = resultProducer;
            parallelNode.Children = new Carbon.Core.Collections.Collection<BehaviourTreeNodeBase<TContext>>();
            // Child i of the node comes from Children[i] here, which keeps result slots and debug
            // order aligned with this list; each child gets the parallel node as its result
            // producer.
            foreach (var child in Children)
            {
                parallelNode.Children.Add(child.Target.CreateSubTree(parallelNode));
            }

            return parallelNode;
        }
    }
}

/*
 * Builds and runs a two-way branch node. The attributes object turns its True and False references
 * into child subtrees. When the node is entered it evaluates its requirement against the context
 * and stores the outcome in a pooled per-context runtime, then each tick runs the matching child.
 * The base Tick reserves and registers that runtime before OnEnter runs, so OnEnter and OnTick
 * both find it through GetRuntime. Deactivation and debug collection walk both children, whichever
 * branch is chosen.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Pooling;

namespace Carbon.Simulation.BehaviourTree
{
   public sealed class ConditionNode<TContext> : FlowNodeBase<TContext> where TContext : ContextBase
    {
        /// <summary>
        /// Either child may be null when its reference or target is missing; every use below goes
        /// through a null-conditional call.
        /// </summary>
        public BehaviourTreeNodeBase<TContext> TrueChild;
        public BehaviourTreeNodeBase<TContext> FalseChild;

        /// <summary>
        /// The node keeps a reference to its attributes object, so IsDynamic and Condition are read
        /// from it at each use rather than copied when the tree is built.
        /// </summary>
        private readonly ConditionNodeAttributes<TContext> mAttributes;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ConditionNode(ConditionNodeAttributes<TContext> attributes)
        {
            mAttributes = attributes;
        }

        /// <summary>
        /// Each entry takes a ConditionNodeRuntime from its pool, so the node can hold a separate
        /// branch result per context.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override NodeRuntimeBase ReserveRuntime()
        {
            return ConditionNodeRuntime.Reserve();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnEnter(TContext context)
        {
            base.OnEnter(context);
            var runtime = GetRuntime<ConditionNodeRuntime>(context);

            // Released runtimes are reset to false, so a reused runtime starts false and the
            // condition is evaluated on entry; IsDynamic forces evaluation even when the stored
            // result is already true.
            if (!runtime.ConditionResult || mAttributes.IsDynamic)
            {
                runtime.ConditionResult = context.Validate(mAttributes.Condition.Target);
            }

        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnTick(TContext context)
        {
            var runtime = GetRuntime<ConditionNodeRuntime>(context);

            // The branch comes from the value stored on entry; OnTick itself does not evaluate the
            // requirement.
            var condition = runtime.ConditionResult;
            // A null child for the chosen branch means nothing is ticked and the node stays
            // Executing.
            var child = condition ? TrueChild : FalseChild;

            // Reset to Executing so the node counts as running until a child result is recorded.
            runtime.Result = BehaviourTreeNodeResult.Executing;
            // The child's Tick enters, ticks and, once the child is done, releases the child's own
            // runtime in the same context.
            child?.Tick(context);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnDeactivate(TContext context)
        {
            // Both branches are deactivated, whichever one the stored result selects.
            TrueChild?.Deactivate(context);
            FalseChild?.Deactivate(context);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void CollectDebugData(int depth, Collection<NodeDebugData> nodeDebugData)
        {
            // Pre-order listing: this node at depth, then the True subtree and then the False
            // subtree one level deeper; e.g. a condition at depth 0 with two leaf children yields
            // entries at depths 0, 1, 1.
            nodeDebugData.Add(new NodeDebugData(GetType().Name, depth, mID));
            TrueChild?.CollectDebugData(depth + 1, nodeDebugData);
            FalseChild?.CollectDebugData(depth + 1, nodeDebugData);
        }

        private class ConditionNodeRuntime : NodePooledRuntimeBase<ConditionNodeRuntime>
        {
            public bool ConditionResult;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override void OnRuntimeReleased()
            {
                // new bool() is false, so a released runtime goes back to the pool with no stored
                // branch and the next entry evaluates the condition.
                ConditionResult = new bool();
                base.OnRuntimeReleased();
            }
        }
    }

    public abstract class ConditionNodeAttributes<TContext> :
        BehaviourTreeNodeAttributesBase<TContext>
        where TContext : ContextBase
    {
        private bool mIsDynamic;
        private Reference<RequirementBase> mCondition;
        private Reference<BehaviourTreeNodeAttributesBase<TContext>> mTrue;
        private Reference<BehaviourTreeNodeAttributesBase<TContext>> mFalse;

        private const string kCategory = "Node";

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ConditionNodeAttributes()
        {
        }

        [PropertyMetadata(true, "Is Dynamic", kCategory, "If the condition is Dynamic, the requirement will be re-evalated each update and the node will execute the appropriate child accordingly.")]
        public bool IsDynamic
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return mIsDynamic; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { mIsDynamic = value; }
        }

        /// <summary>
        /// OnEnter reads Condition.Target each time the node is entered.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Condition", "Requirement", "A requirement used as condition for the node.")]
        public Reference<RequirementBase> Condition
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return mCondition; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { mCondition = value; }
        }

        [PropertyMetadata(true, "True", kCategory, "If the requirement is met, the True child will be executed.")]
        public Reference<BehaviourTreeNodeAttributesBase<TContext>> True
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return mTrue; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { mTrue = value; }
        }

        [PropertyMetadata(true, "False", kCategory, "If the requirement isn't met, the False child will be executed")]
        public Reference<BehaviourTreeNodeAttributesBase<TContext>> False
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return mFalse; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { mFalse = value; }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override BehaviourTreeNodeBase<TContext> CreateSubTree(INodeResultProducer<TContext> resultProducer)
        {
            // The node keeps the producer passed in, while each child gets the condition node
            // itself as its result producer.
            ConditionNode<TContext> conditionNode = new ConditionNode<TContext>(this);
            conditionNode.ResultProducer = resultProducer;
            // A missing reference or an unset target yields a null child rather than a subtree.
            conditionNode.TrueChild = mTrue?.Target?.CreateSubTree(conditionNode);
            conditionNode.FalseChild = mFalse?.Target?.CreateSubTree(conditionNode);
            return conditionNode;
        }
    }
}

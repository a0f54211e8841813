/*
 * Runs every child of a parallel node in the same tick and finishes the node from how many
 * children have succeeded or failed. A pooled runtime per context holds one result slot per child,
 * filled with Executing on entry. A child is ticked only while its slot still says Executing, so
 * finished children keep their result until the node itself is released.
 */
using Carbon.Core.Collections;
using Carbon.Core.Pooling;

namespace Carbon.Simulation.BehaviourTree
{
    public sealed class ParallelNode<TContext> : FlowNodeBase<TContext> where TContext : ContextBase
    {
        public Collection<BehaviourTreeNodeBase<TContext>> Children;
        private readonly ParallelNodeAttributes<TContext> mAttributes;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ParallelNode(ParallelNodeAttributes<TContext> attributes)
        {
            mAttributes = attributes;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override NodeRuntimeBase ReserveRuntime()
        {
            return ParallelNodeRuntime.Reserve();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnEnter(TContext context)
        {
            base.OnEnter(context);
            // Tick registers the runtime before calling OnEnter, so this finds it in the context.
            var runtime = GetRuntime<ParallelNodeRuntime>(context);
            // One Executing slot per child, so ChildrenResult indexes line up with Children.
            runtime.ChildrenResult.Clear();
            foreach (var child in Children)
            {
                runtime.ChildrenResult.Add(BehaviourTreeNodeResult.Executing);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnTick(TContext context)
        {
            var runtime = GetRuntime<ParallelNodeRuntime>(context);

            var successCount = 0;
            var failureCount = 0;

            // The counts include children that finished on earlier ticks, since their slots keep
            // the result.
            for (var i = 0; i < Children.Count; ++i)
            {
                if (runtime.ChildrenResult[i] == BehaviourTreeNodeResult.Executing)
                {
                    runtime.ChildrenResult[i] = Children[i].Tick(context);
                }

                if (runtime.ChildrenResult[i] == BehaviourTreeNodeResult.Success)
                {
                    ++successCount;
                }
                else if (runtime.ChildrenResult[i] == BehaviourTreeNodeResult.Failure)
                {
                    ++failureCount;
                }
            }

            // Success is checked first, so a tick that meets both conditions ends in Success; e.g.
            // three children with results Success, Failure, Executing under SingleSucceed and
            // SingleFailed give successCount 1 and Success. With no children, AllSucceed succeeds
            // at once because 0 equals 0.
            if ((mAttributes.SuccessCondition == ParallelNodeAttributes<TContext>.SuccessConditionType.SingleSucceed &&
                 successCount > 0)
                || (mAttributes.SuccessCondition == ParallelNodeAttributes<TContext>.SuccessConditionType.AllSucceed &&
                    successCount == Children.Count))
            {
                runtime.Result = BehaviourTreeNodeResult.Success;
            }
            else if ((mAttributes.FailureCondition == ParallelNodeAttributes<TContext>.FailureConditionType.SingleFailed &&
                      failureCount > 0)
                     || (mAttributes.FailureCondition == ParallelNodeAttributes<TContext>.FailureConditionType.AllFailed &&
                         failureCount == Children.Count))
            {
                // AllFailed with no children fails at once, as failureCount 0 equals
                // Children.Count 0. If neither condition holds, Result keeps its Executing value
                // from entry and the node is ticked again.
                runtime.Result = BehaviourTreeNodeResult.Failure;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnDeactivate(TContext context)
        {
            // Every child is deactivated, including those whose slot already holds a final result.
            foreach (var child in Children)
            {
                child.Deactivate(context);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void CollectDebugData(int depth, Collection<NodeDebugData> nodeDebugData)
        {
            // Children are listed one level deeper, in collection order.
            nodeDebugData.Add(new NodeDebugData(GetType().Name, depth, mID));
            foreach (var child in Children)
            {
                child.CollectDebugData(depth + 1, nodeDebugData);
            }
        }

        private class ParallelNodeRuntime : NodePooledRuntimeBase<ParallelNodeRuntime>
        {
            private static int kNumberOfChildren;
            /// <summary>
            /// The list object stays with the pooled runtime; only its contents are cleared on
            /// release and refilled on entry.
            /// </summary>
            public Collection<BehaviourTreeNodeResult> ChildrenResult = new Collection<BehaviourTreeNodeResult>();

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override void OnRuntimeReleased()
            {
                ChildrenResult.Clear();
                base.OnRuntimeReleased();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            static ParallelNodeRuntime()
            {
                kNumberOfChildren = 10;
            }
        }
    }
}

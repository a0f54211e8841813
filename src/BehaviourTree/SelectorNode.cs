/*
 * Runs a priority selector: children are tried in order until one succeeds. The index of the child
 * in progress is kept in a pooled per-context runtime, so a child that is still Executing is
 * resumed on the next tick. The node fails only once every child has failed. When the attributes
 * mark it dynamic, each tick that finds a later child in progress deactivates that child and
 * starts again from the first, so higher-priority children get another chance.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Pooling;

namespace Carbon.Simulation.BehaviourTree
{
    public sealed class SelectorNode<TContext> : FlowNodeBase<TContext> where TContext : ContextBase
    {
        public Collection<BehaviourTreeNodeBase<TContext>> Children;
        private SelectorNodeAttributes<TContext> mAttributes;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public SelectorNode(SelectorNodeAttributes<TContext> attributes)
        {
            mAttributes = attributes;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override NodeRuntimeBase ReserveRuntime()
        {
            return SelectorNodeRuntime.Reserve();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnEnter(TContext context)
        {
            base.OnEnter(context);
            var runtime = GetRuntime<SelectorNodeRuntime>(context);
            // Every entry restarts from the first child; a released runtime also has its index
            // reset, so both paths start at 0.
            runtime.CurrentIndex = 0;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnTick(TContext context)
        {
            SelectorNodeRuntime runtime = GetRuntime<SelectorNodeRuntime>(context);

            // Stays Executing (running) unless a child succeeds or all fail.
            runtime.Result = BehaviourTreeNodeResult.Executing;

            // Example: three children, child 0 failed and child 1 returned Executing, so
            // CurrentIndex is 1; next tick a static selector resumes at child 1, while a dynamic
            // one deactivates child 1 and ticks child 0 again first.
            if (mAttributes.IsDynamic && runtime.CurrentIndex != 0)
            {
                // The child that was running is deactivated.
                Children[runtime.CurrentIndex].Deactivate(context);
                runtime.CurrentIndex = 0;
            }

            // The index persists in the runtime, so the loop resumes where the last tick stopped
            // rather than at 0.
            for (; runtime.CurrentIndex < Children.Count; runtime.CurrentIndex++)
            {
                // A child that finishes is released by its own Tick, so a later run of it enters
                // afresh.
                var result = Children[runtime.CurrentIndex].Tick(context);
                switch (result)
                {
                    case BehaviourTreeNodeResult.Executing:
                        // Leaving CurrentIndex on this child keeps it as the one to resume or,
                        // when dynamic, the one to deactivate.
                        return;
                    case BehaviourTreeNodeResult.Success:
                        runtime.Result = BehaviourTreeNodeResult.Success;
                        return;
                    case BehaviourTreeNodeResult.Failure:
                        continue;
                }
            }

            // Reached when every child from the start index onward failed, or at once when there
            // are no children.
            runtime.Result = BehaviourTreeNodeResult.Failure;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnDeactivate(TContext context)
        {
            // All children are deactivated, not just the current one.
            for (var i = 0; i < Children.Count; ++i)
            {
                Children[i].Deactivate(context);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void CollectDebugData(int depth, Collection<NodeDebugData> debugLines)
        {
            debugLines.Add(new NodeDebugData(GetType().Name, depth, mID));

            foreach (var child in Children)
            {
                child.CollectDebugData(depth + 1, debugLines);
            }
        }

        private class SelectorNodeRuntime : NodePooledRuntimeBase<SelectorNodeRuntime>
        {
            /// <summary>
            /// Index into Children of the child being run for this context; reset to 0 on entry and
            /// on release.
            /// </summary>
            public int CurrentIndex;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected override void OnRuntimeReleased()
            {
                CurrentIndex = 0;
                base.OnRuntimeReleased();
            }
        }
    }

    public abstract class SelectorNodeAttributes<TContext> :
        BehaviourTreeNodeAttributesBase<TContext>
        where TContext : ContextBase
    {
        private bool mIsDynamic;
        private Reference<BehaviourTreeNodeAttributesBase<TContext>>[] mChildren;

        private const string kCategory = "Node";

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public SelectorNodeAttributes()
        {
        }

        [PropertyMetadata(true, "Is Dynamic", kCategory, "If the selector is Dynamic, it'll interrupt the current execution of its child if one of higher priority becomes valid.")]
        public bool IsDynamic
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return mIsDynamic; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { mIsDynamic = value; }
        }

        [PropertyMetadata(true, "Children", kCategory, "The children of the selector node. The selector will execute each of its child in order until one succeed.")]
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
            // Each child is built with the selector as its result producer, in array order, which
            // is the priority order the tick loop uses.
            SelectorNode<TContext> selectorNode = new SelectorNode<TContext>(this);
            selectorNode.ResultProducer = resultProducer;
            selectorNode.Children = new Carbon.Core.Collections.Collection<BehaviourTreeNodeBase<TContext>>();

            foreach (var child in Children)
            {
                selectorNode.Children.Add(child.Target.CreateSubTree(selectorNode));
            }

            return selectorNode;
        }
    }
}

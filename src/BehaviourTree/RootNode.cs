/*
 * Top of a behaviour tree: a single-child node whose tick just ticks its child, plus the
 * attributes type that builds it. The root reserves no pooled runtime, so the base Tick gives it a
 * plain NodeRuntimeBase. The child's result is not copied into that runtime, so the root stays
 * Executing and its runtime stays in the context across ticks.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;

namespace Carbon.Simulation.BehaviourTree
{
    public sealed class RootNode<TContext> : BehaviourTreeNodeBase<TContext> where TContext : ContextBase
    {
        public BehaviourTreeNodeBase<TContext> Child;
        private RootNodeAttributes<TContext> mAttributes;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override bool NeedActivation()
        {
            return false;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override bool CanActivate(TContext context)
        {
            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public RootNode(RootNodeAttributes<TContext> attributes)
        {
            mAttributes = attributes;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnTick(TContext context)
        {
            // The returned result is discarded; the child's own Tick handles its entry and release
            // through the context.
            Child.Tick(context);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnDeactivate(TContext context)
        {
            Child.Deactivate(context);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void CollectDebugData(int depth, Collection<NodeDebugData> nodeDebugData)
        {
            nodeDebugData.Add(new NodeDebugData(GetType().Name, depth, mID));
            Child.CollectDebugData(depth + 1, nodeDebugData);
        }
    }

    /// <summary>
    /// Derives from ObjectBase rather than the node attributes base, so its CreateSubTree is a
    /// plain method, not an override, and a root cannot serve as another node's child reference.
    /// </summary>
    public abstract class RootNodeAttributes<TContext> : ObjectBase where TContext : ContextBase
    {
        private Reference<BehaviourTreeNodeAttributesBase<TContext>> mChild;

        private const string kCategory = "Node";

        [RequiredReference]
        [PropertyMetadata(true, "Child", kCategory, "The child of the root node.")]
        public Reference<BehaviourTreeNodeAttributesBase<TContext>> Child
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return mChild; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { mChild = value; }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public BehaviourTreeNodeBase<TContext> CreateSubTree(INodeResultProducer<TContext> resultProducer)
        {
            var rootNode = new RootNode<TContext>(this);
            rootNode.ResultProducer = resultProducer;
            // Unlike flow nodes, the root passes the caller's producer straight to its child
            // instead of itself; a missing child reference leaves Child null.
            rootNode.Child = mChild?.Target?.CreateSubTree(resultProducer);

            return rootNode;
        }
    }
}

using System.Diagnostics;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Pooling;

namespace Carbon.Simulation.BehaviourTree
{
    /// <summary>
    /// Context-free base of every node, so a context can key node runtimes by node whatever the
    /// context type.
    /// </summary>
    public abstract class BehaviourTreeNodeBase
    {
    }

    /// <summary>
    /// Generic node base for one context type; every node carries a randomly generated ID used to
    /// identify it in debug output.
    /// </summary>
    public abstract class BehaviourTreeNodeBase<TContext> : BehaviourTreeNodeBase, IBehaviourTreeNodeID, IHasID
        where TContext : ContextBase
    {
        /// <summary>
        /// Used for Debugging
        /// </summary>
        protected readonly ID<IBehaviourTreeNodeID> mID;

        /// <summary>
        /// Producer handed in when the subtree is built; flow nodes pass themselves to their
        /// children as producer.
        /// </summary>
        private INodeResultProducer<TContext> mResultProducer;

        /// <summary>
        /// The runtime of the context the node is entering, ticking or exiting.
        /// </summary>
        protected NodeRuntimeBase Runtime
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set;
        }

        public INodeResultProducer<TContext> ResultProducer
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected get { return mResultProducer; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { mResultProducer = value; }
        }

        /// <summary>
        /// Each instance draws a random ID, so two builds of the same tree get different IDs.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public BehaviourTreeNodeBase()
        {
            // We're randomly generating the IDs. This is to simplify
            // debugging (see BehaviourTreeTest for example) and could be changed
            // if we simply assign the IDs ourself.
            mID = new ID<IBehaviourTreeNodeID>(IDFactory.GetRandomValue());
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Deactivate(TContext context)
        {
            // Deactivation is delegated entirely to the subclass; flow nodes forward it to their
            // children.
            OnDeactivate(context);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public BehaviourTreeNodeResult Tick(TContext context)
        {
            // Tick as written always reports Executing after running OnTick, so callers treat every
            // child as still running.
            var result = BehaviourTreeNodeResult.Executing;

            // The node's runtime for this context: a node the context does not run yet is entered
            // (its runtime reserved and kept in the context) before it ticks.
            NodeRuntimeBase runtime = context.GetRuntime(this);
            if (runtime == null)
            {
                runtime = ReserveRuntime() ?? new NodeRuntimeBase();
                runtime.Result = BehaviourTreeNodeResult.Executing;
                context.AddRuntime(this, runtime);
                Runtime = runtime;
                OnEnter(context);
            }

            Runtime = runtime;
            if (result == BehaviourTreeNodeResult.Executing)
            {
                OnTick(context);
            }

            // A node whose runtime is done is exited: the context lets its runtime go, so the next
            // tick enters it anew.
            Runtime = runtime;
            result = runtime.Result;
            if (result != BehaviourTreeNodeResult.Executing)
            {
                result = ReleaseRuntime(context, runtime);
                context.RemoveRuntime(this);
                runtime.Release();
            }
            return result;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private BehaviourTreeNodeResult ReleaseRuntime(TContext context, NodeRuntimeBase runtime)
        {
            // Read the result before resetting it, so the runtime goes back to Executing (not done)
            // while the caller still gets the final value.
            BehaviourTreeNodeResult result = runtime.Result;
            runtime.Result = BehaviourTreeNodeResult.Executing;
            OnExit(context);
            return result;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected virtual void OnEnter(TContext context)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected virtual void OnExit(TContext context)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected T GetRuntime<T>(TContext context) where T : NodeRuntimeBase
        {
            // The runtime starts as null each call, so a fresh runtime is reserved from the pool
            // on every lookup.
            T runtime = context.GetRuntime(this) as T;
            if (runtime == null)
            {
                runtime = ReserveRuntime() as T;
                if (runtime == null)
                {
                    // OnEnter runs only when the first reservation did not yield a runtime of type
                    // T.
                    runtime = ReserveRuntime() as T;
                    OnEnter(context);
                }
            }
            return runtime;
        }

        /// <summary>
        /// Default has no per-run state; flow nodes override this to reserve their pooled runtime
        /// type.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected virtual NodeRuntimeBase ReserveRuntime()
        {
            return null;
        }

        /// <summary>
        /// Conditional on FEATURE_DEBUG_MENU, so calls to this method are dropped entirely from
        /// builds without that symbol.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [Conditional("FEATURE_DEBUG_MENU")]
        private void SetNodeDebugData(TContext context, BehaviourTreeNodeResult result)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected abstract bool NeedActivation();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected abstract bool CanActivate(TContext context);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected abstract void OnDeactivate(TContext context);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected abstract void OnTick(TContext context);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public abstract void CollectDebugData(int depth, Collection<NodeDebugData> nodeDebugData);
    }
}

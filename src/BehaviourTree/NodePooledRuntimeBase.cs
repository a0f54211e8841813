/*
 * Gives each runtime type its own static pool. The type argument names the subclass itself, so
 * every closed type such as SelectorNodeRuntime gets a separate pool of 20, created on first use,
 * which InitializePool can resize.
 */
using Carbon.Core.Pooling;

namespace Carbon.Simulation.BehaviourTree
{
    public abstract class NodePooledRuntimeBase<TRuntime> : NodeRuntimeBase where TRuntime : NodePooledRuntimeBase<TRuntime>, new()
    {
        private const int kDefaultPoolSize = 20;
        private static readonly StackPool<TRuntime> sPool;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static NodePooledRuntimeBase()
        {
            sPool = new StackPool<TRuntime>(null, kDefaultPoolSize);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void InitializePool(int poolSize = kDefaultPoolSize)
        {
            sPool.Reset(poolSize);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static TRuntime Reserve()
        {
            return sPool.Reserve();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Release()
        {
            // The reset in OnRuntimeReleased runs before the runtime is pushed back, so its state
            // is cleared before another user can reserve it.
            base.Release();
            sPool.Release((TRuntime)this);
        }
    }
}

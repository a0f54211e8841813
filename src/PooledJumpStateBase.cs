using Carbon.Core;
using Carbon.Core.Pooling;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// A jump state whose instances go back to a pool. Release lets the subclass clear its per-use
    /// fields before the instance is reused.
    /// </summary>
    public abstract class PooledJumpStateBase : JumpStateBase, IReleasable
    {
        protected abstract void OnRelease();

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IReleasable.Release()
        {
            OnRelease();
        }
    }
}

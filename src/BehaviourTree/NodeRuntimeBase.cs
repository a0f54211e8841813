namespace Carbon.Simulation.BehaviourTree
{
    /// <summary>
    /// Per-run node state; Executing means still running, any other result means done.
    /// </summary>
    public class NodeRuntimeBase
    {
        public BehaviourTreeNodeResult Result;

        /// <summary>
        /// This runtime as the node's own runtime type.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public T Cast<T>() where T : NodeRuntimeBase
        {
            return (T)this;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool IsDone()
        {
            return Result != BehaviourTreeNodeResult.Executing;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual void Release()
        {
            // Subclasses reset their fields in OnRuntimeReleased before the object is reused.
            OnRuntimeReleased();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected virtual void OnRuntimeReleased()
        {
        }
    }
}

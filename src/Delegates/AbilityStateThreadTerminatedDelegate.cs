using Carbon.Core.Delegates;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;

namespace Carbon.Simulation.Delegates
{
    /// <summary>
    /// This pooled action delegate will notify the AbilityState that an action thread has terminated, giving an opportunity for the state to take clean-up action.
    /// See ActivatedAbilityState.PerformAbilityProc for the method managing these delegates.
    /// </summary>
    public sealed class AbilityStateThreadTerminatedDelegate : PooledDelegateBase<AbilityStateThreadTerminatedDelegate>, IActionDelegate<ActionThread>, IReleasable
    {
        private ActivatedAbilityState mAbilityState;

        public AbilityStateThreadTerminatedDelegate Initialize(ActivatedAbilityState abilityState)
        {
            mAbilityState = abilityState;
            return this;
        }

        protected override void OnPoolObjectReleased()
        {
            mAbilityState = null;
        }

        /// <summary>
        /// Needs Initialize after each take from the pool; release clears mAbilityState.
        /// </summary>
        public void Execute(ActionThread thread)
        {
            mAbilityState.OnAbilityActionThreadTerminated(thread);
        }
    }
}

using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    /// <summary>
    /// One running chain of actions, executed for a commander. Each tick the thread gets a budget of
    /// tick time; actions that wait or repeat consume it, and parallel actions put back the time
    /// their shortest branch left over.
    /// </summary>
    public sealed class ActionThread
    {
        private static int sNextHandle;

        private Entity<Sim> mExecutingCommander;
        private Real mRemainingTickTime;
        private Entity<Sim> mActionCollectionOwner;
        private IActionTriggerContext mActionTriggerContext;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionThread()
        {
        }

        /// <summary>
        /// A thread run for a commander by the owner of the action collection (or the caster),
        /// started by the given trigger context.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionThread(Entity<Sim> executingCommander, Entity<Sim> actionCollectionOwner, IActionTriggerContext actionTriggerContext)
        {
            mExecutingCommander = executingCommander;
            mActionCollectionOwner = actionCollectionOwner;
            mActionTriggerContext = actionTriggerContext;
        }

        private ActionBase mRootAction;
        private ActionStateContainer mRootState;
        private bool mOwnsRootState;
        private ActionContext mContext;
        private ActionThreadDelegate mOnTerminated;
        private bool mReportFailedValidation;
        private ActionResult mResult;
        private ThreadHandle mHandle;

        /// <summary>
        /// The action the thread runs; the actions it starts run inside it.
        /// </summary>
        public ActionBase RootAction
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mRootAction; }
        }

        /// <summary>
        /// The state the root action keeps between the frames it runs in.
        /// </summary>
        public ActionStateContainer RootActionState
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mRootState; }
        }

        /// <summary>
        /// Ready until the root action first runs, Executing while it waits, then Success or
        /// Failure.
        /// </summary>
        public ActionResult LastResult
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mResult; }
        }

        /// <summary>
        /// Done: the root action succeeded or failed, so the thread only waits to be terminated.
        /// </summary>
        public bool IsComplete
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mResult == ActionResult.Success || mResult == ActionResult.Failure; }
        }

        public Entity<Sim> Principal
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mContext.Principal; }
        }

        public Target<Sim> Accessory
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mContext.Accessory; }
        }

        /// <summary>
        /// Whether a principal requirement that fails is to be reported back (see
        /// EnqueueActionEvent.ReportFailedValidation).
        /// </summary>
        public bool ReportFailedValidation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mReportFailedValidation; }
        }

        public ThreadHandle Handle
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mHandle; }
        }

        /// <summary>
        /// Told the root action's result when the thread is terminated.
        /// </summary>
        public System.Action<ActionResult> CompletionCallback;

        /// <summary>
        /// Readies a (pooled) thread to run the root action for the owner of the action
        /// collection, on behalf of the executing commander. Without an external state container
        /// the root action's own container is taken, and handed back on termination.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(ActionBase rootAction, Entity<Sim> actionCollectionOwner, Entity<Sim> executingCommander, Entity<Sim> principal, Target<Sim> accessory, Real efficiencyScalar, ActionStateContainer externalStateContainer, ActionThreadDelegate onTerminated, IActionTriggerContext actionTriggerContext, bool reportFailedValidation)
        {
            mRootAction = rootAction;
            mActionCollectionOwner = actionCollectionOwner;
            mExecutingCommander = executingCommander;
            mContext = new ActionContext { Principal = principal, Accessory = accessory, EfficiencyScalar = efficiencyScalar };
            mOwnsRootState = externalStateContainer == null;
            mRootState = externalStateContainer ?? rootAction.GetStateContainer();
            mOnTerminated = onTerminated;
            mActionTriggerContext = actionTriggerContext;
            mReportFailedValidation = reportFailedValidation;
            mResult = ActionResult.Ready;
            mRemainingTickTime = Real.Zero;
            mHandle = new ThreadHandle(++sNextHandle);
            CompletionCallback = null;
        }

        /// <summary>
        /// Runs the root action once with the tick time the thread has left; a thread that is
        /// done does not run again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult Execute(ActionDependencies dependencies)
        {
            if (IsComplete)
            {
                return mResult;
            }

            mResult = mRootAction.Execute(mRootState, ref mContext, dependencies, this);
            return mResult;
        }

        /// <summary>
        /// Gives the thread's result when it was not done: the action collection decided it
        /// before the root action ran to its end.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetResult(ActionResult result)
        {
            mResult = result;
        }

        /// <summary>
        /// Ends the thread: the root action is told (so the actions it runs stop), its own state
        /// container is handed back, then the completion callback and the termination delegate
        /// hear of it. The thread can be reserved again afterwards.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Terminate()
        {
            if (mRootAction == null)
            {
                return;
            }

            mRootAction.ThreadTerminated(mRootState);
            if (mOwnsRootState)
            {
                mRootAction.ReleaseStateContainer(mRootState);
            }

            System.Action<ActionResult> completionCallback = CompletionCallback;
            ActionThreadDelegate onTerminated = mOnTerminated;
            ActionResult result = mResult;
            CompletionCallback = null;
            mOnTerminated = null;
            mRootState = null;

            completionCallback?.Invoke(result);
            onTerminated?.Invoke(this);
            mRootAction = null;
        }

        public Entity<Sim> ExecutingCommander
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mExecutingCommander; }
        }

        public Real RemainingTickTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mRemainingTickTime; }
        }

        /// <summary>
        /// The entity whose action collection runs this thread.
        /// </summary>
        public Entity<Sim> ActionCollectionOwner
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mActionCollectionOwner; }
        }

        /// <summary>
        /// What started the thread (an ability, a weapon, ...); actions ask it for further context.
        /// </summary>
        public IActionTriggerContext ActionTriggerContext
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mActionTriggerContext; }
        }

        /// <summary>
        /// Takes time out of this tick's budget; the budget never goes below zero.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ConsumeTickTime(Real time)
        {
            mRemainingTickTime = Real.Max(Real.Zero, mRemainingTickTime - time);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetRemainingTickTime(Real time)
        {
            mRemainingTickTime = time;
        }

        /// <summary>
        /// Names the thread that made something (an action state container), without holding the
        /// thread itself.
        /// </summary>
        public struct ThreadHandle : System.IEquatable<ThreadHandle>
        {
            /// <summary>
            /// 0 names no thread.
            /// </summary>
            public readonly int Id;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ThreadHandle(int id)
            {
                Id = id;
            }

            public bool Equals(ThreadHandle other) => Id == other.Id;

            public override bool Equals(object obj) => obj is ThreadHandle other && Equals(other);

            public override int GetHashCode() => Id;
        }
    }
}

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
        public struct ThreadHandle
        {
        }
    }
}

/*
 * Pooled one-shot callback that runs an ActionProviderBase for an entity through
 * ActionHelper.TryExecuteAction, using the event broadcaster given at Initialize. It then returns
 * itself to the pool.
 */
using Carbon.Core.Delegates;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;
using Carbon.Scripting.Lua;
using Carbon.Simulation.Data;
using Carbon.Simulation.Facades.Lua;

namespace Carbon.Simulation.Delegates
{
    public sealed class PrincipalActionBaseDelegate : PooledDelegateBase<PrincipalActionBaseDelegate>, IActionDelegate, IReleasable
    {
        private Entity<Sim> mEntity;
        private ActionProviderBase mAction;
        private IEventBroadcaster mEventBroadcaster;

        public PrincipalActionBaseDelegate Initialize(Entity<Sim> entity, ActionProviderBase action, IEventBroadcaster eventBroadcaster)
        {
            // A null action cancels setup: the instance is released at once and null is returned,
            // so callers must check before scheduling it.
            if (action == null)
            {
                Release();
                return null;
            }

            mEntity = entity;
            mAction = action;
            mEventBroadcaster = eventBroadcaster;
            return this;
        }

        protected override void OnPoolObjectReleased()
        {
            // Reset to None rather than left pointing at the last entity.
            mEntity = Entity<Sim>.None;
            mAction = null;
            mEventBroadcaster = null;
        }

        public void Execute()
        {
            ActionHelper.TryExecuteAction(mEntity, mAction, mEventBroadcaster);
            // Release follows the action, so each initialized instance runs once and must not be
            // invoked again afterwards.
            Release();
        }
    }
}

/*
 * A pooled delegate that runs a configured action on a capturable entity when it is invoked.
 * Initialize stores the entity, the action provider and the event broadcaster, then returns the
 * same instance, so it can be chained after taking it from the pool. Execute passes all three to
 * ActionHelper.TryExecuteAction. Releasing the delegate to the pool clears them.
 */
using Carbon.Core.Delegates;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Modding;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Delegates
{
  public sealed class CapturableOnCapturedActionDelegate : PooledDelegateBase<CapturableOnCapturedActionDelegate>, IUnparameterizedActionDelegate
  {
    private Entity<Sim> mCapturableEntity;
    private ActionProviderBase mOnCapturedAction;
    private IEventBroadcaster mEventBroadcaster;

    /// <summary>
    /// Call this before Execute, since the fields start empty or were cleared on release.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public CapturableOnCapturedActionDelegate Initialize(Entity<Sim> capturableEntity, ActionProviderBase onCapturedAction, IEventBroadcaster eventBroadcaster)
    {
      mCapturableEntity = capturableEntity;
      mOnCapturedAction = onCapturedAction;
      mEventBroadcaster = eventBroadcaster;
      return this;
    }

    //----------------- Reference Counting ------------------------------------
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnPoolObjectReleased()
    {
      // Clearing on release stops a pooled instance from keeping an old entity, provider or
      // broadcaster until its next Initialize.
      mCapturableEntity = Entity<Sim>.None;
      mOnCapturedAction = null;
      mEventBroadcaster = null;
    }

    //----------------- IUnparameterizedActionDelegate ------------------------

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute()
    {
      // The captured entity runs the action.
      ActionHelper.TryExecuteAction(mCapturableEntity, mOnCapturedAction, mEventBroadcaster);
    }
  }
}

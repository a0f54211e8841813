using Carbon.Core.Delegates;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Modding;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Delegates
{
  /// <summary>
  /// Pooled callback tied to a capturable entity and the action to run when it is captured.
  /// </summary>
  public sealed class CapturableOnCapturedActionDelegate : PooledDelegateBase<CapturableOnCapturedActionDelegate>, IUnparameterizedActionDelegate
  {
    private Entity<Sim> mCapturableEntity;
    private ActionProviderBase mOnCapturedAction;
    private IEventBroadcaster mEventBroadcaster;

    //----------------- Reference Counting ------------------------------------
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnPoolObjectReleased()
    {
    }

    //----------------- IUnparameterizedActionDelegate ------------------------

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute()
    {
    }
  }
}

/*
 * Declares a pooled, parameterless action delegate with fields for a capturable entity and an
 * event broadcaster. Its Execute and its pool release hook both have empty bodies, so invoking it
 * changes nothing.
 */
using Carbon.Core.Delegates;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Delegates
{
  public sealed class CapturableShutdownDelegate : PooledDelegateBase<CapturableShutdownDelegate>, IUnparameterizedActionDelegate
  {
    private Entity<Sim> mCapturableEntity;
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

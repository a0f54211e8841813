using Carbon.Core.Delegates;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Io;
using Carbon.Pathing;
using Carbon.Simulation.Modding;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Delegates
{
  /// <summary>
  /// Pooled callback run with each entity whose membership in a trigger volume changed; it updates
  /// the capturable's trigger set and broadcasts the change.
  /// </summary>
  public sealed class CapturableEntitiesModifiedDelegate : PooledDelegateBase<CapturableEntitiesModifiedDelegate>, IParameterizedActionDelegate<Entity<Sim>>
  {
    private Entity<Sim> mCapturableEntity;
    private Entity<Sim> mTriggerVolumeOwner;
    private string mTriggerVolumeName;
    private IEventBroadcaster mEventBroadcaster;
    private Core.ModificationOperation mOperation;

    //----------------- Reference Counting ------------------------------------
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnPoolObjectReleased()
    {
    }

    //----------------- IParameterizedActionDelegate --------------------------
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute(Entity<Sim> predicateEntity)
    {
      // If the changed entity, the capturable or the volume owner has been released, the call logs
      // an error and stops before touching capturable logic or broadcasting.
      if (predicateEntity.IsReleased || mCapturableEntity.IsReleased || mTriggerVolumeOwner.IsReleased)
      {
        Logger.LogError($"[{GetType().Name}] Attempting to execute a released timer delegate.", CarbonLogOption.Gameplay);
        return;
      }

      CapturableLogic capturableLogic = mCapturableEntity.Logic.As<CapturableLogic>();

      // Only Add and Remove change the trigger set; any other operation value still broadcasts the
      // event below.
      switch (mOperation)
      {
        case Core.ModificationOperation.Add:
          capturableLogic.AddTriggerEntity(predicateEntity);
          break;
        case Core.ModificationOperation.Remove:
          capturableLogic.RemoveTriggerEntity(predicateEntity);
          break;
      }

      // The event is filled after the trigger set is updated, so listeners see the capturable
      // already reflecting this change.
      var modifiedEvent = EventPool.GetTriggerVolumeEntitiesModifiedEvent();
      modifiedEvent.CapturableAttributes = mCapturableEntity.Attributes.As<CapturableAttributes>();
      modifiedEvent.TriggerVolumeName = mTriggerVolumeName;
      modifiedEvent.TriggerVolumeOwnerHandle = mTriggerVolumeOwner.RefHandle;
      modifiedEvent.Operation = mOperation;
      modifiedEvent.TriggerEntityHandle = predicateEntity.RefHandle;

      mEventBroadcaster.BroadcastEvent(modifiedEvent);
    }
  }
}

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

    [MethodImpl(MethodImplOptions.NoInlining)]
    public CapturableEntitiesModifiedDelegate Initialize(Entity<Sim> capturableEntity, Entity<Sim> triggerVolumeOwner, string triggerVolumeName, IEventBroadcaster eventBroadcaster, Core.ModificationOperation operation)
    {
      mCapturableEntity = capturableEntity;
      mTriggerVolumeOwner = triggerVolumeOwner;
      mTriggerVolumeName = triggerVolumeName;
      mEventBroadcaster = eventBroadcaster;
      mOperation = operation;
      return this;
    }

    //----------------- Reference Counting ------------------------------------
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnPoolObjectReleased()
    {
      mCapturableEntity = Entity<Sim>.None;
      mTriggerVolumeOwner = Entity<Sim>.None;
      mTriggerVolumeName = null;
      mEventBroadcaster = null;
    }

    //----------------- IParameterizedActionDelegate --------------------------
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute(Entity<Sim> predicateEntity)
    {
      // If the changed entity, the capturable or the volume owner has been released, the call logs
      // an error and stops before broadcasting.
      if (!predicateEntity.IsValid || !mCapturableEntity.IsValid || !mTriggerVolumeOwner.IsValid)
      {
        Log.Error($"[{GetType().Name}] Attempting to execute a released timer delegate.");
        return;
      }

      // The capturable's processor adds the entity to the capturable's trigger set for Add and
      // takes it out for Remove when it handles the event.
      var modifiedEvent = CapturableEntitiesModifiedEvent.GetEvent(predicateEntity, mTriggerVolumeOwner, mCapturableEntity, mTriggerVolumeName, mOperation);

      mEventBroadcaster.BroadcastEvent(modifiedEvent);
    }
  }
}

/*
 * A pooled delegate that is invoked with an entity and runs a configured action on that entity,
 * using the trigger volume's accessory as the target. Initialize stores the volume, the action
 * provider and the broadcaster, then returns the instance. Execute works out the accessory from
 * the stored volume on every call and passes everything to ActionHelper.TryExecuteAction. The
 * release hook clears the stored values.
 */
using Carbon.Core.Delegates;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Io;
using Carbon.Pathing;
using Carbon.Simulation.Modding;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Delegates
{
  public sealed class TriggerVolumeEntitiesModifiedRequirementDelegate : PooledDelegateBase<TriggerVolumeEntitiesModifiedRequirementDelegate>, IParameterizedActionDelegate<Entity<Sim>>
  {
    private Entity<Sim> mTriggerVolume;
    private ActionProviderBase mOnEntitiesModifiedAction;
    private IEventBroadcaster mEventBroadcaster;

    /// <summary>
    /// Call this before Execute, since the fields start empty or were cleared on release.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public TriggerVolumeEntitiesModifiedRequirementDelegate Initialize(Entity<Sim> triggerVolume, ActionProviderBase onEntitiesModifiedAction, IEventBroadcaster eventBroadcaster)
    {
      mTriggerVolume = triggerVolume;
      mOnEntitiesModifiedAction = onEntitiesModifiedAction;
      mEventBroadcaster = eventBroadcaster;
      return this;
    }

    //----------------- Reference Counting ------------------------------------
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnPoolObjectReleased()
    {
      // Resetting to Entity<Sim>.None and null on release means a pooled instance keeps no link to
      // an earlier volume, action or broadcaster until Initialize runs again.
      mTriggerVolume = Entity<Sim>.None;
      mOnEntitiesModifiedAction = null;
      mEventBroadcaster = null;
    }

    //----------------- IParameterizedActionDelegate --------------------------
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute(Entity<Sim> predicateEntity)
    {
      // The action runs on the entity that entered or left, with the volume's owner as its
      // accessory target.
      ActionHelper.TryExecuteAction(predicateEntity, ActionHelper.GetAccessoryBasedOnEntity(mTriggerVolume), mOnEntitiesModifiedAction, mEventBroadcaster);
    }
  }
}

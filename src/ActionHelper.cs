using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// Shared steps of the actions that run, target or undo other actions.
    /// </summary>
    public static class ActionHelper
    {
        /// <summary>
        /// Undoes the action with the state it saved, when the action can be undone.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryUndo(ActionBase action, ActionStateContainer state)
        {
            if (action is IUndoAction undoAction)
            {
                undoAction.Undo(state);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The accessory target that stands for the given entity (none for an invalid entity).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Target<Sim> GetAccessoryBasedOnEntity(Entity<Sim> entity)
        {
            return entity.IsValid ? Target<Sim>.Create(entity) : Target<Sim>.None;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryExecuteAction(Entity<Sim> entity, ActionProviderBase actionProvider, IEventBroadcaster eventBroadcaster)
        {
            return TryExecuteAction(entity, Target<Sim>.None, actionProvider, eventBroadcaster);
        }

        /// <summary>
        /// Queues the provider's action on the entity, run on behalf of the entity's commander.
        /// Nothing is queued for a missing action or an invalid entity.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryExecuteAction(Entity<Sim> entity, Target<Sim> accessory, ActionProviderBase actionProvider, IEventBroadcaster eventBroadcaster)
        {
            if (actionProvider == null || actionProvider.Action == null || !entity.IsValid)
            {
                return false;
            }

            Entity<Sim> commander = entity.TryGetComponent(out CommanderOwnership<Sim> ownership) ? ownership.CommanderEntity : Entity<Sim>.None;
            eventBroadcaster.Post(EnqueueActionEvent.GetEvent(actionProvider.Action, entity, commander, entity,
                                                              ActionCollectionCompletionEventType.RemoveComponent, accessory));
            return true;
        }
    }
}

using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pipeline.Providers;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Builds the entity initializer that turns a blueprint's host attributes into an
    /// AddHostComponentRequestEvent.
    /// </summary>
    public static class GarrisonInitializer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint, IEventBroadcaster eventBroadcaster)
        {
            // The entity's attributes are assumed to include IHostAttributes. The result is used
            // without a null check.
            var payloador = attributes.FindAttribute<IHostAttributes>();

            var onLoadAction = default(ActionProviderBase);
            var onUnloadAction = default(ActionProviderBase);
            var deathPenaltyAction = default(ActionProviderBase);

            // An action is resolved only when its Suid is valid. Otherwise it stays null, which
            // the event carries as "no action".
            if (payloador.OnLoadActionSuid.IsValid())
            {
                onLoadAction = entityBlueprint.GetActionProvider<ActionProviderBase>(payloador.OnLoadActionSuid);
            }
            if (payloador.OnUnloadActionSuid.IsValid())
            {
                onUnloadAction = entityBlueprint.GetActionProvider<ActionProviderBase>(payloador.OnUnloadActionSuid);
            }
            if(payloador.DeathPenaltyActionSuid.IsValid())
            {
                deathPenaltyAction = entityBlueprint.GetActionProvider<ActionProviderBase>(payloador.DeathPenaltyActionSuid);
            }

            eventBroadcaster.SendEvent(AddHostComponentRequestEvent.GetEvent(entity, payloador, payloador.CapacityPolicy, onLoadAction, onUnloadAction, deathPenaltyAction, payloador.UseSuspension));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityInitializer<Sim> CreateInitializer(IEventBroadcaster eventBroadcaster)
        {
            // The closure captures the broadcaster, so every initialized entity sends to the same
            // broadcaster.
            return (entity, attributes, entityBlueprint) =>
            {
                Initializer(entity, attributes, entityBlueprint, eventBroadcaster);
            };
        }
    }
}

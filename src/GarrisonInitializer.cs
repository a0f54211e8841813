using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pipeline.Providers;
using Carbon.Simulation.Data;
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
            // The initializer is registered for the garrison element, so the attributes are one.
            // The result is used without a null check.
            var payloador = attributes as GarrisonAttributes;

            var onLoadAction = default(ActionProviderBase);
            var onUnloadAction = default(ActionProviderBase);
            var deathPenaltyAction = default(ActionProviderBase);

            // An action is resolved only when its reference is set. Otherwise it stays null, which
            // the event carries as "no action".
            if (payloador.OnLoadAction != null && payloador.OnLoadAction.IsValid)
            {
                onLoadAction = payloador.OnLoadAction.Resolved;
            }
            if (payloador.OnUnloadAction != null && payloador.OnUnloadAction.IsValid)
            {
                onUnloadAction = payloador.OnUnloadAction.Resolved;
            }
            if(payloador.DeathPenalty != null && payloador.DeathPenalty.IsValid)
            {
                deathPenaltyAction = payloador.DeathPenalty.Resolved;
            }

            // A garrison has no unload policy and does not suspend its occupants.
            eventBroadcaster.SendEvent(AddHostComponentRequestEvent.GetEvent(entity, payloador, UnloadPolicy.None, onLoadAction, onUnloadAction, deathPenaltyAction, false));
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

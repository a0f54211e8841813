/*
 * Supplies an entity initializer that closes over an event broadcaster. CreateInitializer returns
 * a lambda that forwards the entity and attributes to Initializer, dropping the blueprint
 * argument. Initializer's only work is an ArgCheck that the broadcaster is not null.
 */
#region ========================================================================================================================================================================================

using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

#endregion ========================================================================================================================================================================================

namespace Carbon.Simulation
{
    public sealed class ProgressionInitializer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes, IEventBroadcaster eventBroadcaster)
        {
            ArgCheck.IsNotNull(eventBroadcaster, nameof(eventBroadcaster));
        }

        /// <summary>
        /// The null check runs each time the returned initializer is invoked, not here, so a null
        /// broadcaster is accepted at creation and fails only when an entity is initialized.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityInitializer<Sim> CreateInitializer(IEventBroadcaster eventBroadcaster) =>
            (entity, attributes, entityBlueprint) => Initializer(entity, attributes, eventBroadcaster);
    }
}

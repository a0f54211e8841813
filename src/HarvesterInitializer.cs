using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// Initializer for harvester entities: gives each one a pooled harvester component that starts
    /// in the shared harvesting state, plus a gather point.
    /// </summary>
    public sealed class HarvesterInitializer
    {
        #region Type Specific Initialization

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint, IEventBroadcaster eventBroadcaster)
        {
            // The component starts in the harvesting state singleton, so TransitionState to that
            // state type returns true at once without calling Enter.
            HarvesterSimComponent harvesterComponent = entity.AddPoolComponent(HarvesterSimComponent.Reserve(attributes.HarvesterAttributes, HarvestingHarvestState.Create()));
            // The value 5 is passed as is to the gather point reserve.
            GatherPointComponent<Sim> gatherPoint = entity.AddPoolComponent(GatherPointComponent<Sim>.None.Reserve(5));
        }

        #endregion

        #region Initializer Construction

        /// <summary>
        /// The lambda captures the broadcaster so Initializer, which is private and static, still
        /// receives it for every entity.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityInitializer<Sim> CreateInitializer(IEventBroadcaster eventBroadcaster)
        {
            EntityInitializer<Sim> entityInitializer = EntityInitializer<Sim>.Create(eventBroadcaster);

            entityInitializer.AddTypeSpecificInitialization(
                (entity, attributes, entityBlueprint) => Initializer(entity, attributes, entityBlueprint, eventBroadcaster));

            return entityInitializer;
        }

        #endregion
    }
}

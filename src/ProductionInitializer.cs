using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Gives a producer (an entity with a production loadout) its production component. It asserts
    /// that the buffable component already exists, so the buffable initializer must run before
    /// this one.
    /// </summary>
    public static class ProductionInitializer
    {
        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint, IEventBroadcaster eventBroadcaster)
        {
            ASSERT.IsNotNull(entity, "Null Entity passed to ProductionInitializer.");

            BuffableComponent<Sim> buffableComponent = entity.GetComponent<BuffableComponent<Sim>>();
            ASSERT.IsNotNull(buffableComponent);

            // The producer gets its queues from the production loadout, and the attachment is
            // told.
            entity.AttachComponent(ProductionComponent.Reserve((Data.ProductionLoadoutAttributes)attributes));
            eventBroadcaster.Post(ProductionComponentAttachedEvent.GetEvent(entity));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityInitializer<Sim> CreateInitializer(IEventBroadcaster eventBroadcaster)
		{
			return delegate(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint)
			{
                Initializer(entity, attributes, entityBlueprint, eventBroadcaster);
            };
		}
        #endregion
    }
}

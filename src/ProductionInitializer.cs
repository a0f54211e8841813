using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// This only asserts that the buffable component already exists, so the buffable initializer
    /// must run before this one.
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

using Carbon.Core.Events;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    public sealed partial class FogOfWarInitializer
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static EntityInitializer<Sim> CreateInitializer(IEventBroadcaster eventBroadcaster)
        {
            EntityInitializer<Sim> initializer = ModuleCore<Sim>.Instance.PoolAccessor.Get<EntityInitializer<Sim>>(ComponentLibrary.InitFogOfWarIndex);
            initializer.Process = delegate(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint)
            {
                Initializer(entity, attributes, eventBroadcaster);
            };
            return initializer;
        }
    }
}

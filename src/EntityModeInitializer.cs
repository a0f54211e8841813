using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class EntityModeInitializer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint)
        {
            EntityModeAttributes entityModeAttributes = (EntityModeAttributes)attributes;
            entity.AddComponent(EntityModeComponent.Reserve(entityModeAttributes));
        }
    }
}

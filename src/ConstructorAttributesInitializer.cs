using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public class ConstructorAttributesInitializer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint)
        {
            // The blueprint element must be the ConstructorAttributes kind, because the cast
            // throws for any other.
            entity.Add(ConstructorComponent.Reserve((ConstructorAttributes)attributes));
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public static EntityInitializer<Sim> CreateInitializer()
        {
            // Registered in the simulation's set-up under the ConstructorAttributes element type.
            return new EntityInitializer<Sim>(Initializer);
        }
    }
}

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
            // result is dereferenced without a null check.
            entity.Add(ConstructorComponent.Reserve((attributes as EntityBlueprintElement<ConstructorAttributes>).Attributes));
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public static EntityInitializer<Sim> CreateInitializer()
        {
            // Registers the initializer for the ConstructorAttributes blueprint element type.
            return new EntityInitializer<Sim>(Initializer, typeof(EntityBlueprintElement<ConstructorAttributes>));
        }
    }
}

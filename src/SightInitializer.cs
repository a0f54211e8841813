/*
 * Blueprint initializer that reserves a SightComponent from the given element and attaches it to
 * the entity.
 */
using Carbon.Core.Entities;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Numerics;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class SightInitializer
    {
        #region Initializer
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint)
        {
            // The element must be a SightAttributes, or the explicit cast throws
            // InvalidCastException.
            entity.AddComponent(SightComponent.Reserve(((SightAttributes)attributes)));
        }
        #endregion // Initializer
    }
}

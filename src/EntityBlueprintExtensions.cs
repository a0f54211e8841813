using System.Runtime.CompilerServices;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// The elements of the blueprint an entity is built from.
    /// </summary>
    public static class EntityBlueprintExtensions
    {
        extension(Entity<Sim> entity)
        {
            /// <summary>
            /// The element of the type in the entity's blueprint (null when the entity has no
            /// blueprint or the blueprint no such element).
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public TElement Attributes<TElement>() where TElement : EntityBlueprintElement, new()
            {
                return entity.GetComponent<EntityInitializationComponent<Sim>>()?.Blueprint?.GetElement<TElement>();
            }
        }
    }
}

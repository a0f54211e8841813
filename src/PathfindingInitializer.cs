using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Logging;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Gives an entity whose blueprint has pathfinding attributes the path component its moves
    /// keep their paths in.
    /// </summary>
    public static class PathfindingInitializer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint)
        {
            // Other blueprint element types get only a warning, and nothing is added to the
            // entity.
            var pathfindAttributes = attributes as PathfindingAttributes;
            var flowFieldRequestComp = entity.GetComponent<PathComponent>();
            
            if (pathfindAttributes != null)
            {
                // An entity made again keeps the path component it has, so its path is not
                // doubled.
                if (flowFieldRequestComp == null)
                {
                    entity.AddComponent(PathComponent.Reserve());
                }
            }
            else
            {
                Carbon.Log.AddWarning(ELogChannel.Game, $"Pathfinding type with uninitialized attributes: {attributes.GetType().Name}");
            }
        }
    }
}

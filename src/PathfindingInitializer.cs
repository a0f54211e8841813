using System.Runtime.CompilerServices;
using Carbon.Core.AssetManagement;
using Carbon.Core.Entities;
using Carbon.Core.Logging;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using Carbon.Simulation.Path;

namespace Carbon.Simulation
{
    /// <summary>
    /// Turns each PathfindAttributes ApplyToAll entry into a flow-field request on the entity.
    /// </summary>
    public static class PathfindingInitializer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint)
        {
            // Other blueprint element types get only a warning, and nothing is added to the
            // request list.
            var pathfindAttributes = attributes as PathfindAttributes;
            var flowFieldRequestComp = entity.GetComponent<FlowFieldRequestComponent>();
            
            if (pathfindAttributes != null)
            {
                foreach (var attr in pathfindAttributes.ApplyToAll)
                {
                    var requestAttributes = new PathfindingRequestAttributes()
                    {
                        LayerName = attr.LayerName,
                        GraphName = attr.GraphName,
                        LayerAllowed = attr.LayerAllowed,
                        PerpendicularAllowed = attr.PerpendicularAllowed,
                        MaxRadius = attr.MaxRadius,
                        MaxDistance = Real.One * 3,
                        BlockingCards = (attr.BlockingCards.Length > 0) ? attr.BlockingCards : null,
                        AllowBlockedRequests = attr.AllowBlockedRequests,
                        Vacate = attr.Vacate,
                        Interval = attr.Interval,
                        Timers = (attr.Timers.Length > 0)? attr.Timers : null,
                        FlowField = new FlowFieldRequestAttributes()
                        {
                            Name = $"{entity.Owner.Owner.KeyString}_{attr.LayerName}_{attr.MaxRadius}",
                            Cost = 128,
                            Radius = 12,
                            BlockingCards = (attr.BlockingCards.Length > 0) ? attr.BlockingCards : null,
                            Vacate = attr.Vacate
                        }
                    };

                    // Only added, never cleared, so running this twice on the same component
                    // doubles the requests.
                    flowFieldRequestComp.RequestAttributes.Add(requestAttributes);
                }
            }
            else
            {
                Log.AddWarning(ELogChannel.Game, $"Pathfinding type with uninitialized attributes: {attributes.GetType().Name}");
            }
        }
    }
}

using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    /// <summary>
    /// Places entities in the world by their PositionComponent.
    /// </summary>
    public static class SimTransformHelper
    {
        /// <summary>
        /// Puts the entity at the map position, standing on the height grid (its height is kept
        /// on a map without one); it does not seem to have moved there. An entity without a
        /// PositionComponent is left as it is. Nothing of this version listens for a placement, so
        /// the broadcaster is not told.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetEntityPosition(Entity<Sim> entity, Vector2 position, HeightGridLayer heightGridLayer, GridRect gridRect, IEventBroadcaster eventBroadcaster)
        {
            PositionComponent positionComponent = entity.GetComponent<PositionComponent>();
            if (positionComponent == null)
            {
                return;
            }

            Real height = heightGridLayer != null ? heightGridLayer.GetHeight(gridRect, position) : positionComponent.Position3.Y;
            positionComponent.Position3 = new Vector3(position, height);
            positionComponent.PreviousPosition3 = positionComponent.Position3;
        }
    }
}

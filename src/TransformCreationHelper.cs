/*
 * Gives a new entity its position, orientation and locatable components, all from the same
 * starting values.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public static class TransformCreationHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddPositionAndOrientation(Entity<Sim> entity, bool hasPosition, Vector3 position,
            bool hasOrientation, Orientation2 orientation, IEventBroadcaster eventBroadcaster)
        {

            // When hasPosition is false, a LazyPositionComponent is added instead. Both branches
            // yield a PositionComponent, so the local position is set even when the flag is false.
            PositionComponent positionComponent = hasPosition
                ? entity.AddNewComponent<PositionComponent>()
                : entity.AddNewComponent<LazyPositionComponent>();
            positionComponent.LocalPosition = position;

            OrientationComponent orientationComponent = hasOrientation
                ? entity.AddNewComponent<OrientationComponent>()
                : entity.AddNewComponent<LazyOrientationComponent>();
            orientationComponent.LocalOrientation = orientation;

            // The world transform gets the same position and orientation as the local components,
            // copied directly.
            LocatableComponent locatableComponent = entity.AddNewComponent<LocatableComponent>();
            locatableComponent.WorldTransform.Position = position;
            locatableComponent.WorldTransform.Orientation = orientation;
        }
    }
}

using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public static class MoverHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MoveDestination GetOrAttachMoveDestinationComponent(Entity<Sim> entity)
        {
            // The found flag tells whether the component already existed. Only a newly obtained
            // component is activated.
            ref MoveDestination moveDestinationComponent = ref entity.GetComponent

            <MoveDestination>(out bool found);

            if (found == false)
                moveDestinationComponent.Activate(true);

            return moveDestinationComponent;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveMoveDestinationComponent(Entity<Sim> entity)
        {
            // Reads the component without the found flag, so the entity is expected to already
            // have it.
            ref var moveDestination = ref entity.GetComponent

            <MoveDestination>();

            // IsActivated is going to get set to false anyway during DetachComponent, but keep it here as an extra check
            moveDestination.Deactivate();
            
            entity.DetachComponent<MoveDestination>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MoveDirection GetOrAttachMoveDirectionComponent(Entity<Sim> entity)
        {
            // Same pattern as the move destination: only a component not found before is
            // activated.
            ref MoveDirection moveDirectionComponent = ref entity.GetComponent<MoveDirection>(out bool found);

            if (found == false)
                moveDirectionComponent.Activate(true);

            return moveDirectionComponent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveMoveDirectionComponent(Entity<Sim> entity)
        {
            // Reads the component without the found flag, so the entity is expected to already
            // have it.
            ref var moveDirection = ref entity.GetComponent<MoveDirection>();

            // IsActivated is going to get set to false anyway during DetachComponent, but keep it here as an extra check
            moveDirection.Deactivate();
           
            entity.DetachComponent<MoveDirection>();
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ArrivedToDestination(Entity<Sim> entity, Vector3 position, Vector3 destination, bool stopOnOverlap)
        {
            // Only MinDistanceFromDestination is read from this component.
            var destinationMinDistanceMode = entity.GetComponent<MoveDestination>();

            var destinationDistance = entity.GetComponent<NavConfig>().DestinationReachDistance; // NOTE: for DestinationReachDistance, always measures distance in 2D.

            // Height is ignored; arrival is judged in the ground plane.
            var distanceVectorTo2D = destination.To2D() - position.To2D();

            // Compared squared to avoid a square root. With reach 1 and minimum distance 2, any
            // point within 3 units is inside the outer ring (9).
            if (distanceVectorTo2D.SquaredMagnitude <= Math.Square(destinationDistance + destinationMinDistanceMode.MinDistanceFromDestination))
            {
                // When overlap counts as arrival, being anywhere inside the ring is enough.
                if (stopOnOverlap)
                    return true;

                // Otherwise the mover must also stay at least the minimum distance away. A squared
                // distance below 4 in the example above means it is too close.
                if (distanceVectorTo2D.SquaredMagnitude < Math.Square(destinationMinDistanceMode.MinDistanceFromDestination))
                    return false;
                else
                    return true;
            }
            else
                return false;


        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool OverlapsLocation(Entity<Sim> entity, Vector2 destination)
        {
            ref var positionComponent = ref entity.GetComponent<Position>();

            ref var destinationReachDistance = ref entity.GetComponent

            <NavConfig>().DestinationReachDistance;

            // A 2D test; the height of the position is dropped.
            var distanceVectorTo = destination - positionComponent.Location.To2D();

            return distanceVectorTo.SquaredMagnitude <= Math.Square(destinationReachDistance);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool OverlapsRelativeLocation(Entity<Sim> entity, Vector3 positionDelta)
        {
            ref var positionComponent = ref entity.GetComponent<Position>();

            ref var destinationReachDistance = ref entity.GetComponent<NavConfig>().DestinationReachDistance;

            // Uses the full 3D length of the delta, unlike the 2D checks above.
            return positionDelta.SquaredMagnitude <= Math.Square(destinationReachDistance);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool WithinReachDistance(Entity<Sim> entity)
        {
            ref var mover = ref entity.GetComponent<Mover>();

            var target = mover.Goal.Target;

            // Passes false, so the target's minimum distance is enforced.
            return ArrivedToDestination(entity, entity.GetComponent<Position>().Location, target.TargetingPosition, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsEntityCollidingWithOther(Entity<Sim> entity, Entity<Sim> other)
        {
            var layerAffMap = LayerAffiliationMapData.Data;

            var collisionKind = entity.GetComponentStateless<Collision>().Kind;
            var otherCollisionKind = other.GetComponentStateless

            <Collision>().Kind;

            var entityCollisionLayer = layerAffMap[collisionKind];
            var otherCollisionLayer = layerAffMap[otherCollisionKind];

            // The other entity must be on the Unit or Static layer.
            if (otherCollisionLayer != RTSCollisionLayer.Unit && otherCollisionLayer != RTSCollisionLayer.Static)
                return false;

            if (layerAffMap[otherCollisionKind] != RTSCollisionLayer.Unit)
                return false;

            var entityComponent = entity.GetComponent<Position>();

            entityComponent.Location.To2D(out var entityLocation2D);

            var entityRadius = entity.GetComponent

            <Collision>().Radius;

            var otherComponent = other.GetComponent<Position>();

            otherComponent.Location.To2D(out var otherLocation2D);

            var distance = otherLocation2D - entityLocation2D;

            var otherRadius = other.GetComponent<Collision>().Radius;

            var lengthSquared = distance.SquaredMagnitude;

            var radius = entityRadius + otherRadius;

            // Overlap when the centre distance is below the sum of the radii. Radii 1 and 2 give
            // 9, so a squared distance of 9 or more is not a collision.
            return lengthSquared.Fast < Math.Square(radius).Fast;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsBraking(Entity<Sim> entity)
        {
            // Only the Brake kind of acceleration counts.
            if (entity.GetComponent<Acceleration>().Kind == AccelKind.Brake)
                return true;
            else
                return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsStrafing(Entity<Sim> entity)
        {
            return entity.GetComponent

            <NavConfig>().IsStrafing;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsSpreading(Entity<Sim> entity)
        {
            return entity.GetComponentStateless

            <NavConfig>().IsSpreading;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CanStrafe(Entity<Sim> entity, Mover mover)
        {
            // The mover must allow strafing and its collision shape must not be a rectangle.
            return mover.CanStrafe && entity.GetComponent<Collision>().Kind != CollisionKind.Rect;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        public static void AssertEntityIsGettingInRangeOfTarget(Entity<Sim> entity, Target<Sim> target)
        {
            Debug.Assert(

                entity.GetComponent<Mover>().GetTargetDistanceLimit().IsFinite
            );
        }
    }
}

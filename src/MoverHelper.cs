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
        /// <summary>
        /// How near a mover must come to a point to have reached it. This version's movers carry
        /// no reach distance of their own, so one small distance serves them all.
        /// </summary>
        public static readonly Real kDestinationReachDistance = Real.One / 100;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MoveDestination GetOrAttachMoveDestinationComponent(Entity<Sim> entity)
        {
            // The found flag tells whether the component already existed. Only a newly obtained
            // component is attached.
            MoveDestination moveDestinationComponent = entity.GetComponent

            <MoveDestination>(out bool found);

            if (found == false)
                moveDestinationComponent = entity.AddComponent(MoveDestination.Reserve());

            return moveDestinationComponent;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveMoveDestinationComponent(Entity<Sim> entity)
        {
            // Reads the component without the found flag; an entity without one has nothing to
            // remove.
            var moveDestination = entity.GetComponent

            <MoveDestination>();

            if (moveDestination == null)
                return;

            entity.DetachComponent<MoveDestination>();
            // Back to its pool only once detached, so the entity never holds a released component.
            moveDestination.Release();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MoveDirection GetOrAttachMoveDirectionComponent(Entity<Sim> entity)
        {
            // Same pattern as the move destination: only a component not found before is
            // attached.
            MoveDirection moveDirectionComponent = entity.GetComponent<MoveDirection>(out bool found);

            if (found == false)
                moveDirectionComponent = entity.AddComponent(MoveDirection.Reserve());

            return moveDirectionComponent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveMoveDirectionComponent(Entity<Sim> entity)
        {
            var moveDirection = entity.GetComponent<MoveDirection>();

            if (moveDirection == null)
                return;

            entity.DetachComponent<MoveDirection>();
            moveDirection.Release();
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ArrivedToDestination(Entity<Sim> entity, Vector3 position, Vector3 destination, bool stopOnOverlap)
        {
            // Only the minimum range is read from the mover's range data; a mover without one
            // may come as near as it likes.
            var destinationMinDistanceMode = entity.GetComponent<RangeData>();
            var minDistanceFromDestination = destinationMinDistanceMode != null ? destinationMinDistanceMode.MinRange : Real.Zero;

            var destinationDistance = kDestinationReachDistance; // NOTE: for DestinationReachDistance, always measures distance in 2D.

            // Height is ignored; arrival is judged in the ground plane.
            var distanceVectorTo2D = destination.XZ - position.XZ;

            // Compared squared to avoid a square root. With reach 1 and minimum distance 2, any
            // point within 3 units is inside the outer ring (9).
            if (distanceVectorTo2D.SquaredMagnitude <= Square(destinationDistance + minDistanceFromDestination))
            {
                // When overlap counts as arrival, being anywhere inside the ring is enough.
                if (stopOnOverlap)
                    return true;

                // Otherwise the mover must also stay at least the minimum distance away. A squared
                // distance below 4 in the example above means it is too close.
                if (distanceVectorTo2D.SquaredMagnitude < Square(minDistanceFromDestination))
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
            var positionComponent = entity.GetComponent<PositionComponent>();

            var destinationReachDistance = kDestinationReachDistance;

            // A 2D test; the height of the position is dropped.
            var distanceVectorTo = destination - positionComponent.Position2;

            return distanceVectorTo.SquaredMagnitude <= Square(destinationReachDistance);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool OverlapsRelativeLocation(Entity<Sim> entity, Vector3 positionDelta)
        {
            var destinationReachDistance = kDestinationReachDistance;

            // Uses the full 3D length of the delta, unlike the 2D checks above.
            return positionDelta.SqrMagnitude <= Square(destinationReachDistance);
        }

        /// <summary>
        /// True when the mover is at the target of its range data (within its minimum range and
        /// the reach distance); false for a mover without one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool WithinReachDistance(Entity<Sim> entity)
        {
            var mover = entity.GetComponent<RangeData>();

            if (mover == null || !mover.Target.TargetIsValid)
                return false;

            var target = mover.Target;

            // Passes false, so the target's minimum distance is enforced.
            return ArrivedToDestination(entity, entity.GetComponent<PositionComponent>().Position3, target.GetValidatedTargetPosition3(), false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsEntityCollidingWithOther(Entity<Sim> entity, Entity<Sim> other)
        {
            var collisionKind = entity.GetComponent<RTSCollision>();
            var otherCollisionKind = other.GetComponent

            <RTSCollision>();

            // Both must be colliders.
            if (collisionKind == null || otherCollisionKind == null)
                return false;

            var entityCollisionLayer = collisionKind.ActiveCollisionLayer;
            var otherCollisionLayer = otherCollisionKind.ActiveCollisionLayer;

            // The two must share a layer.
            if ((entityCollisionLayer & otherCollisionLayer) == RTSCollisionLayer.None)
                return false;

            var entityLocation2D = PositionComponent.GetPosition2(entity);

            var entityRadius = GetRadius(entity);

            var otherLocation2D = PositionComponent.GetPosition2(other);

            var distance = otherLocation2D - entityLocation2D;

            var otherRadius = GetRadius(other);

            var lengthSquared = distance.SquaredMagnitude;

            var radius = entityRadius + otherRadius;

            // Overlap when the centre distance is below the sum of the radii. Radii 1 and 2 give
            // 9, so a squared distance of 9 or more is not a collision.
            return lengthSquared < Square(radius);
        }

        /// <summary>
        /// Braking while the mover goes slower than its maximum speed and has not stopped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsBraking(Entity<Sim> entity)
        {
            var movementSM = entity.GetComponent<MovementStateComponent>();
            if (movementSM == null || movementSM.Velocity.IsZero)
                return false;
            else
                return MotionMath.IsBraking(movementSM.Velocity, movementSM.Attributes.MaximumSpeed);
        }

        /// <summary>
        /// A mover strafes while it moves within range of a target it may strafe around.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsStrafing(Entity<Sim> entity)
        {
            var movementSM = entity.GetComponent

            <MovementStateComponent>();
            return movementSM != null && movementSM.CurrentState is GetInRangeToTargetMovementState && CanStrafe(entity, movementSM.Attributes);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsSpreading(Entity<Sim> entity)
        {
            var spreading = entity.GetComponent

            <SpreadingComponent>();
            return spreading != null && spreading.IsActive;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CanStrafe(Entity<Sim> entity, MoverAttributes mover)
        {
            // The mover must have a strafing radius.
            return mover.HasStrafingRadius;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        public static void AssertEntityIsGettingInRangeOfTarget(Entity<Sim> entity, Target<Sim> target)
        {
            Debug.Assert(

                entity.GetComponent<RangeData>() != null && entity.GetComponent<RangeData>().Target == target
            );
        }

        /// <summary>
        /// Walks the mover's path from the given position for at most the given distance: each
        /// waypoint reached is dropped and the rest of the distance goes on to the next one; the
        /// path's last point is kept once reached, so arrival is judged on it. Returns where the
        /// walk ends.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector2 StepAlongPath(PathComponent pathComponent, Vector2 position, Real distance)
        {
            var path = pathComponent.ReversedPath;
            var current = position;
            while (distance > Real.Zero && path.Count > 0)
            {
                var waypoint = path[path.Count - 1].Position;
                var toWaypoint = waypoint - current;
                var toWaypointLength = toWaypoint.Magnitude;
                if (toWaypointLength <= distance)
                {
                    current = waypoint;
                    distance -= toWaypointLength;
                    if (path.Count == 1)
                        break;

                    path.RemoveLast();
                    pathComponent.WaypointCrossed = true;
                }
                else
                {
                    current += toWaypoint * (distance / toWaypointLength);
                    distance = Real.Zero;
                }
            }

            return current;
        }

        /// <summary>
        /// The radius of an entity's shape: of the shape its shape initializer gave it (the circle
        /// that holds a box or an arc), else of its blueprint's shape circle; zero for an entity
        /// without one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real GetRadius(Entity<Sim> entity)
        {
            var shapeComponent = entity.GetComponent<ShapeComponent>();
            if (shapeComponent != null && shapeComponent.Shape != null)
            {
                return shapeComponent.Shape.Radius;
            }

            var initialization = entity.GetComponent<EntityInitializationComponent<Sim>>();
            var shape = initialization?.Blueprint?.GetElement<ShapeAttributes>();
            return shape != null ? shape.Radius : Real.Zero;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real Square(Real value) => value * value;
    }
}

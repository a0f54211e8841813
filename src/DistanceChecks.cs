using Carbon.Core.Entities;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Helper class with methods for determining distance between entities/positions/targets.
    /// </summary>
    public static class DistanceChecks
    {
        /// <summary>
        /// Helper class with methods for determining distance between center and an edge.
        /// </summary>
        public static class EdgeToPoint
        {
            /// <summary>
            /// Check 2D range between two position (and the specified circle's edge as a first position), 
            /// returning true if it does find itself in the range of target.
            /// </summary>
            /// <param name="circle">Circle from whose edge the distance is calculated.</param>
            /// <param name="destination">Position to where the distance is calculated.</param>
            /// <returns>True if it does find itself in the range of target.</returns>
            public static bool InRange2D(
                Circle circle,
                Vector2 destination)
            {
                // This test passes when the destination lies on or inside the circle's edge.
                Vector2 locationFrom = circle.Origin;

                Real fromRadius = circle.Radius;

                Vector2 direction = destination - locationFrom;

                return direction.SqrMagnitude <= fromRadius * fromRadius;
            }
        }

        /// <summary>
        /// Helper class with methods for determining distance between centers of two positions.
        /// </summary>
        public static class CenterToCenter
        {
            /// <summary>
            /// Check 2D range between specified entity and target, returning true if it does find 
            /// itself in the range of target.
            /// </summary>
            /// <param name="fromEntity">Entity from where a point and range distance are calculated.</param>
            /// <param name="toPosition">Position to where the distance is calculated.</param>
            /// <param name="range">Distance to check using the distanceType</param>
            /// <returns>True if it does find itself in the range of target.</returns>
            public static bool InRange2D(
                Entity<Sim> fromEntity,
                Vector2 toPosition,
                Real range)
            {
                // Squared values are compared so no square root is needed; range 3 becomes 9, and
                // a point at distance (2, 2) has 8 and is in range.
                Real sqrDistance = (toPosition - PositionComponent.GetPosition2(fromEntity)).SqrMagnitude;
                // Squaring drops the sign, so a negative range behaves like its positive value.
                Real rangeSq = range * range;

                return sqrDistance <= rangeSq;
            }

            /// <summary>
            /// Check 2D range between specified position and target, returning true if it does find 
            /// itself in the range of target.
            /// </summary>
            /// <param name="fromPosition">Position from where a point and distance are calculated.</param>
            /// <param name="toTarget">Target to where the distance is calculated.</param>
            /// <param name="range">Distance to check using the distanceType</param>
            /// <returns>True if it does find itself in the range of target.</returns>
            public static bool InRange2D(
                Vector2 fromPosition,
                Target<Sim> toTarget,
                Real range)
            {
                // The target's centre position is used; its size plays no part in a
                // centre-to-centre check.
                Real sqrDistance = SqrDistance2D(fromPosition, toTarget);
                Real rangeSq = range * range;

                return sqrDistance <= rangeSq;
            }

            /// <summary>
            /// Check 2D range between two specified positions, returning true if it does find 
            /// itself in the range of the second position.
            /// </summary>
            /// <param name="fromPosition">Position from where a point and distance are calculated.</param>
            /// <param name="toPosition">Position to where the distance is calculated.</param>
            /// <param name="range">Distance to check using the distanceType</param>
            /// <returns>True if it does find itself in the range of target.</returns>
            public static bool InRange2D(
                Vector2 fromPosition,
                Vector2 toPosition,
                Real range)
            {
                // The boundary counts as in range: a distance of exactly the range passes.
                Real sqrDistance = (toPosition - fromPosition).SqrMagnitude;
                Real rangeSq = range * range;

                return sqrDistance <= rangeSq;
            }

            /// <summary>
            /// Check 2D squared range between two specified entities, returning true if it does find 
            /// itself in the range of target.
            /// </summary>
            /// <param name="fromEntity">Entity from where a point and distance are calculated.</param>
            /// <param name="toEntity">Entity to where the distance is calculated.</param>
            /// <param name="rangeSq">Distance to check using the distanceType</param>
            /// <returns>True if it does find itself in the range of target.</returns>
            public static bool InSqrRange2D(
                Entity<Sim> fromEntity,
                Entity<Sim> toEntity,
                Real rangeSq)
            {
                // The caller passes an already squared range here, so the value must not be
                // squared again; range 5 has to arrive as 25.
                Real sqrDistance = SqrDistance2D(PositionComponent.GetPosition2(fromEntity), toEntity);

                return sqrDistance <= rangeSq;
            }

            /// <summary>
            /// Check 2D squared range between specified position and entity, returning true if it does find 
            /// itself in the range of target.
            /// </summary>
            /// <param name="fromPosition">Position from where a point and distance are calculated.</param>
            /// <param name="toEntity">Entity to where the distance is calculated.</param>
            /// <param name="rangeSq">Squared range to check using the distanceType</param>
            /// <returns>True if it does find itself in the range of target.</returns>
            public static bool InSqrRange2D(
                Vector2 fromPosition,
                Entity<Sim> toEntity,
                Real rangeSq)
            {
                // As above, rangeSq is compared as given, with no squaring.
                Real sqrDistance = SqrDistance2D(fromPosition, toEntity);

                return sqrDistance <= rangeSq;
            }

            /// <summary>
            /// Check 2D squared range between two specified positions, returning true if it does find 
            /// itself in the range of target.
            /// </summary>
            /// <param name="fromPosition">Position from where a point and distance are calculated.</param>
            /// <param name="toPosition">Position to where the distance is calculated.</param>
            /// <param name="rangeSq">Squared range to check using the distanceType</param>
            /// <returns>True if it does find itself in the range of target.</returns>
            public static bool InSqrRange2D(
                Vector2 fromPosition,
                Vector2 toPosition,
                Real rangeSq)
            {
                // Squared distance against an already squared range, boundary inclusive.
                Real sqrDistance = (toPosition - fromPosition).SqrMagnitude;

                return sqrDistance <= rangeSq;
            }

            /// <summary>
            /// Check 2D range between some min and max range for entity and target.
            /// </summary>
            /// <param name="fromEntity">Entity from where a point and range distance are calculated.</param>
            /// <param name="toTarget">Target to where the distance is calculated.</param>
            /// <param name="minRange">MIN Distance to check using the currently applied distanceType</param>
            /// <param name="maxRange">MAX Distance to check using the currently applied distanceType</param>
            /// <returns>True if it does find itself in the specified range of target.</returns>
            public static bool InMinMaxRange2D(
                Entity<Sim> fromEntity,
                Target<Sim> toTarget,
                Real minRange,
                Real maxRange)
            {
                // Both bounds are inclusive; min 2 and max 4 accept squared distances from 4 to
                // 16. If min exceeds max, nothing passes.
                Real sqrDistance = SqrDistance2D(PositionComponent.GetPosition2(fromEntity), toTarget);
                Real minRangeSq = minRange * minRange;
                Real maxRangeSq = maxRange * maxRange;

                return sqrDistance >= minRangeSq && sqrDistance <= maxRangeSq;
            }

            /// <summary>
            /// Check 2D range between some min and max range for position and target.
            /// </summary>
            /// <param name="fromPosition">Position from where a point and range distance are calculated.</param>
            /// <param name="toTarget">Target to where the distance is calculated.</param>
            /// <param name="minRange">MIN Distance to check using the currently applied distanceType</param>
            /// <param name="maxRange">MAX Distance to check using the currently applied distanceType</param>
            /// <returns>True if it does find itself in the specified range of target.</returns>
            public static bool InMinMaxRange2D(
                Vector2 fromPosition,
                Target<Sim> toTarget,
                Real minRange,
                Real maxRange)
            {
                // Same inclusive band as the entity overload, measured from a plain position.
                Real sqrDistance = SqrDistance2D(fromPosition, toTarget);
                Real minRangeSq = minRange * minRange;
                Real maxRangeSq = maxRange * maxRange;

                return sqrDistance >= minRangeSq && sqrDistance <= maxRangeSq;
            }

            /// <summary>
            /// Check 2D range between some min and max range for two specified positions.
            /// </summary>
            /// <param name="fromPosition">Position from where a point and range distance are calculated.</param>
            /// <param name="toPosition">Position to where the distance is calculated.</param>
            /// <param name="minRange">MIN Distance to check using the currently applied distanceType</param>
            /// <param name="maxRange">MAX Distance to check using the currently applied distanceType</param>
            /// <returns>True if it does find itself in the specified range of target.</returns>
            public static bool InMinMaxRange2D(
                Vector2 fromPosition,
                Vector2 toPosition,
                Real minRange,
                Real maxRange)
            {
                // Same inclusive band between two positions.
                Real sqrDistance = (toPosition - fromPosition).SqrMagnitude;
                Real minRangeSq = minRange * minRange;
                Real maxRangeSq = maxRange * maxRange;

                return sqrDistance >= minRangeSq && sqrDistance <= maxRangeSq;
            }

            /// <summary>
            /// Check 2D distance between specified position and entity.
            /// </summary>
            /// <param name="fromPosition">Position from where a point and distance are calculated.</param>
            /// <param name="toEntity">Entity to where the distance is calculated.</param>
            /// <returns>Square distance between the from a positions.</returns>
            public static Real SqrDistance2D(
                Vector2 fromPosition,
                Entity<Sim> toEntity)
            {
                // Returns the squared distance, so callers compare it with squared ranges.
                return (PositionComponent.GetPosition2(toEntity) - fromPosition).SqrMagnitude;
            }

            /// <summary>
            /// Check 2D distance between specified position and target.
            /// </summary>
            /// <param name="fromPosition">Position from where a point and distance are calculated.</param>
            /// <param name="toTarget">Target to where the distance is calculated.</param>
            /// <returns>Square distance between the from a postiion and target position.</returns>
            public static Real SqrDistance2D(
                Vector2 fromPosition,
                Target<Sim> toTarget)
            {
                return (toTarget.GetValidatedTargetPosition2() - fromPosition).SqrMagnitude;
            }
        }

        /// <summary>
        /// Helper class with methods for determining distance between edges of two objects.
        /// </summary>
        public static class EdgeToEdge
        {
            /// <summary>
            /// Check 2D range between the edge of entity and target, returning true if it does find 
            /// itself in the range of target.
            /// </summary>
            /// <param name="fromEntity">Entity from where a point and range distance are calculated.</param>
            /// <param name="toTarget">Target to where the distance is calculated.</param>
            /// <param name="range">Distance to check using the distanceType</param>
            /// <returns>True if it does find itself in the range of target.</returns>
            public static bool InRange2D(
                Entity<Sim> fromEntity,
                Target<Sim> toTarget,
                Real range)
            {
                // Each entity is treated as a circle whose radius is its shape's; a position
                // target has none.
                Real distance = Distance2D(
                    new Circle(origin: PositionComponent.GetPosition2(fromEntity), radius: MoverHelper.GetRadius(fromEntity)),
                    new Circle(origin: toTarget.GetValidatedTargetPosition2(), radius: (toTarget.UseTargetEntity ? MoverHelper.GetRadius(toTarget.TargetEntity) : Real.Zero)));

                // Edge distance goes negative when the circles overlap, so an overlapping pair
                // passes even with range 0.
                return distance <= range;
            }

            /// <summary>
            /// Check 2D range between the edges of two entities, returning true if it does find 
            /// itself in the range of target.
            /// </summary>
            /// <param name="fromEntity">Entity from where a point and range distance are calculated.</param>
            /// <param name="toEntity">Entity to where the distance is calculated.</param>
            /// <param name="range">Distance to check using the distanceType</param>
            /// <returns>True if it does find itself in the range of target.</returns>
            public static bool InRange2D(
                Entity<Sim> fromEntity,
                Entity<Sim> toEntity,
                Real range)
            {
                Real distance = Distance2D(
                    new Circle(origin: PositionComponent.GetPosition2(fromEntity), radius: MoverHelper.GetRadius(fromEntity)),
                    new Circle(origin: PositionComponent.GetPosition2(toEntity), radius: MoverHelper.GetRadius(toEntity)));

                return distance <= range;
            }

            /// <summary>
            /// Check 2D range between the edge of entity and the edge of a circle, returning true if it does find 
            /// itself in the range of the circle.
            /// </summary>
            /// <param name="fromEntity">Entity from where a point and range distance are calculated.</param>
            /// <param name="toCircle">Circle to where the distance is calculated.</param>
            /// <param name="range">Distance to check using the distanceType</param>
            /// <returns>True if it does find itself in the range of the circle.</returns>
            public static bool InRange2D(
                Entity<Sim> fromEntity,
                Circle toCircle,
                Real range)
            {
                Real distance = Distance2D(
                    new Circle(origin: PositionComponent.GetPosition2(fromEntity), radius: MoverHelper.GetRadius(fromEntity)),
                    toCircle);

                return distance <= range;
            }

            /// <summary>
            /// Check 2D range between the edge of entity and the position, returning true if it does find 
            /// itself in the range of position.
            /// </summary>
            /// <param name="fromEntity">Entity from where a point and range distance are calculated.</param>
            /// <param name="toPosition">Position to where the distance is calculated.</param>
            /// <param name="range">Distance to check using the distanceType</param>
            /// <returns>True if it does find itself in the position of target.</returns>
            public static bool InRange2D(
                Entity<Sim> fromEntity,
                Vector2 toPosition,
                Real range)
            {
                // The position becomes a zero-radius circle, so only the entity's radius is
                // subtracted.
                Real distance = Distance2D(
                    new Circle(origin: PositionComponent.GetPosition2(fromEntity), radius: MoverHelper.GetRadius(fromEntity)),
                    new Circle(origin: toPosition, radius: 0));

                return distance <= range;
            }

            /// <summary>
            /// Check 2D range between the edge of circle and target, returning true if it does find 
            /// itself in the range of target.
            /// </summary>
            /// <param name="fromCircle">Circle from where a point and range distance are calculated.</param>
            /// <param name="toTarget">Target to where the distance is calculated.</param>
            /// <param name="range">Distance to check using the distanceType</param>
            /// <returns>True if it does find itself in the range of target.</returns>
            public static bool InRange2D(
                Circle fromCircle,
                Target<Sim> toTarget,
                Real range)
            {
                Real distance = Distance2D(
                    fromCircle,
                    new Circle(origin: toTarget.GetValidatedTargetPosition2(), radius: (toTarget.UseTargetEntity ? MoverHelper.GetRadius(toTarget.TargetEntity) : Real.Zero)));

                return distance <= range;
            }

            /// <summary>
            /// Check 2D range between the edge of circle and entity, returning true if it does find 
            /// itself in the range of the entity.
            /// </summary>
            /// <param name="fromCircle">Circle from where a point and range distance are calculated.</param>
            /// <param name="toEntity">Entity to where the distance is calculated.</param>
            /// <param name="range">Distance to check using the distanceType</param>
            /// <returns>True if it does find itself in the range of target.</returns>
            public static bool InRange2D(
                Circle fromCircle,
                Entity<Sim> toEntity,
                Real range)
            {
                Real distance = Distance2D(
                    fromCircle,
                    new Circle(origin: PositionComponent.GetPosition2(toEntity), radius: MoverHelper.GetRadius(toEntity)));

                return distance <= range;
            }

            /// <summary>
            /// Check 2D range between the edges of two circles, returning true if it does find 
            /// itself in the range of the second circle.
            /// </summary>
            /// <param name="fromCircle">Circle from where a point and range distance are calculated.</param>
            /// <param name="toCircle">Circle to where the distance is calculated.</param>
            /// <param name="range">Distance to check using the distanceType</param>
            /// <returns>True if it does find itself in the range of target.</returns>
            public static bool InRange2D(
                Circle fromCircle,
                Circle toCircle,
                Real range)
            {
                // Range is compared as a plain distance, not squared, because Distance2D takes a
                // real square root.
                Real distance = Distance2D(fromCircle, toCircle);

                return distance <= range;
            }

            /// <summary>
            /// Check 2D distance between the edges of two circles.
            /// </summary>
            /// <param name="fromCircle">Circle from where a point and range distance are calculated.</param>
            /// <param name="toCircle">Circle to where the distance is calculated.</param>
            /// <returns>2D distance value between the edges of the circles.</returns>
            public static Real Distance2D(
                Circle fromCircle,
                Circle toCircle)
            {
                // Example: centres 10 apart with radii 3 and 2 give 10 - 3 - 2 = 5. The result is
                // negative when the circles overlap.
                Real centerDistance = (toCircle.Origin - fromCircle.Origin).Magnitude;

                return centerDistance - fromCircle.Radius - toCircle.Radius;
            }

            /// <summary>
            /// Check 2D distance between the edge of a circle and a target.
            /// </summary>
            /// <param name="fromCircle">Circle from where a point and range distance are calculated.</param>
            /// <param name="toTarget">Target to where the distance is calculated.</param>
            /// <returns>2D distance value between the circle and the target edges.</returns>
            public static Real Distance2D(
                Circle fromCircle,
                Target<Sim> toTarget)
            {
                // The target entity's shape radius serves as its radius, the same rule the entity
                // overloads use.
                return Distance2D(fromCircle, new Circle(origin: toTarget.GetValidatedTargetPosition2(), radius: (toTarget.UseTargetEntity ? MoverHelper.GetRadius(toTarget.TargetEntity) : Real.Zero)));
            }

            /// <summary>
            /// Check 3D distance between the edges of two spheres.
            /// </summary>
            /// <param name="fromPosition">Center from where the distance is calculated.</param>
            /// <param name="fromRadius">Radius around the first center.</param>
            /// <param name="toPosition">Center to where the distance is calculated.</param>
            /// <param name="toRadius">Radius around the second center.</param>
            /// <returns>3D distance value between the edges.</returns>
            public static Real Distance3D(
                Vector3 fromPosition, 
                Real fromRadius, 
                Vector3 toPosition,
                Real toRadius)
            {
                Vector3 distance = (toPosition - fromPosition);

                // The result is signed like Distance2D; spheres that overlap give a negative
                // value. Example: centres 10 apart, radii 3 and 2, gives 5; centres 4 apart gives -1.
                return distance.Magnitude - fromRadius - toRadius;
            }
        }

    }
}

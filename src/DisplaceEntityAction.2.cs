/*
 * Moves an entity a computed distance along the line toward a reference point, at a computed
 * speed, by writing a displaced target location into its DisplacementData. OnExecute checks that
 * exactly one distance option is configured and draws seeded random numbers for a ranged distance
 * or speed. It replaces a missing trigger collection with an empty one and then calls the static
 * Excecute. Excecute chooses the reference point, builds the destination, and sets the active
 * displacement state, speed, triggers and breakability.
 */
#region Using Directives

using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using Real = Carbon.Core.Numerics.Q64.Real;
using Vector2 = Carbon.Core.Numerics.Q64.Vector2;

#endregion

namespace Carbon.Simulation
{
    /// <summary>
    /// Action to displace an affected entity.
    /// </summary>
    public class DisplaceEntityAction : AccessoryActionBase<DisplaceEntityActionProvider>
    {
        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionResult OnExecute(Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            var distanceToOffset = ActionProvider.OffsetDistanceProvider;
            var speed = ActionProvider.SpeedProvider;

            // Setting neither distance option is a configuration error and throws
            // ArgumentException.
            if (distanceToOffset.RandomDistanceRange == null &&
                distanceToOffset.FixedDistance == null)
            {
                throw new ArgumentException("You have not defined a valid distance to offset your displaced entity.");
            }

            // Setting both also throws, so from here on exactly one of the two distance options is
            // non-null.
            if (distanceToOffset.RandomDistanceRange != null &&
                distanceToOffset.FixedDistance != null)
            {
                throw new ArgumentException("You have defined both a fixed and ranged distance to offset your displaced entity. Please choose only one option.");
            }

            var fixedDistanceToOffset = distanceToOffset.FixedDistance;
            var rangedDistanceToOffset = distanceToOffset.RandomDistanceRange;
            var fixedSpeed = speed.FixedSpeed;
            var rangedSpeed = speed.RangedSpeed;

            // We'll use a random number to calculate the distance.
            var randomPosition = Real.Zero;
            if (rangedDistanceToOffset != null)
            {
                // The seed combines the principal, the accessory's entity reference and
                // UniqueSeedInfo, and the draw comes from the principal's RandomNumberData.
                var randomSeedEntity = accessory.GetEntityReferenceAsTarget();
                var randomNumberData = principal.Data.Get<RandomNumberData>();
                var uniqueSeed = new UniqueSeed(principal, randomSeedEntity, UniqueSeedInfo);
                randomPosition = randomNumberData.NextReal(uniqueSeed);
            }

            // We calculate the offset distance.
            var offsetDistance = fixedDistanceToOffset != null
                ? (Real)fixedDistanceToOffset.Value
                : randomPosition.LinearInterpolationTo(rangedDistanceToOffset.Value.Min, rangedDistanceToOffset.Value.Max);

            // We'll use a random number to calculate the speed if it's ranged.
            if (rangedSpeed != null)
            {
                // A ranged speed takes a second draw into the same variable. This overwrites the
                // distance draw, which has already been used.
                var uniqueSeedEntity = accessory.GetEntityReferenceAsTarget();
                var randomNumberData = principal.Data.Get<RandomNumberData>();
                var uniqueSeed = new UniqueSeed(principal, uniqueSeedEntity, UniqueSeedInfo);
                randomPosition = randomNumberData.NextReal(uniqueSeed);
            }

            // We calculate displacement speed.
            var displacementSpeed = fixedSpeed != null
                ? (Real)fixedSpeed.Value
                : randomPosition.LinearInterpolationTo(rangedSpeed.Value.Min, rangedSpeed.Value.Max);

            var eventTriggerCollection = ActionProvider.EventTriggerCollection;

            // A null trigger collection is replaced by an empty one, so ReplaceEventTriggers
            // always receives an instance.
            if (eventTriggerCollection == null)
            {
                eventTriggerCollection = new EventTriggerCollection<DisplacementTriggerEventID, DisplacementSimEventTrigger>();
            }

            return Excecute(
                principal,
                accessory,
                offsetDistance,
                displacementSpeed,
                ActionProvider.DisplacementRelativity,
                ActionProvider.DisplacementType,
                ActionProvider.PullBehindCasterAllowed,
                eventTriggerCollection,
                EntityProcess);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ActionResult Excecute(
            Entity<Sim> entityToDisplace,
            Target<Sim> originOfDisplacement,
            Real offsetDistance,
            Real displacementSpeed,
            DisplacementRelativity relativeTo,
            DisplacementType displacementType,
            bool pullBehindCasterAllowed,
            EventTriggerCollection<DisplacementTriggerEventID, DisplacementSimEventTrigger> eventTriggers,
            EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Location.Zero is the not-set value checked below. A relativity other than the two
            // cases in the switch leaves it there.
            var targetLocation = Location.Zero;

            switch (relativeTo)
            {
                case DisplacementRelativity.ToCaster:
                    // ToCaster uses the accessory's location as the reference point.
                    targetLocation = originOfDisplacement.GetLocationOfTargetAsLocation();
                    break;
                case DisplacementRelativity.FromCaster:
                    // FromCaster uses the displaced entity's own position as the reference point.
                    targetLocation = entityToDisplace.Data.Get<TransformData>().Position;
                    break;
            }

            var displacementData = entityToDisplace.Data.Get<DisplacementData>();

            // If target location is not set.
            var invalidTargetLocation = targetLocation == Location.Zero;
            // With no reference point, the displacement state is switched to the null-location
            // entry and facing is unlocked, but the result is still a failure. An entity process
            // that is not a SimEntityProcess fails without touching the data.
            if (invalidTargetLocation)
            {
                if (!(entityProcess is SimEntityProcess castEntityProcess))
                {
                    return ActionResult.FailureResult;
                }

                displacementData.AddOrSetDisplacedTargetLocation(SimDisplacementConstants.NullDisplacementTargetLocationName, new LocationTarget<Sim>(castEntityProcess.NullLocation));
                displacementData.ActiveDisplacementState = SimDisplacementConstants.NullDisplacementTargetLocationName;
                entityToDisplace.Data.Get<MovementData>().IsFacingLocked = false;
                return ActionResult.FailureResult;
            }

            // Set vector of displacement.
            var displaceTowardsLocationName = SimDisplacementConstants.DisplacedTowardsLocationName;

            // The direction is the unit vector from the entity to the reference point, scaled by
            // the offset distance. For an entity at (0, 0), a reference at (3, 4) and an offset of
            // 10, the unit vector is (0.6, 0.8), the scaled vector is (6, 8), and the destination
            // built below is the position plus that, (6, 8).
            var vectorToTarget = (Vector2)targetLocation.Point;
            var vectorToTravel = Vector2.Normalized(vectorToTarget - entityToDisplace.Data.Get<TransformData>().Position.Point);
            vectorToTravel.Scale(offsetDistance);

            // The scaled direction vector is added to the entity's position to form the location.
            displacementData.ReplaceDisplacedLocationInformation(
                displaceTowardsLocationName,
                new LocationTarget<Sim>(new Location(vectorToTravel + (Vector2)entityToDisplace.Data.Get<TransformData>().Position.Point))
                {
                    // This target's passing range is set to Space.MinSpeedInterval.
                    PassingLocationTargetRange = Space.MinSpeedInterval
                },
                pullBehindCasterAllowed);

            // The active state is switched to the entry just written, so the displacement uses
            // this destination.
            displacementData.ActiveDisplacementState = displaceTowardsLocationName;

            // Set speed.
            displacementData.SpeedModification = displacementSpeed;

            // Set Displacement Movement Data
            displacementData.ReplaceEventTriggers(eventTriggers);
            // Only DisplacementType.Breakable marks the displacement breakable; any other type
            // clears the flag.
            displacementData.IsBreakable = displacementType == DisplacementType.Breakable;
            return ActionResult.SuccessResult;
        }
    }
}

/*
 * Each tick, DoProcess runs two passes. The first turns a follower's pending world destination
 * into a destination point on its spline. The second advances every follower along its spline by
 * the distance its speed covers in one tick, and hands the change to MovementDelta. GetSpeed eases
 * the last tick's speed towards a target at the mover's acceleration or braking rate, and
 * distances come from walking the spline in steps of a 32nd of a segment in the XZ plane. The
 * spline layer is read lazily from the LevelAttributes that Bind supplies and is cached until
 * Unbind or shutdown.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Data;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Utility;
using Carbon.Levels;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Moves the entities that follow a level spline along it at their movers' speed, to the
    /// point their world destination gives on it or else to the spline's end.
    /// </summary>
    public partial class SplineFollowingProcessor : SimProcessorBase, Carbon.Core.Services.IUse<LevelAttributes>
    {
        /// <summary>
        /// Labels for the two values each moving follower adds to the tick's consistency record.
        /// </summary>
        private static readonly Name sSplineDestinationLabel = "SplineDestination";

        private static readonly Name sSplineMoveDeltaLabel = "SplineMoveDelta";

        /// <summary>
        /// Seconds per tick, e.g. 1/30 at 30 ticks per second; it scales both the acceleration step
        /// and the distance moved.
        /// </summary>
        private Real mDeltaTime;

        /// <summary>
        /// Cache filled by GetSplineLayer; null means it has not been read yet or was cleared.
        /// </summary>
        private LevelSplineLayer mSplineLayer;

        /// <summary>
        /// Set only by Bind; while it is null, GetSplineLayer returns null.
        /// </summary>
        private LevelAttributes mLevelAttributes;

        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;

        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessMoveToWorldDestination;

        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessMoveToSplinePoint;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEntityProcess = entityProcess;
            SplineFollowingComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
            SplineDestinationComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
            // Computed once here, so GetSpeed and the movement step assume a fixed tick rate for
            // the process's lifetime.
            mDeltaTime = Real.One / ((Sim.Simulation)entityProcess).TicksPerSecond;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // The cached layer is dropped, but mLevelAttributes is kept until Unbind, so a later
            // lookup can read the layer again.
            mSplineLayer = null;
            mEntityProcess = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // GetSpeed reads the tick's time (kept since OnInitialize) during both passes.
            foreach (Entity<Sim> item in entityProcess.EntitySystem.Query().HasAll<SplineDestinationComponent>().HasAll<SplineFollowingComponent>())
            {
                // Runs first, so a destination point set here is moved towards in the same tick by
                // the second pass.
                ProcessMoveToWorldDestination(item, consistencyRecord);
            }
            foreach (Entity<Sim> item2 in entityProcess.EntitySystem.Query().HasAll<SplineFollowingComponent>())
            {
                // Every follower is visited, with or without a destination; without one, it heads
                // for the spline's end.
                ProcessMoveToSplinePoint(item2, consistencyRecord);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessMoveToWorldDestination(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            SplineFollowingComponent move = entity.GetComponent<SplineFollowingComponent>();
            SplineFollowingComponent component = move;
            // Looked up through the layer directly rather than through GetSpline, so a missing
            // spline is handled below instead of failing a Precondition.
            CatmullRomSpline entity2 = GetSplineLayer()?.GetSpline(component.SplineId);
            SplineDestinationComponent splineDestinationComponent = entity.GetComponent<SplineDestinationComponent>();
            // The spline is gone from the level: a pending destination is used up, and if none
            // remain the scheduled displacement and destination data are cleared; otherwise the
            // next one is moved onto the spline.
            if (entity2 == null)
            {
                // With no destinations left, nothing changes.
                if (splineDestinationComponent.NumWorldDestinationsRemaining > 0)
                {
                    // E.g. 2 remaining becomes 1, so the next one is transferred; 1 becomes 0, so
                    // the destination data is removed.
                    int num = splineDestinationComponent.NumWorldDestinationsRemaining - 1;
                    splineDestinationComponent.NumWorldDestinationsRemaining = num;
                    if (num <= 0)
                    {
                        move.DisplacementToMakeOnOrAfterThisConsistencyRecordId = default(ConsistencyRecordID);
                        splineDestinationComponent.RemoveWorldDestinationData(entity);
                    }
                    else
                    {
                        TransferWorldDestinationDataToSplineMove(entity, splineDestinationComponent);
                    }
                }
                return;
            }
            // An idle follower waits unless told to move immediately, and any non-default
            // scheduled record id also holds the transfer back.
            if ((EntityStateHelper.IsIdling(entity, IdleConditionsFilter.Movement) && !move.MoveTowardsDestinationImmediately) || move.DisplacementToMakeOnOrAfterThisConsistencyRecordId != default(ConsistencyRecordID))
            {
                return;
            }
            TransferWorldDestinationDataToSplineMove(entity, splineDestinationComponent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Real GetSpeed(Real desiredDisplacement, MoverAttributes mover, Real currentSpeed)
        {
            // Positive distance left means forward: the cruise speed is MaximumSpeed, or
            // SpreadingMaximumSpeed when MaximumSpeed is not positive, while the acceleration rate
            // always uses MaximumSpeed.
            if (desiredDisplacement > 0)
            {
                Real fullSpeed = mover.MaximumSpeed;
                Real val = ((fullSpeed > Real.Zero) ? fullSpeed : mover.SpreadingMaximumSpeed);
                Real forwardAcceleration = AccelerationRate(mover.MaximumSpeed, mover.AccelerationTime);
                Real currentSpeed2 = currentSpeed;
                // The target slows near the end, e.g. 0.5 left at a cruise of 4 gives 2, while 1
                // or more gives the full 4.
                Real desiredSpeed = ((desiredDisplacement >= Real.One) ? val : (desiredDisplacement * val));
                Real delta = mDeltaTime;
                return RestrictSpeedByAccelRate(currentSpeed2, desiredSpeed, forwardAcceleration, delta);
            }
            // Zero or negative distance targets displacement times MaximumSpeed, i.e. 0 or below,
            // and eases there at the braking rate.
            Real reverseAccelerationRate = AccelerationRate(mover.MaximumSpeed, mover.BrakingTime);
            Real reverseSpeed = mover.MaximumSpeed;
            Real delta2 = mDeltaTime;
            return RestrictSpeedByAccelRate(currentSpeed, desiredDisplacement * reverseSpeed, reverseAccelerationRate, delta2);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Real RestrictSpeedByAccelRate(Real currentSpeed, Real desiredSpeed, Real accelerationRate, Real deltaTime)
        {
            Real val = currentSpeed;
            // The most the speed may change this tick, e.g. rate 10 and dt 0.05 give 0.5, so 2
            // towards 5 becomes 2.5.
            Real val2 = accelerationRate * deltaTime;
            if (currentSpeed < desiredSpeed)
            {
                // Min and Max stop the step at the target, so the speed never overshoots it; an
                // equal current speed stays as it is.
                return Real.Min(val + val2, desiredSpeed);
            }
            return Real.Max(val - val2, desiredSpeed);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private CatmullRomSpline GetSpline(SplineFollowingComponent splineFollowingComponent)
        {
            return GetSpline(splineFollowingComponent.SplineId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private CatmullRomSpline GetSpline(SplineID splineID)
        {
            CatmullRomSpline ownedRef = GetSplineLayer()?.GetSpline(splineID);
            bool flag = ownedRef != null;
            // A missing layer or spline fails this Precondition; the message includes the id's
            // value.
            Precondition.Check(flag, "Attempting to get the CatmullRomSpline for a nonexistent spline; instance ID = \"" + splineID.Value + "\"");
            return ownedRef;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ParametrizedSplinePoint AddSplineDestinationPoint(Entity<Sim> entity, CatmullRomSpline spline, Vector3 destination)
        {
            // The world destination is projected to its closest point on the spline.
            ParametrizedSplinePoint parameterForClosestPositionOnSpline = spline.GetParameterForClosestPositionOnSpline(destination);
            SplineFollowingComponent move = entity.GetComponent<SplineFollowingComponent>();
            bool flag = !move.OrientTowardsMovement;
            // Accepted when the point is not behind the current one and passes a same-segment
            // weight test: against the last set point for orienting followers, or against the
            // current point for the rest. A point equal to the last set point is always accepted.
            if (parameterForClosestPositionOnSpline >= move.CurrentSplinePoint && ((!flag && (parameterForClosestPositionOnSpline.Index != move.LastSplinePointSet.Index || parameterForClosestPositionOnSpline.Weight <= move.LastSplinePointSet.Weight)) || (flag && (parameterForClosestPositionOnSpline.Index != move.CurrentSplinePoint.Index || parameterForClosestPositionOnSpline.Weight >= move.CurrentSplinePoint.Weight))) || parameterForClosestPositionOnSpline == move.LastSplinePointSet)
            {
                return parameterForClosestPositionOnSpline;
            }
            if (!flag)
            {
                parameterForClosestPositionOnSpline.TraversedFirstPoint = false;
            }
            // Zero means rejected; TransferWorldDestinationDataToSplineMove then leaves the
            // destination unchanged.
            return ParametrizedSplinePoint.Zero;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void StartFollowingSpline(Entity<Sim> entity, SplineID splineID, LevelSplineLayer splineLayer)
        {
            SplineFollowingComponent orAttachSplineFollowingComponent = GetOrAttachSplineFollowingComponent(entity);
            orAttachSplineFollowingComponent.SplineId = splineID;
            // Spline and starting point come from the given layer, not from the processor's cached
            // one.
            orAttachSplineFollowingComponent.Spline = splineLayer.GetSpline(splineID);
            orAttachSplineFollowingComponent.CurrentSplinePoint = orAttachSplineFollowingComponent.Spline.RootSplinePoint;
            // The type test always holds for a non-null component, so in effect this branch runs
            // when the follower does not orient towards movement.
            if (!(orAttachSplineFollowingComponent is SplineFollowingComponent mover) || !mover.OrientTowardsMovement)
            {
                orAttachSplineFollowingComponent.Spline.SetTraversedFirstPoint(orAttachSplineFollowingComponent.CurrentSplinePoint);
                orAttachSplineFollowingComponent.CurrentSplinePoint = orAttachSplineFollowingComponent.Spline.RootSplinePoint;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void StopFollowingSpline(Entity<Sim> entity, SplineID splineID)
        {
            SplineFollowingComponent orAttachSplineFollowingComponent = GetOrAttachSplineFollowingComponent(entity);
            if (orAttachSplineFollowingComponent != null)
            {
                orAttachSplineFollowingComponent.AllowConstantVelocity = true;
                orAttachSplineFollowingComponent.OrientTowardsMovement = true;
                // Removed from the entity before release, so the entity never holds a component
                // that is back in the pool.
                entity.RemoveComponent<SplineFollowingComponent>();
                orAttachSplineFollowingComponent.Release();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static SplineFollowingComponent GetOrAttachSplineFollowingComponent(Entity<Sim> entity)
        {
            SplineFollowingComponent component2 = entity.GetComponent<SplineFollowingComponent>();
            if (component2 == null)
            {
                // A new component starts with SplineID.None and no spline, so
                // ProcessMoveToSplinePoint skips it until StartFollowingSpline fills it.
                entity.AddComponent(SplineFollowingComponent.Reserve(SplineID.None));
                component2 = entity.GetComponent<SplineFollowingComponent>();
            }
            return component2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static SplineDestinationComponent GetOrAttachSplineDestinationComponent(Entity<Sim> entity)
        {
            SplineDestinationComponent component2 = entity.GetComponent<SplineDestinationComponent>();
            if (component2 == null)
            {
                entity.AddComponent(SplineDestinationComponent.Reserve());
                component2 = entity.GetComponent<SplineDestinationComponent>();
            }
            return component2;
        }

        /// <summary>
        /// The follower moves along its spline for the tick, towards its destination point when it
        /// has one and else towards the spline's end, at the speed its mover allows (accelerating
        /// and braking at its rates); it stops there. The move is gathered as the mover's delta.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessMoveToSplinePoint(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            SplineFollowingComponent component = entity.GetComponent<SplineFollowingComponent>();
            MovementStateComponent mover = entity.GetComponent<MovementStateComponent>();
            CatmullRomSpline spline = component.Spline;
            // Followers without a spline, a MovementStateComponent or a position are left alone
            // this tick.
            if (spline == null || mover == null || !entity.HasComponent<PositionComponent>())
            {
                return;
            }

            SplineDestinationComponent destination = entity.GetComponent<SplineDestinationComponent>();
            // Without a destination component, the follower heads for the spline's end.
            ParametrizedSplinePoint target = destination != null ? destination.DestinationPoint : spline.EndSplinePoint;
            ParametrizedSplinePoint current = component.CurrentSplinePoint;
            // Arrival: the speed drops to zero, so the next start accelerates from rest.
            if (current >= target)
            {
                component.PreviousSplineSpeed = Real.Zero;
                // The last destination removes the destination data; otherwise only the count
                // drops, and the next world destination can be transferred by a later first pass.
                if (destination != null && destination.NumWorldDestinationsRemaining <= 1)
                {
                    destination.RemoveWorldDestinationData(entity);
                }
                else if (destination != null)
                {
                    destination.NumWorldDestinationsRemaining -= 1;
                }
                return;
            }

            Real remaining = DistanceAlongSpline(spline, current, target);
            // The distance left sets the target speed, and last tick's speed bounds how far it may
            // change.
            Real speed = GetSpeed(remaining, mover.Attributes, component.PreviousSplineSpeed);
            component.PreviousSplineSpeed = speed;

            // Distance for this tick is speed times tick length, e.g. 4 × 0.05 = 0.2 units, capped
            // at the target.
            ParametrizedSplinePoint next = StepAlongSpline(spline, current, target, speed * mDeltaTime);
            Vector2 position = PositionComponent.GetPosition2(entity);
            component.CurrentSplinePoint = next;
            // The delta is measured from the entity's actual 2D position, so any drift off the
            // spline is taken up in the same move.
            MovementDelta.AccumulateMovementDelta(entity, spline.GetPosition(next).XZ - position);

            consistencyRecord.AddElement(sSplineDestinationLabel, target.Index);
            // The speed's raw fixed-point value shifted right by 16 bits is recorded as an int.
            consistencyRecord.AddElement(sSplineMoveDeltaLabel, (int)(speed.RawValue >> 16));
        }

        /// <summary>
        /// The follower's next world destination becomes its destination point on the spline.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TransferWorldDestinationDataToSplineMove(Entity<Sim> entity, SplineDestinationComponent splineDestinationComponent)
        {
            SplineFollowingComponent component = entity.GetComponent<SplineFollowingComponent>();
            CatmullRomSpline spline = GetSpline(component);
            ParametrizedSplinePoint point = AddSplineDestinationPoint(entity, spline, splineDestinationComponent.WorldDestination);
            // A rejected point keeps the old destination and leaves
            // MoveTowardsDestinationImmediately as it was, so the transfer is tried again on a
            // later tick.
            if (point == ParametrizedSplinePoint.Zero)
            {
                return;
            }
            splineDestinationComponent.DestinationPoint = point;
            // Remembered so AddSplineDestinationPoint can compare later points of orienting
            // followers against it.
            component.LastSplinePointSet = point;
            component.MoveTowardsDestinationImmediately = false;
        }

        /// <summary>
        /// How fast a mover gains (or sheds) its full speed in the given time; at once without one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real AccelerationRate(Real fullSpeed, Real time)
        {
            // E.g. full speed 6 over 2 seconds gives 3 per second; without a positive time the
            // rate is a large value below Real.MaxValue, so one tick reaches any target speed.
            return time > Real.Zero ? fullSpeed / time : Real.MaxValue / 1000;
        }

        /// <summary>
        /// One step advances the weight within a segment by 1/32, so a whole segment takes 32
        /// steps.
        /// </summary>
        private static readonly Real kSplineStep = Real.One / 32;

        /// <summary>
        /// The length along the spline between two of its places, in steps of a 32nd of a segment.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Real DistanceAlongSpline(CatmullRomSpline spline, ParametrizedSplinePoint from, ParametrizedSplinePoint to)
        {
            Real distance = Real.Zero;
            ParametrizedSplinePoint point = from;
            // Returns zero when from is already at or past to; only XZ chord lengths are summed,
            // so height is ignored.
            while (!(point >= to))
            {
                ParametrizedSplinePoint next = NextStep(point, to);
                distance += (spline.GetPosition(next).XZ - spline.GetPosition(point).XZ).Magnitude;
                point = next;
            }
            return distance;
        }

        /// <summary>
        /// The place the given distance further along the spline, but not past the target.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ParametrizedSplinePoint StepAlongSpline(CatmullRomSpline spline, ParametrizedSplinePoint from, ParametrizedSplinePoint to, Real distance)
        {
            ParametrizedSplinePoint point = from;
            while (distance > Real.Zero && !(point >= to))
            {
                ParametrizedSplinePoint next = NextStep(point, to);
                Real step = (spline.GetPosition(next).XZ - spline.GetPosition(point).XZ).Magnitude;
                // The distance ends inside this step, so the point is interpolated rather than
                // advanced fully.
                if (step > distance)
                {
                    // Part of the step: the weight goes as far as the distance left takes it.
                    Real weight = point.Weight + (next.Index == point.Index ? next.Weight - point.Weight : Real.One - point.Weight) * (distance / step);
                    // E.g. a step 0.4 long with 0.1 left adds a quarter of the step's weight
                    // difference, 1/128 within a segment; since the fraction is below 1, the
                    // result stays before the step's end and so before the target.
                    return new ParametrizedSplinePoint(point.Index, weight) { ParametrizedSpline = spline, TraversedFirstPoint = true };
                }
                distance -= step;
                point = next;
            }
            return point;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ParametrizedSplinePoint NextStep(ParametrizedSplinePoint point, ParametrizedSplinePoint to)
        {
            Real weight = point.Weight + kSplineStep;
            // Weights of 1 or more roll over to the next index at weight 0, e.g. (4, 31/32)
            // becomes (5, 0).
            ParametrizedSplinePoint next = weight >= Real.One
                ? new ParametrizedSplinePoint(point.Index + 1, Real.Zero)
                : new ParametrizedSplinePoint(point.Index, weight);
            next.ParametrizedSpline = point.ParametrizedSpline;
            next.TraversedFirstPoint = true;
            // Clamped to the target, so walks end exactly on it.
            return next >= to ? to : next;
        }

        /// <summary>
        /// The level's spline layer, read once from the level's attributes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private LevelSplineLayer GetSplineLayer()
        {
            // Read only when not cached and when Bind has supplied attributes with a spline layer
            // reference; until then, null is returned each time.
            if (mSplineLayer == null && mLevelAttributes != null && mLevelAttributes.SplineLayerRef != null)
            {
                mSplineLayer = mLevelAttributes.SplineLayerRef.Value;
            }
            return mSplineLayer;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Carbon.Core.Services.IUse<LevelAttributes>.Bind(LevelAttributes service)
        {
            mLevelAttributes = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Carbon.Core.Services.IUse<LevelAttributes>.Unbind(LevelAttributes service)
        {
            mLevelAttributes = null;
            // The cache goes with the attributes, so the next Bind leads to a fresh read.
            mSplineLayer = null;
        }
    }
}

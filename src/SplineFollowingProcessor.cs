using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Data;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Utility;
using Carbon.Levels;

namespace Carbon.Simulation
{
    public partial class SplineFollowingProcessor : SimProcessorBase
    {
        private static readonly Name sSplineDestinationLabel = "SplineDestination";

        private static readonly Name sSplineMoveDeltaLabel = "SplineMoveDelta";

        private Real mDeltaTime;

        private LevelSplineLayer mSplineLayer;

        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessMoveToWorldDestination;

        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessMoveToSplinePoint;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
        }

        /// <summary>
        /// World-destination entities are handled first, so a destination moved onto the spline
        /// this tick is seen by the spline move pass right after.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // Cached for GetSpeed, which reads it during both passes of this tick.
            mDeltaTime = consistencyRecord.DeltaTime;
            foreach (Entity<Sim> item in EntityGroup.ForEachWith<SplineDestinationComponent, SplineFollowingComponent>(entityProcess))
            {
                ProcessMoveToWorldDestination(item, consistencyRecord);
            }
            foreach (Entity<Sim> item2 in EntityGroup.ForEachWith<SplineFollowingComponent>(entityProcess))
            {
                ProcessMoveToSplinePoint(item2, consistencyRecord);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessMoveToWorldDestination(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            Mover move = entity.Move;
            SplineFollowingComponent component = entity.GetSplineFollowingComponent();
            Entity<Sim> entity2 = base.Context.Bucket.EntityManager.TryGet(component.SplineId.EntityID);
            SplineDestinationComponent splineDestinationComponent = entity.GetSplineDestinationComponent();
            // The spline's owning entity is gone: a pending destination is used up, and if none
            // remain the scheduled displacement and destination data are cleared; otherwise the
            // next one is moved onto the spline.
            if (!entity2.IsAlive)
            {
                if (splineDestinationComponent.NumWorldDestinationsRemaining > 0)
                {
                    int num = splineDestinationComponent.NumWorldDestinationsRemaining - 1;
                    splineDestinationComponent.NumWorldDestinationsRemaining = num;
                    if (num <= 0)
                    {
                        move.DisplacementToMakeOnOrAfterThisConsistencyRecordId = default(ConsistencyRecordID);
                        splineDestinationComponent.RemoveWorldDestinationData();
                    }
                    else
                    {
                        TransferWorldDestinationDataToSplineMove(entity, splineDestinationComponent);
                    }
                }
                return;
            }
            // Skip when the unit is idle and not told to move right away, or when a displacement
            // is already scheduled for a later record.
            if ((!entity.Position.IsBusy && !move.MoveTowardsDestinationImmediately) || move.DisplacementToMakeOnOrAfterThisConsistencyRecordId != default(ConsistencyRecordID))
            {
                return;
            }
            TransferWorldDestinationDataToSplineMove(entity, splineDestinationComponent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Real GetSpeed(Real desiredDisplacement, Mover mover, Real currentSpeed)
        {
            if (desiredDisplacement > 0)
            {
                Real fullSpeed = mover.ForwardAcceleration.FullSpeed;
                // A full speed of zero or less falls back to the mover's base speed.
                Real val = ((fullSpeed > Real.Zero) ? fullSpeed : mover.Speed.Get());
                Real forwardAcceleration = mover.ForwardAcceleration;
                Real currentSpeed2 = currentSpeed;
                Real desiredSpeed = ((desiredDisplacement >= Real.One) ? val : (desiredDisplacement * val));
                Real delta = mDeltaTime;
                return RestrictSpeedByAccelRate(currentSpeed2, desiredSpeed, forwardAcceleration, delta);
            }
            Real reverseAccelerationRate = mover.ReverseAccelerationRate;
            Real reverseSpeed = mover.ReverseSpeed;
            Real delta2 = mDeltaTime;
            return RestrictSpeedByAccelRate(currentSpeed, desiredDisplacement * reverseSpeed, reverseAccelerationRate, delta2);
        }

        /// <summary>
        /// Moves currentSpeed toward desiredSpeed by at most rate*deltaTime without overshooting,
        /// e.g. speed 1, target 5, rate 2, dt 0.5 gives 2.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Real RestrictSpeedByAccelRate(Real currentSpeed, Real desiredSpeed, Real accelerationRate, Real deltaTime)
        {
            Real val = currentSpeed;
            Real val2 = accelerationRate * deltaTime;
            if (currentSpeed < desiredSpeed)
            {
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
            // The layer is fetched lazily once and then kept for the life of the processor.
            if (mSplineLayer == null)
            {
                mSplineLayer = ModuleLevels.Instance.CurrentFloor.GetGridLayer<LevelSplineLayer>();
            }
            RefCountedPtr<CatmullRomSpline> ownedRef;
            bool flag = mSplineLayer.TryGet(splineID.InstanceId, out ownedRef);
            // Fails hard when the spline instance is not in the layer; callers never get a null
            // spline back.
            Precondition.Check(flag, "Attempting to get the CatmullRomSpline for a nonexistent spline; instance ID = \"" + splineID.InstanceId.Value + "\"");
            return ownedRef.Target;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ParametrizedSplinePoint AddSplineDestinationPoint(Entity<Sim> entity, CatmullRomSpline spline, Vector3 destination)
        {
            ParametrizedSplinePoint parameterForClosestPositionOnSpline = spline.GetParameterForClosestPositionOnSpline(destination);
            Mover move = entity.Move;
            bool flag = !move.OrientTowardsMovement;
            // Accept only points at or ahead of the current point; the rule for the same segment
            // differs by whether the mover orients toward movement, and re-setting the last point
            // is always accepted.
            if (parameterForClosestPositionOnSpline >= move.CurrentSplinePoint && ((!flag && (parameterForClosestPositionOnSpline.Index != move.LastSplinePointSet.Index || parameterForClosestPositionOnSpline.Weight <= move.LastSplinePointSet.Weight)) || (flag && (parameterForClosestPositionOnSpline.Index != move.CurrentSplinePoint.Index || parameterForClosestPositionOnSpline.Weight >= move.CurrentSplinePoint.Weight))) || parameterForClosestPositionOnSpline == move.LastSplinePointSet)
            {
                return parameterForClosestPositionOnSpline;
            }
            if (!flag)
            {
                // This changes only the local copy, which is then thrown away because Zero is
                // returned.
                parameterForClosestPositionOnSpline.TraversedFirstPoint = false;
            }
            return ParametrizedSplinePoint.Zero;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void StartFollowingSpline(Entity<Sim> entity, SplineID splineID)
        {
            SplineFollowingComponent orAttachSplineFollowingComponent = GetOrAttachSplineFollowingComponent(entity);
            orAttachSplineFollowingComponent.SplineId = splineID;
            orAttachSplineFollowingComponent.Spline = ModuleLevels.Instance.CurrentFloor.GetGridLayer<LevelSplineLayer>().GetGridValue(splineID.InstanceId).Target;
            orAttachSplineFollowingComponent.CurrentSplinePoint = orAttachSplineFollowingComponent.Spline.RootSplinePoint;
            // Movers that are not spline movers, or do not orient toward movement, mark the first
            // point as traversed and then re-read the root point after that change.
            if (!(entity.Move is SplineMover mover) || !mover.OrientTowardsMovement)
            {
                orAttachSplineFollowingComponent.Spline.SetTraversedFirstPoint(orAttachSplineFollowingComponent.CurrentSplinePoint);
                orAttachSplineFollowingComponent.CurrentSplinePoint = orAttachSplineFollowingComponent.Spline.RootSplinePoint;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void StopFollowingSpline(Entity<Sim> entity, SplineID splineID)
        {
            // Calling this attaches a component first when none exists; in that case it is then
            // detached and returned right away.
            SplineFollowingComponent orAttachSplineFollowingComponent = GetOrAttachSplineFollowingComponent(entity);
            if (orAttachSplineFollowingComponent.IsAttached())
            {
                orAttachSplineFollowingComponent.Detach();
                orAttachSplineFollowingComponent.Return();
                // Restores free movement defaults once the spline no longer drives the entity.
                entity.Move.AllowConstantVelocity = true;
                entity.SetOrientTowardsMovement(true);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static SplineFollowingComponent GetOrAttachSplineFollowingComponent(Entity<Sim> entity)
        {
            SplineFollowingComponent component2 = entity.GetSplineFollowingComponent();
            if (!component2.IsAttached())
            {
                // A fresh component starts with SplineID.None until StartFollowingSpline sets it.
                entity.AttachSplineFollowingComponent(SplineFollowingComponent.Reserve(SplineID.None).Instantiate<SplineFollowingComponent>());
                component2 = entity.GetSplineFollowingComponent();
            }
            return component2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static SplineDestinationComponent GetOrAttachSplineDestinationComponent(Entity<Sim> entity)
        {
            SplineDestinationComponent component2 = entity.GetSplineDestinationComponent();
            if (!component2.IsAttached())
            {
                entity.AttachSplineDestinationComponent(SplineDestinationComponent.Reserve().Instantiate<SplineDestinationComponent>());
                component2 = entity.GetSplineDestinationComponent();
            }
            return component2;
        }
    }
}

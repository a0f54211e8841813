/*
 * Pooled AI goal that moves a constructor unit into a distance band around a target while it keeps
 * checking that the worker is safe. Enter starts the move, or exits at once if the target is
 * invalid or its entity is suspended. Each Tick cancels the whole construction when the safety
 * check fails, exits when the target stops being valid, and otherwise exits once the unit is
 * within reach distance. OnExit idles the unit, drops its RangeData and starts the commander's
 * TimeCheckExpansionSafety timer, which DetectiveExpansionSafetyGoal then reads.
 */
namespace Carbon.Simulation
{
    using Carbon.Core.Entities;
    using System;
    using Carbon.Core;
    using Carbon.Core.Numerics.Q64;
    using Carbon.Core.Pooling;

    public sealed class DetectiveGetInRangeGoal : PooledGoalBase<DetectiveGetInRangeGoal>
    {
        //--------------------------------------DATA MEMBERS--------------------------------------

        public Target<Sim> Target;
        private Real mMinRange;
        private Real mMaxRange;
        private EntityTrackerReporter mEntityTrackerReporter;
        private GlobalAIInfrastructureAttributes mGlobalBuildAttributes;
        private TeamMap mTeamMap;
        private SightChecker mSightChecker;
        
        //--------------------------------------CONSTRUCTORS--------------------------------------

        [Obsolete("Parameterless constructor for pooling use only.")]
        public DetectiveGetInRangeGoal() { }
        
        //--------------------------------------PUBLIC METHODS--------------------------------------

        ///<summary> Forces the unit to move within a spatial range of the follow target. </summary>
        public static DetectiveGetInRangeGoal ReserveWithRange(Target<Sim> target, Real minRange, Real maxRange, GlobalAIInfrastructureAttributes globalInfrastructureAttributes, EntityTrackerReporter entityTrackerReporter, TeamMap teamMap, SightChecker sightChecker)
        {
            var instance = Reserve(null);
            instance.Target = target;
            instance.mMinRange = minRange;
            instance.mMaxRange = maxRange;
            instance.mGlobalBuildAttributes = globalInfrastructureAttributes;
            instance.mEntityTrackerReporter = entityTrackerReporter;
            instance.mTeamMap = teamMap;
            instance.mSightChecker = sightChecker;
            return instance;
        }
        
        protected override void OnPoolObjectReleased()
        {
            Target = Target<Sim>.None;
            mMinRange = Real.Zero;
            mMaxRange = Real.Zero;
	        mGlobalBuildAttributes = null;
	        mEntityTrackerReporter = null;
	        mTeamMap = null;
	        mSightChecker = null;
        }

        public override int GetChecksum()
        {
            // Only the target and the type name feed the checksum; the ranges and services are
            // left out.
            return Core.Checksum.Combine(Target.GetHashCode(), ReflectionTypeHelpers.GetType<DetectiveGetInRangeGoal>.kFullNameHashCode);
        }

        public override bool ShouldExitIfNotLast(Entity<Sim> entity)
        {
	        // Lets the goal stack drop this goal early, but only for entity targets that are
	        // already within reach distance.
	        return Target.UseTargetEntity && MoverHelper.WithinReachDistance(entity);
        }

        public override void Enter(Entity<Sim> entity, EntityProcess<Sim,SimCreationPayload> entityProcess)
        {
            // An invalid target, or an entity target carrying SuspendedFlag, ends the goal before
            // any targeting or movement request is made.
            if (!Target.TargetIsValid || (Target.UseTargetEntity && Target.TargetEntity.HasComponent<SuspendedFlag>()))
            {
                SignalReadyToExit(entity);
                return;
            }

            // Targeting is switched to the moving state before the movement request that follows.
            WeaponTargetingRequestHelper.RequestDefaultTargetingState(entity, TargetingRequestType.Moving, entityProcess);

            MovementStateComponent.SetToMoveWithinRange(entity, Target, mMinRange, mMaxRange, entityProcess);
        }

        protected override void OnExit(Entity<Sim> entity, EntityProcess<Sim,SimCreationPayload> entityProcess)
        {
            MovementStateComponent.SetToIdle(entity, entityProcess);
            entity.RemoveComponent<Sim, RangeData>(RangeData.ComponentID);
            // The null-conditional call does nothing when the commander has no such timer.
            TimerHelper<Sim>.GetTimer(CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity), TimerType.TimeCheckExpansionSafety)?.Start();
        }

        public override void Tick(Entity<Sim> entity, EntityProcess<Sim,SimCreationPayload> entityProcess)
        {
	        // The safety check runs before the target check, so an unsafe worker cancels its
	        // construction even when the target has become invalid.
	        var sighted = GoalsHelpers.IsSafetyNearbyWorker(entity, mEntityTrackerReporter, mGlobalBuildAttributes, mTeamMap, mSightChecker, entityProcess);
	        if (!sighted)
	        {
		        GoalsHelpers.CancelConstructionGoal(entity, entityProcess);
		        return;
	        }
	        
            if (!Target.TargetIsValid)
            {
                SignalReadyToExit(entity);
                return;
            }
            
	        var goalsComponent = GoalsProcessor.GetGoalsComponent(entity);
	        //there is a scenario where constructors move to their expanding location, but is uneccessarity exited due to visibility changes
	        if ((!Target.UseTargetEntity || IsSubGoal(goalsComponent)) && MoverHelper.WithinReachDistance(entity))
	        {
		        SignalReadyToExit(entity);
		        return;
	        }
        }
    }
}

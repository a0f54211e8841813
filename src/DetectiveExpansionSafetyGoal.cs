/*
 * Pooled AI goal that guards a constructor unit while it heads out to build. Enter pushes a
 * DetectiveGetInRangeGoal that moves the unit to within its reach distance of the building it is
 * constructing. When that sub-goal exits, it starts the commander's TimeCheckExpansionSafety
 * timer. Each Tick either exits once the timer has run longer than the configured duration, or
 * checks the worker's safety and cancels the construction when the check fails. OnExit stops and
 * resets the timer so the next goal starts from zero.
 */
namespace Carbon.Simulation
{
    using System;
    using Carbon.Core;
    using Carbon.Core.Entities;
    using Carbon.Core.Numerics.Q64;
    using Carbon.Attributes;
    using Carbon.Core.Pooling;

    public sealed class DetectiveExpansionSafetyGoal : PooledGoalBase<DetectiveExpansionSafetyGoal>
    {
        //--------------------------------------DATA MEMBERS--------------------------------------
        
        private Real mcheckExpansionSafetyDuration;
        private EntityTrackerReporter mEntityTrackerReporter;
        private GlobalAIInfrastructureAttributes mGlobalBuildAttributes;
        private TeamMap mTeamMap;
        private SightChecker mSightChecker;
        
        //--------------------------------------CONSTRUCTORS--------------------------------------

        [Obsolete("Parameterless constructor for pooling use only.")]
        public DetectiveExpansionSafetyGoal() { }
        
        //--------------------------------------PUBLIC METHODS--------------------------------------

        public static DetectiveExpansionSafetyGoal ReserveDetectiveExpansionSafetyGoal(Real checkExpansionSafetyDuration, GlobalAIInfrastructureAttributes globalInfrastructureAttributes, EntityTrackerReporter entityTrackerReporter, TeamMap teamMap, SightChecker sightChecker)
        {
            // All references are set after Reserve and cleared in OnPoolObjectReleased, so a
            // reused instance never keeps another caller's services.
            var instance = Reserve(null);
            instance.mGlobalBuildAttributes = globalInfrastructureAttributes;
            instance.mEntityTrackerReporter = entityTrackerReporter;
            instance.mTeamMap = teamMap;
            instance.mSightChecker = sightChecker;
            instance.mcheckExpansionSafetyDuration = checkExpansionSafetyDuration;

            return instance;
        }
        
        public override void Enter(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            var constructor = entity.GetComponent<Sim, ConstructorComponent>(ConstructorComponent.ComponentID);
            // Assumes the entity has a ConstructorComponent. The sub-goal gets the same services,
            // so it can run the same safety check while the unit moves.
            var target = Target<Sim>.Create(constructor.CurrentEntityToConstruct);
            var minRange = Real.Zero;
            var maxRange = constructor.Attributes.ReachDistance;

            var goal = DetectiveGetInRangeGoal.ReserveWithRange(target, minRange, maxRange, mGlobalBuildAttributes, mEntityTrackerReporter, mTeamMap, mSightChecker);
            PushSubGoal(entity, goal);
        }

        public override int GetChecksum()
        {
            // Only the duration and the type name feed the checksum; the service references do
            // not.
            return Core.Checksum.Combine(mcheckExpansionSafetyDuration.GetHashCode(), ReflectionTypeHelpers.GetType<DetectiveExpansionSafetyGoal>.kFullNameHashCode);
        }

        public override void Tick(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
	        var safeExpansionTimer = TimerHelper<Sim>.GetTimer(CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity), TimerType.TimeCheckExpansionSafety);
	        // A missing timer skips the exit and falls through to the safety check. Example: with
	        // a duration of 5, the goal keeps checking while the timer reads exactly 5 and exits
	        // once the timer passes 5.
	        if (safeExpansionTimer != null && safeExpansionTimer.Time > mcheckExpansionSafetyDuration)
	        {
		        //Do nothing until enough time passes - if they saw something they'll retreat, otherwise proceed with the expansion normally
		        SignalReadyToExit(entity);
		        return;
	        }

	        var sighted = GoalsHelpers.IsSafetyNearbyWorker(entity, mEntityTrackerReporter, mGlobalBuildAttributes, mTeamMap, mSightChecker, entityProcess);
	        if (!sighted)
	        {
		        // A false result from IsSafetyNearbyWorker exits the goal stack and posts a cancel
		        // request for the current construction.
		        GoalsHelpers.CancelConstructionGoal(entity, entityProcess);
	        }
        }

        protected override void OnExit(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            TimerHelper<Sim>.GetTimer(CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity), TimerType.TimeCheckExpansionSafety)?.StopAndReset();
        }

        protected override void OnPoolObjectReleased()
        {
            mcheckExpansionSafetyDuration = Real.Zero;
	        mGlobalBuildAttributes = null;
	        mEntityTrackerReporter = null;
	        mTeamMap = null;
	        mSightChecker = null;
        }
    }
}

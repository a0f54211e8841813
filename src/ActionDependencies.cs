/*
 * Bundles the services actions read while they run (game data, tick length, random source, entity
 * process, map, requirement validator, profiler, debug drawing and delegate pool) into one object
 * whose readonly fields are set once in the constructor.
 */
using Carbon.Core;
using Carbon.Core.Delegates;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public class ActionDependencies
    {
        public readonly GameAttributes GameAttributes;
        public readonly Real TickLength;
        /// <summary>
        /// Actions sharing this one generator see each other's draws, so the order in which they
        /// draw changes what each of them gets.
        /// </summary>
        public readonly Random RandomGenerator;
        public readonly EntityProcess<Sim, SimCreationPayload> EntityProcess;
        public readonly RTSGameMap GameMap;
        public readonly RequirementValidator<Sim> RequirementValidator;
        public readonly ScopeBasedProfiler<SimProfilerCategory> Profiler;
        public readonly DebugDraw DebugDraw;
        public readonly DelegatePoolService DelegateService;

        /// <summary>
        /// Made by the action collection processor once the simulation's services are bound.
        /// </summary>
        public ActionDependencies(GameAttributes gameAttributes, Real tickLength, Random randomGenerator, EntityProcess<Sim, SimCreationPayload> entityProcess, RTSGameMap gameMap, RequirementValidator<Sim> requirementValidator, ScopeBasedProfiler<SimProfilerCategory> profiler, DebugDraw debugDraw, DelegatePoolService delegateService)
        {
            // Every field is readonly, so these references are fixed here, and a replaced service
            // needs a new ActionDependencies.
            GameAttributes = gameAttributes;
            TickLength = tickLength;
            RandomGenerator = randomGenerator;
            EntityProcess = entityProcess;
            GameMap = gameMap;
            RequirementValidator = requirementValidator;
            Profiler = profiler;
            DebugDraw = debugDraw;
            DelegateService = delegateService;
        }
    }
}

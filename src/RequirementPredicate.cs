/*
 * Adapts one requirement check to IPredicate over entities, so code that expects a predicate can
 * run it for each entity. The validator, requirement and clear-context flag are fixed at
 * construction. Each Invoke wraps the entity in a fresh RequirementContext before calling
 * RequirementHelper.CheckRequirements.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Algorithms;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    public struct RequirementPredicate: IPredicate<Entity<Sim>>
    {
        private readonly RequirementValidator<Sim> mRequirementValidator;
        private readonly RequirementBase mRequirement;
        private readonly bool mClearContextOnCompletion;
        private readonly Core.Utility.Profiler.ScopeBasedProfiler<SimProfilerCategory> mProfiler;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RequirementPredicate(RequirementValidator<Sim> requirementValidator, RequirementBase requirement, bool clearContextOnCompletion, Core.Utility.Profiler.ScopeBasedProfiler<SimProfilerCategory> profiler)
            : this()
        {
            mRequirementValidator = requirementValidator;
            mRequirement = requirement;
            mClearContextOnCompletion = clearContextOnCompletion;
            mProfiler = profiler;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Invoke(Entity<Sim> entity)
        {
            // All the work happens in the validator. The clear-context flag is passed through
            // unchanged on every call.
            return RequirementHelper<Sim>.CheckRequirements(mRequirementValidator, new RequirementContext<Sim>(entity), mRequirement, mClearContextOnCompletion);
        }
    }
}

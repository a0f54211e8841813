using Carbon.Core.Entities;
using Carbon.Core.Profiling;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Entry point for evaluating a requirement tree.
    /// </summary>
    public class RequirementHelper<TEntity> where TEntity : EntityType
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckRequirements(RequirementValidator<TEntity> requirementValidator, RequirementContext<TEntity> context, RequirementBase requirement, bool clearContextOnCompletion = true, bool clearFailureReasonsOnCompletion = true)
        {
            using (Profiler.Marker("RequirementHelperCheckRequirements"))
            {
                // The failure reasons are read here before the optional clearing. Pass false to
                // inspect them after the call. The context is passed by value, so there is nothing
                // of it to clear (clearContextOnCompletion is kept for the callers).
                bool reqSatisified = requirementValidator.CheckRequirementsSatisfied(context, requirement);

                if (clearFailureReasonsOnCompletion)
                    requirementValidator.FailureReasons.Clear();

                return reqSatisified;
            }
        }
    }
}

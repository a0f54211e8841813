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
                // The context and failure reasons are read here before the optional clearing. Pass
                // false for either flag to inspect them after the call.
                bool reqSatisified = requirementValidator.CheckRequirementsSatisfied(context, requirement);

                if (clearContextOnCompletion)
                    context.ClearContext();

                if (clearFailureReasonsOnCompletion)
                    requirementValidator.FailureReasons.Clear();

                return reqSatisified;
            }
        }
    }
}

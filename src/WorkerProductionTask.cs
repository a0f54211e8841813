/*
 * A production task that always passes validation and ranks at twice the base priority.
 */
namespace Carbon.Simulation
{
    using Carbon.Core.Numerics.Q64;
    using Real64 = Carbon.Core.Numerics.Q64.Real;
    using System.Runtime.CompilerServices;

    public class WorkerProductionTask : Task<WorkerProductionTask>
    {
        /// <summary>
        /// With the base priority of 1 this gives 2, half a tech task's 4; assignments to Priority
        /// are ignored.
        /// </summary>
        public override Real Priority { [MethodImpl(MethodImplOptions.NoInlining)]  get => mBasePriority * Real64.Two; [MethodImpl(MethodImplOptions.NoInlining)]  set { } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Validate(TaskValidationContext context)
        {
            return true;
        }
    }
}

/*
 * Harvesting task kind whose validation accepts every context, so such tasks always stay valid.
 */
namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;

    public class HarvestingTask : Task<HarvestingTask>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Validate(TaskValidationContext context)
        {
            return true;
        }
    }
}

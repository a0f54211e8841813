namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;

    public class ArmyProductionTask : Task<ArmyProductionTask>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Validate(TaskValidationContext context)
        {
            // Always valid.
            return true;
        }
    }
}

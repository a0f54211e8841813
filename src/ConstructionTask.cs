namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;

    public class ConstructionTask : Task<ConstructionTask>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Validate(TaskValidationContext context)
        {
            // Always valid.
            return true;
        }
    }
}

namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;

    public class ConstructionTask : Task<ConstructionTask>
    {
        /// <summary>
        /// The request that gives the task board a task of this kind.
        /// </summary>
        public static readonly TaskBoardComponent.TaskRequest Attributes = new TaskBoardComponent.TaskRequest(Reserve);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Validate(TaskValidationContext context)
        {
            // Always valid.
            return true;
        }
    }
}

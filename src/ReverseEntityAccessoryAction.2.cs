using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// Swaps the Principal and Accessory entities for stacked actions
    /// Does not create new action threads
    /// </summary>
    public sealed class ReverseEntityAccessoryAction : EntityAccessoryActionBase<Data.ReverseEntityAccessoryActionProvider>
    {
        [CarbonProcess(CustomName =nameof(ReverseEntityAccessoryAction))]
        protected sealed override ActionResult OnExecute(Entity<Sim> principal, Entity<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            // The current thread is restarted with principal and accessory swapped instead of
            // starting a new thread.
            return Threads.RestartWithReversedPath(thread);
        }
    }
}

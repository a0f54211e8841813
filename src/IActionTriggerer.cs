/*
 * Contract for triggering actions: Reserve turns the parameters into a context, and Release takes
 * that context back.
 */
using Carbon.Core;

namespace Carbon.Simulation
{
    /// <summary>
    /// Used for executing actions
    /// </summary>
    public interface IActionTriggerer<TActionTriggerContext, TActionTriggerParameters> where TActionTriggerContext : IActionTriggerContext
        where TActionTriggerParameters : struct
    {
        TActionTriggerContext Reserve(TActionTriggerParameters parameters);
        void Release(TActionTriggerContext actionTriggerContext);
    }
}

/*
 * Configuration type whose only behavior is creating a CancelConstructionAction bound to this
 * provider.
 */
using Carbon.Attributes;
using Carbon.Simulation.Data.Journal;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class CancelConstructionActionProvider : ActionProviderBase
    {
        protected override ActionBase CreateAction()
        {
            return new CancelConstructionAction(this);
        }
    }
}

/*
 * Provider whose CreateAction returns a new DisableEntityCollisionAction bound to this provider.
 */
using Carbon.Attributes;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class DisableEntityCollisionActionProvider : ActionProviderBase
    {
        protected override ActionBase CreateAction()
        {
            return new DisableEntityCollisionAction(this);
        }
    }
}

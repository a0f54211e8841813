/*
 * Action provider whose CreateAction builds a HarvestAction bound to this provider instance.
 */
using Carbon.Attributes;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class HarvestActionProvider : EntityAccessoryActionProviderBase
    {
        protected override ActionBase CreateAction()
        {
            HarvestAction a = new HarvestAction(this);
            return a;
        }
    }
}

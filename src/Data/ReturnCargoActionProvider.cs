/*
 * Action provider whose CreateAction creates a ReturnCargoAction tied to this provider.
 */
using Carbon.Attributes;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class ReturnCargoActionProvider : EntityAccessoryActionProviderBase
    {
        protected override ActionBase CreateAction()
        {
            ReturnCargoAction a = new ReturnCargoAction(this);

            return a;
        }
    }
}

/*
 * Action provider whose CreateAction returns a new LoadEntityAction built from this provider.
 */
using Carbon.Attributes;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class LoadEntityActionProvider : EntityAccessoryActionProviderBase
    {
        protected override ActionBase CreateAction()
        {
            LoadEntityAction a = new LoadEntityAction(this);

            return a;
        }
    }
}

/*
 * Unlike the accessory providers, this derives directly from ActionProviderBase and creates an
 * UnloadAllAction.
 */
using Carbon.Attributes;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class UnloadAllActionProvider : ActionProviderBase
    {
        protected override ActionBase CreateAction()
        {
            return new UnloadAllAction(this);
        }
    }
}

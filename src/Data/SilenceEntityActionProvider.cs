/*
 * Designer data with no settings of its own. It builds a SilenceEntityAction from this provider.
 */
using Carbon.Attributes;
using Carbon.Core;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public class SilenceEntityActionProvider : ActionProviderBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            return new SilenceEntityAction(this);
        }
    }
}

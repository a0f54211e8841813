/*
 * Designer data for the action that asks for an entity to load itself. It builds a
 * RequestSelfLoadAction from this provider.
 */
using Carbon.Attributes;
using Carbon.Core;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class RequestSelfLoadActionProvider : EntityAccessoryActionProviderBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            return new RequestSelfLoadAction(this);
        }
    }
}

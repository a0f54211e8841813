using System.Runtime.CompilerServices;
using Carbon.Attributes;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// An action provider for the action that immobilizes its principal until undone.
    /// </summary>
    [AttributeType]
    public sealed class ImmobilizeEntityActionProvider : ActionProviderBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            return new ImmobilizeEntityAction(this);
        }
    }
}

using Carbon.Attributes;
using System.Runtime.CompilerServices;
using Carbon.Core;

namespace Carbon.Simulation
{
    /// <summary>
    /// Scripted action that immobilizes its principal until undone (ImmobilizeEntityAction).
    /// </summary>
    [AttributeType]
    public class ImmobilizeEntityActionProvider : ActionProviderBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            return new ImmobilizeEntityAction(this);
        }
    }
}

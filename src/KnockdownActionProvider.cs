using Carbon.Attributes;
using Carbon.Core;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Scripted action that knocks the principal down (KnockdownAction).
    /// </summary>
    [AttributeType]
    public class KnockdownActionProvider : ActionProviderBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            return new KnockdownAction(this);
        }
    }
}

using System.Runtime.CompilerServices;
using Carbon.Attributes;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// An action provider for the action that posts the request to unlock all tech of the
    /// principal's roster.
    /// </summary>
    [AttributeType]
    public sealed class UnlockAllTechForRosterActionProvider : ActionProviderBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            return new UnlockAllTechForRosterAction(this);
        }
    }
}

/*
 * Carries no settings of its own and only builds an AttackMoveAction that is given this provider.
 */
using Carbon.Attributes;
using Carbon.Simulation.Datum;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public class AttackMoveActionProvider : ActionProviderBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            return new Carbon.Simulation.AttackMoveAction(this);
        }
    }
}

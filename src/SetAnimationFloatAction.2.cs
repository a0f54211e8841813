/*
 * Publishes a SetAnimationFloatEvent for the principal that carries the provider's animation ID
 * and value. EventActionBase publishes the event and reports success, so this action has no
 * failure path of its own.
 */
#region Using Directives

using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using Carbon.Core.Graphics;

#endregion

namespace Carbon.Simulation
{
    /// <summary>
    /// Action that sets a shader animation float.
    /// </summary>
    public sealed class SetAnimationFloatAction : EventActionBase<SetAnimationFloatEvent, SetAnimationFloatActionProvider>
    {
        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override SetAnimationFloatEvent GetEvent(Entity<Sim> principal, ActionThread thread)
        {
            return new SetAnimationFloatEvent(principal, ActionProvider.AnimationID, ActionProvider.AnimationValue);
        }
    }
}

/*
 * Publishes a SetModelMaterialOverrideEvent for the principal with the provider's material, color
 * and amount. EventActionBase returns success right after publishing. The action stores no state,
 * and ClearModelMaterialOverrideAction publishes the matching clear event.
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
    /// Action to set an entity to have a temporary shader material override.
    /// </summary>
    public sealed class SetModelMaterialOverrideAction: EventActionBase<SetModelMaterialOverrideEvent, SetModelMaterialOverrideActionProvider>
    {
        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override SetModelMaterialOverrideEvent GetEvent(Entity<Sim> principal, ActionThread thread)
        {
            return new SetModelMaterialOverrideEvent(
                principal,
                ActionProvider.MaterialOverride,
                ActionProvider.OverrideColor,
                ActionProvider.OverrideAmount);
        }
    }
}

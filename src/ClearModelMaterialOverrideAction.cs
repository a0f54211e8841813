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
    /// Action to clear an entity's temporary shader material override, if one exists.
    /// </summary>
    public sealed class ClearModelMaterialOverrideAction: EventActionBase<ClearModelMaterialOverrideEvent, ClearModelMaterialOverrideActionProvider>
    {
        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ClearModelMaterialOverrideEvent GetEvent(Entity<Sim> principal, ActionThread thread)
        {
            // Forwards only the hologram flag. The base class publishes the event and reports
            // success.
            return new ClearModelMaterialOverrideEvent(principal, ActionProvider.IsHologram);
        }
    }
}

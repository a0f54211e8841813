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
    /// Action to set an entity's model material according to its diplomacy state.
    /// </summary>
    public sealed class SetModelMaterialByDiplomacyStateAction : EventActionBase<SetModelMaterialByDiplomacyStateEvent, SetModelMaterialByDiplomacyStateActionProvider>
    {
        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override SetModelMaterialByDiplomacyStateEvent GetEvent(Entity<Sim> principal, ActionThread thread)
        {
            // The event carries the principal and the provider's materials, one chosen by diplomacy
            // state by whatever handles the event.
            return new SetModelMaterialByDiplomacyStateEvent(principal) { MaterialOverrideLookup = ActionProvider.Materials };
        }
    }
}

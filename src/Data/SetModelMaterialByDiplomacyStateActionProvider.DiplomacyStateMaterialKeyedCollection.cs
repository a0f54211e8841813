using Carbon.Core.Events;

namespace Carbon.Simulation.Data
{
    public sealed partial class SetModelMaterialByDiplomacyStateActionProvider
    {
        /// <summary>
        /// The materials of the provider, one entry per diplomatic state, keyed by that state.
        /// </summary>
        public sealed class DiplomacyStateMaterialKeyedCollection : EventTriggerCollection<DiplomacyState, ModelMaterialContainer>
        {
        }
    }
}

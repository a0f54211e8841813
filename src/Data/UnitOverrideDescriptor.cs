using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Structure to hold information about a unit blueprint and its description override.
    /// </summary>
    public sealed class UnitOverrideDescriptor
    {
        /// <summary>
        /// Blueprint whose description is replaced by OverrideDescription.
        /// </summary>
        public Reference<EntityBlueprint> UnitBlueprint;

        public string OverrideDescription;
    }
}

using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// Construction progress for an entity that is being built by another entity.
    /// </summary>
    public interface IConstructionState
    {
        /// <summary>
        /// The entity that is performing the constructing.
        /// </summary>
        Entity<Sim> Constructor { get; set; }

        /// <summary>
        /// The ongoing construction process
        /// </summary>
        EntityProcess<Sim, SimCreationPayload> EntityProcess { get; set; }

        /// <summary>
        /// The unique ID of the construction 
        /// </summary>
        uint ConstructionID { get; set; }

        /// <summary>
        /// indicates if the values are initialized, or if it needs to be simulated further.
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Enables overwriting of the construction ID for replays. 
        /// </summary>
        void OverrideConstructionID(uint id);

    }
}

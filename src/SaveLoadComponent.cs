using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// This component used to used to track save load state given that when we
    /// load a saved map, each entity is assigned a unique id at load up,
    /// so we have to have a special component track which save state we need to load given the entity can't do it on its own now
    /// </summary>
    public sealed class SaveLoadComponent : PooledComponentBase<Sim, SaveLoadComponent>
    {
        /// <summary>
        /// Entity IDs are reassigned at load, so this persisted ID is what links an entity back to
        /// its saved state.
        /// </summary>
        [SaveData("SaveID", ConverterType.Json)]
        public int SaveID;


        public static SaveLoadComponent Reserve(int saveID)
        {
            SaveLoadComponent saveLoadComponent = SaveLoadComponent.Reserve();
            saveLoadComponent.SaveID = saveID;
            return saveLoadComponent;
        }

        [System.Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
        public SaveLoadComponent() { }

        protected override void OnPoolObjectReleased()
        {
            // Reset to 0 on release, so a reused component never keeps the previous entity's save
            // ID.
            SaveID = 0;
        }
    }
}

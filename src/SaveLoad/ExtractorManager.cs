using Carbon.Simulation.Data;

namespace Carbon.Simulation.SaveLoad
{
    /// <summary>
    /// Moves the saved part of a component into its save data (Save) and back (Load). A load puts
    /// back exactly what was saved: amounts and caps are not checked again, and a tier component
    /// gets its upgrade flag only, its tier being stepped up by the caller.
    /// </summary>
    public static class ExtractorManager
    {
        public static void Save(Inventory inventory, ref InventorySaveData saveData)
        {
            saveData.CurrentValue = inventory.CurrentAmount;
            saveData.MaxValue = inventory.ActiveCap;
        }

        public static void Load(ref Inventory inventory, InventorySaveData saveData)
        {
            inventory.ActiveCap = saveData.MaxValue;
            inventory.OverrideCurrentAmount(saveData.CurrentValue);
        }

        public static void Save(PositionComponent positionComponent, ref LocationSaveData saveData)
        {
            saveData.Position = positionComponent.Position3;
        }

        /// <summary>
        /// The loaded position is also the previous one, so the entity does not seem to have moved
        /// there.
        /// </summary>
        public static void Load(ref PositionComponent positionComponent, LocationSaveData saveData)
        {
            positionComponent.Position3 = saveData.Position;
            positionComponent.PreviousPosition3 = saveData.Position;
        }

        public static void Save(OrientationComponent orientationComponent, ref LocationSaveData saveData)
        {
            saveData.Orientation = orientationComponent.Orientation2;
        }

        public static void Load(ref OrientationComponent orientationComponent, LocationSaveData saveData)
        {
            orientationComponent.Orientation2 = saveData.Orientation;
        }

        public static void Save(TierTechComponent<Sim> tierTechComponent, ref TierTechSaveData saveData)
        {
            saveData.IsUpgrading = tierTechComponent.IsUpgrading;
        }

        public static void Load(ref TierTechComponent<Sim> tierTechComponent, TierTechSaveData saveData)
        {
            tierTechComponent.IsUpgrading = saveData.IsUpgrading;
        }
    }
}

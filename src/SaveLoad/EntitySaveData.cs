/*
 * Save records for an entity: blueprint ID, entity handle, save ID, position and orientation, tier
 * and upgrade state, and inventory values keyed by string, each holding a current and a maximum
 * value.
 */
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using System.Collections.Generic;

namespace Carbon.Simulation.SaveLoad
{
    public struct EntitySaveData
    {
        public Suid BlueprintID;
        public Entity<Sim> SelfEntity;
        public int SaveID;
        public Dictionary<string, InventorySaveData> EntityInventoryData;
        public LocationSaveData LocationData;
        public TierTechSaveData TierTechData;
    }

    public struct LocationSaveData
    {
        public Vector3 Position;
        public Orientation2 Orientation;
    }

    public struct InventorySaveData
    {
        public Real CurrentValue;
        public Real MaxValue;
    }

    public struct TierTechSaveData
    {
        public int TierLevel;
        public bool IsUpgrading;
    }
}

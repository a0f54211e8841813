/*
 * Defines an attribute object that lists the health and population inventories, commander techs
 * and unit inventories a checkpoint save should capture. It also defines the plain data structs
 * that hold saved state. A mission save maps string keys to campaign progress. Each campaign
 * progress holds a checkpoint name, per-mission string data and commander records. A commander
 * record holds entity data, save IDs, inventories keyed by string and tech IDs. Each struct's bool
 * constructor is what creates its collections.
 */
using System.Collections.Generic;
using Carbon.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation.SaveLoad
{
    /// <summary>
    /// use reference for attributes requried to save
    /// </summary>
    [AttributeType(allowDerivation: false)]
    public class CheckpointLookupAttributes : ObjectBase
    {
        /// <summary>
        /// Starts with empty references and empty collections, so none of the four properties is
        /// null on a new object.
        /// </summary>
        public CheckpointLookupAttributes()
        {
            HealthInventory = Reference.GetEmptyReference<InventoryAttributes>();
            PopulationInventory = Reference.GetEmptyReference<InventoryAttributes>();
            CommanderSaveTech = new Core.Collections.Collection<Reference<TechAttributes>>();
            UnitInventorySave = new Core.Collections.Collection<Reference<InventoryAttributes>>();
        }

        [RequiredReference]
        [Core.PropertyMetadata(
            description: "The health Inventory used to get the current inventory when save and load",
            category: "SaveLoad",
            displayName: "Health Inventory")
        ]
        public Reference<InventoryAttributes> HealthInventory { get; set; }

        [RequiredReference]
        [Core.PropertyMetadata(
            description: "The population Inventory used to get the current inventory when save and load",
            category: "SaveLoad",
            displayName: "Population Inventory")
        ]
        public Reference<InventoryAttributes> PopulationInventory { get; set; }

        [RequiredReference]
        [Core.PropertyMetadata(
            description: "The techAttributes that the commander need save",
            category: "SaveLoad",
            displayName: "TechsToSave")
        ]
        public Core.Collections.Collection<Reference<TechAttributes>> CommanderSaveTech { get; set; }

        [RequiredReference]
        [Core.PropertyMetadata
        (
            description: "Unit Inventory to Save",
            category: "Data",
            displayName: "Unit Inventory to Save"
        )]
        public Core.Collections.Collection<Reference<InventoryAttributes>> UnitInventorySave { get; set; }
    }

    /// <summary>
    /// CampaignProgress struct is used for cache the current all commanders Entity and Inventory and current tech
    /// after the struct cached to Command MissionSaveSystem,MissionSaveSystem will convert to Json and save to disk
    /// </summary>
    public struct CampaignProgressSaveData
    {
        /// <summary>
        /// Set to 1 by the constructor; a default-constructed struct leaves it at 0.
        /// </summary>
        public int VersionID;

        public string CheckPointName;

        public List<CommanderSaveData> CommandersData;

        public Dictionary<string, string> MissionSpecialData;

        /// <summary>
        /// Whatever isNewData is, this sets version 1 and creates empty collections. A struct made
        /// with default leaves its fields null.
        /// </summary>
        public CampaignProgressSaveData(bool isNewData)
        {
            VersionID = 1;
            CheckPointName = string.Empty;
            CommandersData = new List<CommanderSaveData>();
            MissionSpecialData = new Dictionary<string, string>();
        }
    }

    public struct CommanderSaveData
    {
        public int CommanderSaveID;

        public List<EntitySaveData> EntityDataList;

        public List<int> SaveIDList;

        /// <summary>
        /// Inventory records are keyed by string rather than by ID.
        /// </summary>
        public Dictionary<string, InventorySaveData> CommanderInventoryData;

        public List<Suid> TechIDList;

        /// <summary>
        /// Whatever isNewData is, this sets the save ID to 0 and creates all four collections
        /// empty.
        /// </summary>
        public CommanderSaveData(bool isNewData)
        {
            CommanderSaveID = 0;
            EntityDataList = new List<EntitySaveData>();
            SaveIDList = new List<int>();
            CommanderInventoryData = new Dictionary<string, InventorySaveData>();
            TechIDList = new List<Suid>();
        }
    }

    public struct MissionSaveData
    {
        public int VersionID;
        /// <summary>
        /// Campaign progress entries are keyed by string. The constructor creates this dictionary
        /// empty with version 1.
        /// </summary>
        public Dictionary<string, CampaignProgressSaveData> missionData;

        public MissionSaveData(bool isNewData)
        {
            VersionID = 1;
            missionData = new Dictionary<string, CampaignProgressSaveData>();
        }
    }
}

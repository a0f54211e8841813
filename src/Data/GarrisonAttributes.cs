/*
 * Configures an entity that holds other entities: a slot capacity, plus actions to run on load, on
 * unload, and for each occupant when the garrison is destroyed. The explicit IHostAttributes
 * members expose these settings to host code without serializing them. They pass capacity straight
 * through and return fixed values for the rest.
 */
using System;
using Carbon.Attributes;
using Carbon.Core;
using LitJson;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class GarrisonAttributes : EntityBlueprintElement, IHostAttributes
    {
        int m_Capacity;
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Capacity", "Garrison", "How many slots this garrison can hold.")]
        public int Capacity
        {
            get { return m_Capacity; }
            set { m_Capacity = value; }
        }

        Reference<ActionProviderBase> m_OnLoadAction;
        [PropertyMetadata(true, "On Load Action", "Action", "Action to execute on the host when it loads an entity")]
        public Reference<ActionProviderBase> OnLoadAction
        {
            get { return m_OnLoadAction;}
            set{m_OnLoadAction =  value;}
        }
        
        Reference<ActionProviderBase> m_OnUnloadAction;
        [PropertyMetadata(true, "On Unload Action", "Action", "Action to execute on the host when it unloads an entity")]
        public Reference<ActionProviderBase> OnUnloadAction
        {
            get { return m_OnUnloadAction; }
            set { m_OnUnloadAction = value;}
        }

        Reference<ActionProviderBase> m_DeathPenalty;
        [PropertyMetadata(true, "Death Penalty", "Action", 
            "Action to execute when unloading each occupant when the garrison is destroyed. The occupant is the principal of the action"
        )]
        public Reference<ActionProviderBase> DeathPenalty
        {
            get { return m_DeathPenalty; }
            set { m_DeathPenalty = value; }
        }

        /// <summary>
        /// LitJson's JsonIgnore keeps these explicit interface members out of JSON, so only the
        /// backing fields above are persisted.
        /// </summary>
        [JsonIgnore]
        [PropertyMetadata(false,"","","")]
        int IHostAttributes.HostCapacity {get {return Capacity;}}

        [JsonIgnore]
        [PropertyMetadata(false,"","","")]
        bool IHostAttributes.ClearAbilityOrderQueueOnLoad {get {return false;}}

        /// <summary>
        /// Always the invalid Suid, so a garrison reports no host identity through the interface.
        /// </summary>
        [JsonIgnore]
        [PropertyMetadata(false,"","","")]
        Suid IHostAttributes.HostSuid {get {return Suid.kInvalidSuidValue;}}

        /// <summary>
        /// Fixed at false, like ClearAbilityOrderQueueOnLoad above, whatever the data holds.
        /// </summary>
        [JsonIgnore]
        [PropertyMetadata(false, "", "", "")]
        bool IHostAttributes.ShowInUI { get { return false; } }
    }
}

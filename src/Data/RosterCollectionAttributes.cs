/*
 * Per-faction roster data: a faction reference, categories of roster slots with their items, and a
 * lobby visibility flag. After loading, OnLoad walks every category, slot and item and marks each
 * production ability and each upgrade ability as bound to the roster. It skips slots that set
 * IgnoreRosterBound. OnLoad only ever sets this flag to true and never clears it.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Editor;
using Carbon.Core.Editor.Validation;
using Carbon.Core.Pipeline;
using Carbon.Simulation;

namespace Carbon.Simulation.Data
{
    [AttributeType(RuntimeInstantiable = false)]
    [TechTreeSetting(Definition = "Stores user level custom property for factions.")]
    public sealed class RosterCollectionAttributes : ObjectBase, IPostProcessed
    {
        [PropertyMetadata(
            Name = "Faction", // The display name on the property panel
            Description = "The faction associated with the roster collection attributes")]
        [Reference(AttributeBinding = false, SortingPriority = 1)]
        public Reference<FactionAttributes> Faction { get; set; }


        [PropertyMetadata(
            Name = "Available roster", // The display name on the property panel
            Category = "Roster", // The category of the property on the property panel
            Description = "All roster items available for this faction")]
        public RosterItemCategoryAttributes[] AvailableRoster { get; set; }

        [PropertyMetadata(
            Name = "Hide In Lobby", // The display name on the property panel
            Description = "")]
        public bool HideInLobby { get; set; }

        /// <summary>
        /// AvailableRoster starts as an empty array, so OnLoad's outer loop runs zero times when no
        /// roster is given.
        /// </summary>
        public RosterCollectionAttributes()
        {
            Faction = new Reference<FactionAttributes>();
            AvailableRoster = Carbon.Core.Collections.EmptyArray<RosterItemCategoryAttributes>.Empty;
            HideInLobby = false;
        }

        void IPostProcessed.OnLoad(IAttributeDatabase attributeDB)
        {
            foreach (RosterItemCategoryAttributes category in AvailableRoster)
            {
                foreach (RosterSlotAttributes slotAttr in category.RosterSlots)
                {
                    // Slots flagged IgnoreRosterBound leave their items' abilities unmarked.
                    if (!slotAttr.IgnoreRosterBound)
                    {
                        foreach (Reference<RosterItemAttributes> itemAttrObj in slotAttr.Items)
                        {
                            // The implicit conversion turns the reference into the attributes
                            // object it points to.
                            RosterItemAttributes itemAttr = itemAttrObj;

                            // Items may have no production ability; a null ability is skipped.
                            AbilityAttributes ability = itemAttr.ProductionAbility;
                            if (ability != null)
                            {
                                ability.IsBoundToRoster = true;
                            }

                            // Each upgrade is cast to AbilityObjectBase and marked in the same way
                            // as the production ability.
                            foreach (Reference<AbilityObjectBase> upgradeAbilityObject in itemAttr.Upgrades)
                            {
                                ((AbilityObjectBase)upgradeAbilityObject).IsBoundToRoster = true;
                            }
                        }
                    }
                }
            }
        }
    }
}

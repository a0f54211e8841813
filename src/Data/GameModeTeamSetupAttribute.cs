/*
 * Holds a game mode's team setup data: the team configurations it may offer, the default one,
 * whether teams are flexible, and a preset of commander slot assets for UGC. The constructor fills
 * each reference with an empty reference and allocates the collection and the PresetSlots. A new
 * instance therefore has no null members of its own, though the nested ExtraSlots array stays
 * null.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Attributes;

namespace Carbon.Simulation.Data
{
    [AttributeType(false)]
    public class GameModeTeamSetupAttribute : ObjectBase
    {
        public GameModeTeamSetupAttribute()
        {
            PossibleConfigs = new Collection<Reference<TeamConfigurationAttributes>>();
            // An empty reference, not null, stands for "no configuration chosen yet", so readers
            // can test the reference instead of checking for null.
            DefaultConfig = Reference.GetEmptyReference<TeamConfigurationAttributes>();
            
            UgcCommanderSlotSetup = new PresetSlots();

            FlexibleTeams = false;
        }

        /// <summary>
        /// Groups the four fixed commander slots with an optional array of extra slots. Its
        /// constructor sets the four fixed slots to empty references but leaves ExtraSlots
        /// unassigned.
        /// </summary>
        public class PresetSlots
	    {
            public PresetSlots()
            {
                PlayerSlot = Reference.GetEmptyReference<SlotAttributes>();
                NpcSlot = Reference.GetEmptyReference<SlotAttributes>();
                CapturablesSlot = Reference.GetEmptyReference<SlotAttributes>();
                PowerupsSlot = Reference.GetEmptyReference<SlotAttributes>();
            }

            [PropertyMetadata(true, "Default Player Commander Slot", "Slots", "Slot asset used for players")]
            [RequiredReference]
            public Reference<SlotAttributes> PlayerSlot
            {
                set;
                get;
            }

            [PropertyMetadata(true, "NPC Commander Slot", "Slots", "Slot asset used for NPCs")]
            [RequiredReference]
            public Reference<SlotAttributes> NpcSlot
            {
                set;
                get;
            }

            [PropertyMetadata(true, "Capturables Commander Slot", "Slots", "Slot asset used for Capturables")]
            [RequiredReference]
            public Reference<SlotAttributes> CapturablesSlot
            {
                set;
                get;
            }

            [PropertyMetadata(true, "Power-ups Commander Slot", "Slots", "Slot asset used for PowerUps")]
            [RequiredReference]
            public Reference<SlotAttributes> PowerupsSlot
            {
                set;
                get;
            }

            /// <summary>
            /// Left null by the constructor, so any code that reads it must handle null. Unlike the
            /// four fixed slots, it carries no RequiredReference.
            /// </summary>
            [PropertyMetadata(true, "Extra Commander Slot", "Slots", "")]
            public Reference<SlotAttributes>[] ExtraSlots
	        {
		        set;
                get;
	        }
        }

        /// <summary>
        /// Starts as an empty collection rather than null, so it can be enumerated or appended to
        /// right after construction.
        /// </summary>
        [PropertyMetadata(true, "Possible Configurations", "Data", "")]
        public Collection<Reference<TeamConfigurationAttributes>> PossibleConfigs
        {
            set;
            get;
        }

        [PropertyMetadata(true, "Preset Slot Setup for UGC", "Data", "")]
        public PresetSlots UgcCommanderSlotSetup
        {
            set;
            get;
        }

        /// <summary>
        /// Held separately from PossibleConfigs; this class does not tie the default to any entry
        /// of that collection.
        /// </summary>
        [PropertyMetadata(true, "Default Configuration", "Data", "")]
        [RequiredReference]
        public Reference<TeamConfigurationAttributes> DefaultConfig
        {
            set;
            get;
        }

        /// <summary>
        /// The constructor sets this to false, so fixed team layouts apply unless the setup data
        /// turns it on.
        /// </summary>
        [PropertyMetadata(true, "Flexible Teams", "Team", "Allows players to have flexible team configuration (3v1, 2v3, 1v1v1, etc)")]
        public bool FlexibleTeams
        {
            set;
            get;
        }
    }
}

/*
 * Holds the data for one roster item: its display name, unlock level, portrait and slot icons, and
 * references to its faction, entity blueprint, production ability and upgrade abilities. Each
 * value sits in a private field behind a property. The PropertyMetadata on each property gives the
 * label, group and description shown for it. RosterSlotAttributes lists references to these items,
 * so one item can appear in several slots.
 */
namespace Carbon.Simulation.Data
{
    using Carbon.Attributes;
    using Carbon.Core;
    using System.Runtime.CompilerServices;

    [AttributeType]
    public sealed class RosterItemAttributes : ObjectBase
    {
        /// <summary>
        /// The size of a roster item's block, as the AI infrastructure processor checks it.
        /// </summary>
        public const int kSize = 8;

        /// <summary>
        /// The string and the upgrades array start as null and the level as 0. The RequiredString
        /// and RequiredReference marks on the properties are not checked anywhere in this class.
        /// </summary>
        private string displayName;
        private int requiredLevel;
        private StreamableAssetDescriptor portraitIcon;
        private StreamableAssetDescriptor slotIcon;
        private Reference<FactionAttributes> faction;
        private Reference<EntityBlueprint> blueprint;
        private Reference<AbilityAttributes> productionAbility;
        private Reference<AbilityObjectBase>[] upgrades;

        /// <summary>
        /// A plain public field with no backing property and no PropertyMetadata, so unlike the
        /// other members it carries no label, group or description.
        /// </summary>
        public Reference<ObjectBase> ProfileRosterItem;

        [RequiredString]
        [PropertyMetadata(true, "Display Name", "Roster", "Name to be displayed in the lobby")]
        public string DisplayName
        {
            // NoInlining keeps each accessor a real method call instead of letting the JIT copy
            // its body into callers; the same applies to every accessor below.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => displayName;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => displayName = value;
        }

        /// <summary>
        /// Any int is accepted here: no ValueRange bounds it, unlike MaxStacks in the status effect
        /// stacking settings.
        /// </summary>
        [PropertyMetadata(true, "Required Level", "Roster", "Level at which the unit unlocks")]
        public int RequiredLevel
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => requiredLevel;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => requiredLevel = value;
        }

        /// <summary>
        /// Both icons name the ui asset bundle subpath through StreamableAssetTypeProperty.
        /// </summary>
        [PropertyMetadata(true, "PortraitIcon", "InfoView", "The portrait icon for this element.")]
        [StreamableAssetTypeProperty(AssetBundleSubPath = "ui")]
        public StreamableAssetDescriptor PortraitIcon
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => portraitIcon;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => portraitIcon = value;
        }

        [PropertyMetadata(true, "TypeIcon", "SlotIcon", "The slot icon for this element.")]
        [StreamableAssetTypeProperty(AssetBundleSubPath = "ui")]
        public StreamableAssetDescriptor SlotIcon
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => slotIcon;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => slotIcon = value;
        }

        /// <summary>
        /// Faction
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Faction", "Roster", "The Faction to which this RosterItem belongs")]
        public Reference<FactionAttributes> Faction
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => faction;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => faction = value;
        }

        /// <summary>
        /// Blueprint
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Blueprint", "Roster", "The EntityBlueprint of this RosterItem")]
        public Reference<EntityBlueprint> Blueprint
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => blueprint;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => blueprint = value;
        }

        [PropertyMetadata(true, "ProductionAbility", "Roster", "The Ability that produces an Entity of the specified Blueprint type")]
        public Reference<AbilityAttributes> ProductionAbility
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => productionAbility;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => productionAbility = value;
        }

        /// <summary>
        /// Has no initializer, so it stays null until set; a reader must allow for a null array as
        /// well as an empty one.
        /// </summary>
        [PropertyMetadata(true, "Upgrades", "Roster", "The Abilities that result in Entities of the specified Blueprint type to be Upgraded.")]
        public Reference<AbilityObjectBase>[] Upgrades
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => upgrades;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => upgrades = value;
        }
    }
}

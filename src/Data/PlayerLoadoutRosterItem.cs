/*
 * One roster slot, identified by ItemID and ItemLevel and able to keep the roster-item attributes
 * or entity blueprint it was built from. Those two references are marked JsonIgnore. The
 * constructors accept attributes, a bare id or a blueprint, and a null source falls back to
 * Suid.kEmptyId. Equality uses only ID and level. As a result, an item built from an attributes
 * object equals one built from that object's id, as long as the levels match. Empty is (kEmptyId,
 * -1), set once in the static constructor.
 */
namespace Carbon.Simulation.Data
{
    using System.Runtime.CompilerServices;
    using Attributes;
    using Attributes.Graph;
    using Core;
    using LitJson;
    using System;

    using Core.Utility;

    /// <summary>Structure for encapsulating a roster item</summary>
    public struct PlayerLoadoutRosterItem : IEquatable<PlayerLoadoutRosterItem>
    {
        /// <summary>
        /// PlayerLoadoutRoster uses this value for blank commander and unit slots.
        /// </summary>
        public static PlayerLoadoutRosterItem Empty;

        [JsonIgnore( JsonIgnore.Ignored | JsonIgnore.ValueSerialized )]
        public RosterItemAttributes RosterItem;
        [JsonIgnore( JsonIgnore.Ignored | JsonIgnore.ValueSerialized )]
        public EntityBlueprint BlueprintItem;
        public Suid ItemID;
        public int ItemLevel;

        /// <summary>Constructor for PlayerLoadoutRosterItem class</summary>
        /// <param name="item">Roster item attributes</param>
        /// <param name="itemLevel">Level within a progression tree for the item</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PlayerLoadoutRosterItem( RosterItemAttributes item, int itemLevel )
        {
            this.RosterItem = item;
            this.BlueprintItem = null;
            // A null item gives kEmptyId, but the level is kept: (null, 3) is not equal to Empty
            // because 3 differs from -1.
            this.ItemID = item?.Id??Suid.kEmptyId;
            this.ItemLevel = itemLevel;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PlayerLoadoutRosterItem(RosterItemAttributes item)
        {
            this.RosterItem = item;
            this.BlueprintItem = null;
            this.ItemID = item?.Id??Suid.kEmptyId;
            // The level comes from RequiredLevel; with a null item it becomes -1, so new
            // PlayerLoadoutRosterItem(null) equals Empty.
            this.ItemLevel = item?.RequiredLevel??-1;
        }

        /// <summary>Constructor for PlayerLoadoutRosterItem class</summary>
        /// <param name="itemID">Entity blueprint as a Suid</param>
        /// <param name="itemLevel">Level within a progression tree for the item</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PlayerLoadoutRosterItem(Suid itemID, int itemLevel)
        {
            // Only the id is known; both object references stay null.
            this.RosterItem = null;
            this.BlueprintItem = null;
            this.ItemID = itemID;
            this.ItemLevel = itemLevel;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PlayerLoadoutRosterItem(EntityBlueprint item, int itemLevel)
        {
            // Keeps the blueprint only; RosterItem stays null even when the ids match.
            this.RosterItem = null;
            this.BlueprintItem = item;
            this.ItemID = item?.Id??Suid.kEmptyId;
            this.ItemLevel = itemLevel;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals( PlayerLoadoutRosterItem other )
        {
            // RosterItem and BlueprintItem are ignored, so two items from different sources are
            // equal if their id and level agree.
            return this.ItemID == other.ItemID && this.ItemLevel == other.ItemLevel;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        static PlayerLoadoutRosterItem()
        {
            // Uses the same id and level pair that the null-item constructor produces.
            Empty = new PlayerLoadoutRosterItem(Suid.kEmptyId, -1);
        }
    }
}

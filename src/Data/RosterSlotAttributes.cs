namespace Carbon.Simulation.Data
{
    using Carbon.Attributes;
    using Carbon.Core;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// One roster slot holding the items a player can choose between for it.
    /// </summary>
    [System.Serializable]
    public sealed class RosterSlotAttributes
    {
        /// <summary>
        /// Has no initializer, so Items stays null until it is assigned.
        /// </summary>
        private Reference<RosterItemAttributes>[] rosterItems;

        [PropertyMetadata(true, "Items", "Roster", "All the roster items for this slot")]
        public Reference<RosterItemAttributes>[] Items
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => rosterItems;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => rosterItems = value;
        }

        /// <summary>
        /// The items of a slot marked so are not bound to the roster when it loads.
        /// </summary>
        [PropertyMetadata(true, "Ignore Roster Bound", "Roster", "Whether the items of this slot stay usable outside the roster")]
        public bool IgnoreRosterBound { get; set; }
    }
}

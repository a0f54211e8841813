namespace Carbon.Simulation.Data
{
    using System.Runtime.CompilerServices;

    /// <summary>Structure for encapsulating the roster items</summary>
    public struct PlayerLoadoutRosterEntry
    {
        private string m_displayName;
        private PlayerLoadoutRoster m_loadout;

        /// <summary>Gets or sets the display name.</summary>
        /// <value>The display name.</value>
        public string DisplayName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_displayName; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_displayName = value; }
        }

        public PlayerLoadoutRoster Loadout
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_loadout; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_loadout = value; }
        }

        /// <summary>Create a PlayerLoadoutRosterEntry object</summary>
        /// <param name="loadout">The loadout roster of this entry</param>
        /// <param name="displayName">The name shown for this entry</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PlayerLoadoutRosterEntry(PlayerLoadoutRoster loadout, string displayName)
        {
            // The roster is stored by value, but its Units array is still shared with the caller.
            m_loadout = loadout;
            m_displayName = displayName;
        }

        /// <summary>Create a copy of the specified PlayerLoadoutRosterEntry object</summary>
        /// <param name="entry">Entry to copy</param>
        /// <returns>New PlayerLoadoutRosterEntry object containing copies of the entry specified</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PlayerLoadoutRosterEntry CreateFrom(PlayerLoadoutRosterEntry entry)
        {
            // Unlike PlayerLoadoutRoster.CreateFrom, this constructs from the same roster value,
            // so the copy and the source share one Units array.
            var playerLoadoutRosterEntry = new PlayerLoadoutRosterEntry(entry.m_loadout, entry.DisplayName);

            return playerLoadoutRosterEntry;
        }
    }
}

namespace Carbon.Simulation
{
    public static class DiplomacyStateExtensions
    {
        private const DiplomacyState kNamedStates = DiplomacyState.Friendly | DiplomacyState.Neutral | DiplomacyState.Hostile | DiplomacyState.Self;

        /// <summary>
        /// In range: All, or any combination of the named states (None included); a value with other
        /// bits set, for example from cast data, is not.
        /// </summary>
        public static bool IsValid(this DiplomacyState state)
        {
            return state == DiplomacyState.All || (state & ~kNamedStates) == 0;
        }
    }
}

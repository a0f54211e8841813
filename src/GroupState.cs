namespace Carbon.Simulation
{
    /// <summary>
    /// Holds one member's index within a group together with the group's size. Both values are
    /// fixed once constructed.
    /// </summary>
    public struct GroupState
    {
        public readonly int MemberIndex;
        public readonly int Size;

        /// <summary>
        /// No group: a member index no group hands out.
        /// </summary>
        public static readonly GroupState Invalid = new GroupState(-1, 0);

        public GroupState(int memberIndex, int size)
        {
            this.MemberIndex = memberIndex;
            this.Size = size;
        }
    }
}

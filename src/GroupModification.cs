namespace Carbon.Simulation
{
    public enum GroupModification
    {
        /// <summary>
        /// Whether an entity joins or leaves a group.
        /// </summary>
        Add,
        Remove,

        /// <summary>
        /// A new group is made; also the value a released event is reset to.
        /// </summary>
        CreateGroup
    }
}

using System;

namespace Carbon.Simulation
{
    /// <summary> Diplomacy is used for visual display but also for determining hostility behaviours towards a target. Diplomacy
    /// is determined by properties that are more permanent than the capabilities and personalities of individual units.
    /// Diplomacy should take into account team disposition and Hq attitude. Extends Flags to support multiple declarations. </summary>
    [Flags]
    public enum DiplomacyState
    {
        /// <summary>
        /// Flags; a target may match several states at once.
        /// </summary>
        None = 0,
        Friendly = 1 << 0,
        Neutral = 1 << 1,
        Hostile = 1 << 2,
        Self = 1 << 3,

        /// <summary>
        /// ~0 sets every bit, including bits that have no named member.
        /// </summary>
        All = ~0,
        /// <summary>
        /// Has the same value as Neutral, so Default and Neutral are indistinguishable at run time.
        /// </summary>
        Default = 1 << 1,
        /// <summary>
        /// A request to work the relation out again; never stored as a relation.
        /// </summary>
        TriggerRelationCheck = 1 << 4
    }
}

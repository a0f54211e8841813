namespace Carbon.Simulation
{
    /// <summary>
    /// One running chain of actions: an action, the entities it acts on and the commander it acts
    /// for, stepped each tick until it finishes or is terminated.
    /// </summary>
    public sealed class ActionThread
    {
        /// <summary>
        /// Names the thread that made something (an action state container), without holding the
        /// thread itself.
        /// </summary>
        public struct ThreadHandle
        {
        }
    }
}

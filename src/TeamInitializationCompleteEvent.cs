using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// Synchronous, data-free event signalling that team setup has finished.
    /// </summary>
    public class TeamInitializationCompleteEvent : SynchronousEvent<TeamInitializationCompleteEvent>
    {
        /// <summary>
        /// The team whose initialization completed; the event of the whole start names none.
        /// </summary>
        public Carbon.Core.Entities.Entity<Sim> Entity => default;

        public static TeamInitializationCompleteEvent GetEvent()
        {
            TeamInitializationCompleteEvent evt = GetPooledOrNew();

            return evt;
        }

        protected override void OnEventReleased()
        {
        }
    }
}

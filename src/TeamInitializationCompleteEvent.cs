using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// Synchronous, data-free event signalling that team setup has finished.
    /// </summary>
    public class TeamInitializationCompleteEvent : SynchronousEvent<TeamInitializationCompleteEvent>
    {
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

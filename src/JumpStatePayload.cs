using Carbon.Core.Events;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
    /// <summary>
    /// Bundles the data handed to a <see cref="JumpStateBase"/> while it processes a Jump.
    /// </summary>
    public struct JumpStatePayload
    {
        /// <summary>
        /// The <see cref="JumpComponent"/> of the jumping entity.
        /// </summary>
        public readonly JumpComponent JumpComponent;
        /// <summary>
        /// The broadcaster used to send Jump events.
        /// </summary>
        public readonly IEventBroadcaster EventBroadcaster;
        /// <summary>
        /// The pools reserving all jumping states.
        /// </summary>
        public readonly PoolManager JumpStatePools;
        /// <summary>
        /// The game attributes, including tags and affector assets.
        /// </summary>
        public readonly GameAttributes GameAttributes;

        /// <summary>
        /// Creates a new payload for a jump state.
        /// </summary>
        /// <param name="jumpComponent">The <see cref="JumpComponent"/> of the jumping entity.</param>
        /// <param name="eventBroadcaster">The broadcaster used to send Jump events.</param>
        /// <param name="jumpStatePools">The pools reserving all jumping states.</param>
        /// <param name="gameAttrs">The game attributes.</param>
        public JumpStatePayload(JumpComponent jumpComponent, IEventBroadcaster eventBroadcaster, PoolManager jumpStatePools, GameAttributes gameAttrs)
        {
            // All members are readonly, so a payload is fixed once built and is rebuilt each loop
            // pass by the processor.
            JumpComponent = jumpComponent;
            EventBroadcaster = eventBroadcaster;
            JumpStatePools = jumpStatePools;
            GameAttributes = gameAttrs;
        }
    }
}

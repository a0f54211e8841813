namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Core.Events.Systems;
    using Carbon.Core.Numerics.Q64;

    /// <summary>
    /// An event for requesting a construction.
    /// </summary>
    public sealed class EnqueueConstructionRequestEvent : SynchronousEvent<EnqueueConstructionRequestEvent>
    {
        private EnqueueConstructionRequest mRequest;

        /// <summary>
        /// The construction request to enqueue.
        /// </summary>
        public EnqueueConstructionRequest Request { [MethodImpl(MethodImplOptions.NoInlining)] get { return mRequest; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mRequest = value; } }

        /// <summary>
        /// Event factory method.
        /// </summary>
        /// <param name="constructionID">The construction ID.</param>
        /// <param name="constructor">The constructor.</param>
        /// <param name="blueprintToConstruct">The blueprint of the structure to construct.</param>
        /// <param name="position">The target position the structure should be built on.</param>
        /// <returns>The event.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EnqueueConstructionRequestEvent GetEvent(uint constructionID, Entity<Sim> constructor, EntityBlueprint blueprintToConstruct, Vector3 position)
        {
            EnqueueConstructionRequestEvent ev = Pool.GetEvent();
            ev.mRequest = new EnqueueConstructionRequest(constructionID, constructor, blueprintToConstruct, position);
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Release resets the request to its default struct, so its references are null.
            Request = new EnqueueConstructionRequest();
        }
    }
}

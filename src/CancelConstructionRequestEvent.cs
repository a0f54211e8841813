namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Core.Events.Systems;

    /// <summary>
    /// Enqueues a request to cancel a pending construct.
    /// </summary>
    public sealed class CancelConstructionRequestEvent : SynchronousEvent<CancelConstructionRequestEvent>
    {
        private CancelConstructionRequest mRequest;

        /// <summary>
        /// The cancel-construction request that will be enqueued to process the construction.
        /// </summary>
        public CancelConstructionRequest Request { [MethodImpl(MethodImplOptions.NoInlining)] get { return mRequest; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mRequest = value; } }

        /// <summary>
        /// Event factory method.
        /// </summary>
        /// <param name="constructor">The entity that wants to cancel a construction request.</param>
        /// <param name="entityInConstruction">The entity that the constructor is constructing or has constructed.</param>
        /// <returns>The event.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CancelConstructionRequestEvent GetEvent(Entity<Sim> constructor, Entity<Sim> entityInConstruction)
        {
            CancelConstructionRequestEvent ev = Pool.GetEvent();
            ev.Request = new CancelConstructionRequest(constructor, entityInConstruction);
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // The request is reset to its default so a released event holds no entity references.
            Request = new CancelConstructionRequest();
        }
    }
}

namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Core.Events.Systems;

    /// <summary>
    /// An entity wants to start a construction.
    /// </summary>
    public sealed class StartConstructionRequestEvent : SynchronousEvent<StartConstructionRequestEvent>
    {
        private Entity<Sim> mConstructor;

        /// <summary>
        /// The entity that wants to do the construction.
        /// </summary>
        public Entity<Sim> Constructor { [MethodImpl(MethodImplOptions.NoInlining)] get { return mConstructor; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mConstructor = value; } }

        /// <summary>
        /// Event factory method.
        /// </summary>
        /// <param name="constructor">Entity that wants to start construction.</param>
        /// <returns>The event.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static StartConstructionRequestEvent GetEvent(Entity<Sim> constructor)
        {
            StartConstructionRequestEvent ev = Pool.GetEvent();
            ev.mConstructor = constructor;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // This goes through the private setter, unlike GetEvent, with the same effect.
            Constructor = null;
        }
    }
}

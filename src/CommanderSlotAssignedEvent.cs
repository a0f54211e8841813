namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using Carbon.Core;
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Core.Events.Systems;
    using Carbon.Network;

    /// <summary>
    /// Event raised when a commander has been assigned a slot.
    /// </summary>
    public class CommanderSlotAssignedEvent : ExternalEvent<CommanderSlotAssignedEvent>
    {
        private Entity<Sim> mCommanderEntity;
        private int mSlotID;
        private NetworkPlayerID mNetworkID;

        /// <summary>
        /// The commander entity.
        /// </summary>
        public Entity<Sim> CommanderEntity { [MethodImpl(MethodImplOptions.NoInlining)] get { return mCommanderEntity; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mCommanderEntity = value; } }
        /// <summary>
        /// The assigned slot ID.
        /// </summary>
        public int SlotID { [MethodImpl(MethodImplOptions.NoInlining)] get { return mSlotID; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mSlotID = value; } }
        /// <summary>
        /// The network ID of the player.
        /// </summary>
        public NetworkPlayerID NetworkID { [MethodImpl(MethodImplOptions.NoInlining)] get { return mNetworkID; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mNetworkID = value; } }

        /// <summary>
        /// Creates a copy of this event.
        /// </summary>
        /// <returns>The copy.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CommanderSlotAssignedEvent Clone()
        {
            // Clone takes a new pooled instance and copies routing data before the payload,
            // matching the other external events.
            CommanderSlotAssignedEvent newEvent = CommanderSlotAssignedEvent.Pool.GetEvent();
            newEvent.CopyRoomMapEvent(this);
            newEvent.CommanderEntity = CommanderEntity;
            newEvent.SlotID = SlotID;
            newEvent.NetworkID = NetworkID;
            return newEvent;
        }

        /// <summary>
        /// Event factory method.
        /// </summary>
        /// <param name="commander">The commander entity.</param>
        /// <param name="slotID">The assigned slot ID.</param>
        /// <param name="networkID">The network ID of the player.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CommanderSlotAssignedEvent GetEvent(Entity<Sim> commander, int slotID, NetworkPlayerID networkID)
        {
            CommanderSlotAssignedEvent ev = Pool.GetEvent();
            ev.mCommanderEntity = commander;
            ev.mSlotID = slotID;
            ev.mNetworkID = networkID;
            return ev;
        }

        /// <summary>
        /// Release goes through Reset so that all fields return to their defaults in one place.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Reset();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Reset()
        {
            // The slot returns to 0 and the network ID to a default-constructed value, so a
            // released event never carries a live player identity.
            mCommanderEntity = null;
            mSlotID = 0;
            mNetworkID = new NetworkPlayerID();
        }
    }
}

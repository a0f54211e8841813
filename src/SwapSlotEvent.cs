/*
 * A pooled external event describing two commanders that trade player slots, with the two slot
 * numbers and a flag about visual-only commanders. Like the other report events, it is not synced
 * with replays. GetEvent fills in only the two commanders, so the caller must set the slots and
 * the flag afterwards.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public sealed class SwapSlotEvent : ExternalEvent<SwapSlotEvent>
    {
        public Entity<Sim> OldCommander
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mOldCommander; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mOldCommander = value; }
        }
        private Entity<Sim> mOldCommander;

        public Entity<Sim> NewCommander
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mNewCommander; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mNewCommander = value; }
        }
        private Entity<Sim> mNewCommander;

        /// <summary>
        /// The player slots whose commanders trade places; PlayerSlotManager swaps its control map by
        /// them.
        /// </summary>
        public int OldSlot;
        public int NewSlot;
        public bool HasVisualOnlyCommanders;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static SwapSlotEvent()
        {
            DoNotSyncWithReplays = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override SwapSlotEvent Clone()
        {
            // Clone copies all five fields, including the slot numbers and the flag that GetEvent
            // leaves untouched.
            SwapSlotEvent event2 = new SwapSlotEvent();
            event2.OldCommander = this.OldCommander;
            event2.NewCommander = this.NewCommander;
            event2.OldSlot = this.OldSlot;
            event2.NewSlot = this.NewSlot;
            event2.HasVisualOnlyCommanders = this.HasVisualOnlyCommanders;

            return event2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SwapSlotEvent GetEvent(Entity<Sim> oldCommander, Entity<Sim> newCommander)
        {
            SwapSlotEvent event2 = GetNextEvent();
            event2.OldCommander = oldCommander;
            event2.NewCommander = newCommander;

            return event2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Only the commanders are cleared here. OldSlot, NewSlot and HasVisualOnlyCommanders
            // keep their values on a pooled event until they are assigned again.
            this.OldCommander = null;
            this.NewCommander = null;
        }
    }
}

/*
 * Carries a copy of a set of weapon hit records in a pooled external event. GetEvent takes an
 * event from the base pool, empties its own collection and copies the caller's records into it.
 * Clone builds a second event the same way, and releasing the event empties the records.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public sealed class WeaponHitRecordsEvent : ExternalEvent<WeaponHitRecordsEvent>
    {
        public readonly Collection<WeaponHitEventRecord> Records = new Collection<WeaponHitEventRecord>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Emptying on release keeps a pooled event from carrying the last batch of records
            // when it is reused.
            Records.Clear();
            base.OnEventReleased();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static WeaponHitRecordsEvent GetEvent(Collection<WeaponHitEventRecord> records)
        {
            WeaponHitRecordsEvent ev = GetEvent();
            // The records are copied, so the caller's collection can be reused straight away.
            ev.Records.Clear();
            ev.Records.AddRange(records);
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override WeaponHitRecordsEvent Clone()
        {
            // Clone goes through GetEvent, so the copy holds its own collection filled from this
            // event's records.
            return GetEvent(Records);
        }
    }
}

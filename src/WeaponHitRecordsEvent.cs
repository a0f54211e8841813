using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Collections.Factories;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// Pooled event carrying a batch of weapon hit records.
    /// </summary>
    public sealed class WeaponHitRecordsEvent : ExternalEvent<WeaponHitRecordsEvent>
    {
        public readonly Collection<WeaponHitEventRecord> Records;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static WeaponHitRecordsEvent()
        {
            // Record collections use a small-size factory with cloning enabled, unlike HitEvent.
            CollectionFactory<WeaponHitEventRecord>.Create(
                ref sCollectionFactory, SizeKind.Small, CollectionCloneability.Enabled);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Records.ReleaseReservedAllocation();
            base.OnEventReleased();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static WeaponHitRecordsEvent GetEvent(Collection<WeaponHitEventRecord> records)
        {
            WeaponHitRecordsEvent ev;
            if (!GetEventFromPool(out ev))
            {
                ev = new WeaponHitRecordsEvent(records);
            }
            // Up to SizeKind.Small non-empty records set ReleaseAll on the shared factory;
            // otherwise None.
            sCollectionFactory.Directive = records.Length > 0 && records.Length <= SizeKind.Small
                ? CollectionDirective.ReleaseAll
                : CollectionDirective.None;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override WeaponHitRecordsEvent Clone()
        {
            return this.CloneTo(new WeaponHitRecordsEvent(Records));
        }
    }
}

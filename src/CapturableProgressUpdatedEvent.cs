/*
 * An external event carrying a capturable entity together with its progress before and after a
 * change, as Real values. GetEvent fills all three properties from its arguments, and Clone copies
 * them into another instance taken from the base class's GetEvent. OnEventReleased lets the base
 * class release first and then resets the entity to Entity<Sim>.Null and both progress values to
 * zero.
 */
namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using Carbon.Core;
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Core.Numerics.Q64;

    /// <summary>
    /// External event reporting a capturable's progress before and after a change.
    /// CapturableHelper.UpdateProgress raises it after storing the new value.
    /// </summary>
    public sealed class CapturableProgressUpdatedEvent : ExternalEvent<CapturableProgressUpdatedEvent>
    {
        #region methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        static CapturableProgressUpdatedEvent() { }

        public override CapturableProgressUpdatedEvent Clone()
        {
            // Clone copies the properties one by one, so any property added later must also be
            // copied here or clones will lose it.
            var clone = GetEvent();
            clone.CapturableEntity = CapturableEntity;
            clone.OldProgress = OldProgress;
            clone.NewProgress = NewProgress;
            return clone;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CapturableProgressUpdatedEvent GetEvent
        (
            Entity<Sim> capturableEntity,
            Real oldProgress,
            Real newProgress
        )
        {
            var ev = GetEvent();

            // The values are stored as given and nothing checks their order or range, so a drop in
            // progress shows as NewProgress below OldProgress.
            ev.CapturableEntity = capturableEntity;
            ev.OldProgress = oldProgress;
            ev.NewProgress = newProgress;

            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // The base class's release runs before this type's own properties are cleared.
            base.OnEventReleased();
            CapturableEntity = Entity<Sim>.Null;
            OldProgress = Real.Zero;
            NewProgress = Real.Zero;
        }
        #endregion // methods

        #region properties
        public Entity<Sim> CapturableEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public Real OldProgress { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public Real NewProgress { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        #endregion // properties
    }
}

/*
 * Carries a commander and whether an intel camera sequence begins or ends, as an external event.
 * GetEvent(commander, mode) takes an instance from the base GetEvent and sets both properties,
 * which have private setters. Clone goes through the same call and then copies the base event
 * parameters.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public sealed class IntelCameraSequenceEvent : ExternalEvent<IntelCameraSequenceEvent>
    {
        /// <summary>
        /// Begin is the first member, so it has value zero and is default(Sequence).
        /// </summary>
        public enum Sequence
        {
            Begin,
            End
        }

        public Core.Entities.Entity<Sim> Commander { 
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; 
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set; }

        public Sequence SequenceMode { 
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; 
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set; }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IntelCameraSequenceEvent Clone()
        {
            // Passing the current values back into GetEvent makes the clone a separate instance;
            // only the commander handle and the enum value carry over as payload.
            IntelCameraSequenceEvent clone = GetEvent(
                Commander,
                SequenceMode);
            clone.CopyBaseParametersFrom(this);
            return clone;
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IntelCameraSequenceEvent GetEvent(
            Core.Entities.Entity<Sim> commander,
            Sequence sequenceMode)
        {
            IntelCameraSequenceEvent ev = GetEvent();
            ev.Commander = commander;
            ev.SequenceMode = sequenceMode;
            return ev;
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
        }
    }
}

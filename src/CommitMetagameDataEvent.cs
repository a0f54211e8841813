/*
 * Carries a commander together with a serialized metagame string as an external event. The static
 * GetEvent(commander, data) takes an instance from the base GetEvent and fills both properties,
 * whose private setters keep handlers from changing them. Clone builds its copy through the same
 * call and then copies the base event parameters.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public sealed class CommitMetagameDataEvent : ExternalEvent<CommitMetagameDataEvent>
    {
        public Core.Entities.Entity<Sim> Commander { 
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; 
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set; }

        public string MetagameSerializedData { 
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; 
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set; }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CommitMetagameDataEvent Clone()
        {
            // A new property must be added both to GetEvent and to this call, or clones will lose
            // it; the string reference is shared, which is harmless since strings are immutable.
            CommitMetagameDataEvent clone = GetEvent(
                Commander,
                MetagameSerializedData);
            clone.CopyBaseParametersFrom(this);
            return clone;
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CommitMetagameDataEvent GetEvent(
            Core.Entities.Entity<Sim> commander,
            string metagameData)
        {
            CommitMetagameDataEvent ev = GetEvent();
            ev.Commander = commander;
            ev.MetagameSerializedData = metagameData;
            return ev;
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
        }
    }
}

/*
 * Defines an event that pairs a sim entity with a string ID and a choice to bind or unbind, all
 * readable but not settable by outside code.
 */
using Carbon.Core.Entities;
using Carbon.Core.Pipeline;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public sealed class SetDecBindingEvent : ExternalEvent<SetDecBindingEvent>
    {
        public enum BindMode
        {
            Bind,
            Unbind,
        }

        public Entity<Sim> Entity { get; private set; }
        public string SetDecID { get; private set; }
        public BindMode Binding { get; private set; }
    }
}

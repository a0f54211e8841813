/*
 * Declares an event that carries one flag for whether team colors are enabled.
 */
using Carbon.Core.Entities;
using Carbon.Core.Pipeline;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public sealed class ToggleTeamColorsEvent : ExternalEvent<ToggleTeamColorsEvent>
    {
        public bool TeamColorsEnabled { get; private set; }
    }
}

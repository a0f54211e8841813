/*
 * Data of an entity that hosts occupants: capacity, identity, UI visibility, and queue clearing on
 * load.
 */
using Carbon.Attributes;

namespace Carbon.Simulation
{
    public interface IHostAttributes
    {
        int HostCapacity { get; }
        bool ClearAbilityOrderQueueOnLoad { get; }
        Suid HostSuid { get; }
        bool ShowInUI { get; }
    }
}

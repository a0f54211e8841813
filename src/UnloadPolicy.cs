using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation
{
    public enum UnloadPolicy
    {
        None,           // No special effect on unload
        TeleportToHostPosition  // if unloaded, will be teleported to host position
    }
}

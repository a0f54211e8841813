/*
 * Who owns a tech: the entity, at zero, or the commander.
 */
using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation
{
    public enum TechOwner
    {
        Entity = 0,
        Commander = 1
    }
}

/*
 * Filter state for a tag; Required equals TagModificationType.Enable, which is one, and Excluded
 * is two.
 */
using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation
{
    public enum TagFilterState
    {
        Required = TagModificationType.Enable,
        Excluded = 2,
    }
}

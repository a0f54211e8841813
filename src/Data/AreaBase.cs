/*
 * Base for area attribute objects, each reporting its bounding circle radius as a Q64 Real and
 * whether it has any area.
 */
using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Map.Anchors;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public abstract class AreaBase : Carbon.Attributes.ObjectBase
    {
         public abstract Carbon.Core.Numerics.Q64.Real GetBoundingCircleRadius();
         public abstract bool HasArea();
    }
}

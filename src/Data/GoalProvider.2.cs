/*
 * Base for attribute objects that each supply a goal through GetGoal.
 */
using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Map.Anchors;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public abstract class GoalProvider : Carbon.Attributes.ObjectBase
    {
         public abstract GoalBase GetGoal();
    }
}

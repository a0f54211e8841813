/*
 * Goal provider whose GetGoal returns a new IdleGoal on each call.
 */
using Carbon.Attributes;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public class IdleWithDefaultTargeting : GoalProvider<IdleGoal>
    {
        public override GoalBase GetGoal()
            => new IdleGoal();
    }
}

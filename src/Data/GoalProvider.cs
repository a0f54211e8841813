/*
 * Generic base for goal providers that ties each provider to the goal type TGoal, which must
 * derive from GoalBase.
 */
using Carbon.Core;
using Carbon.Core.Utility;

using LitJson;

namespace Carbon.Simulation.Data
{
    public abstract class GoalProvider<TGoal> : GoalProvider where TGoal : GoalBase
    {
        #region Constructors

        protected GoalProvider()
        {
        }

        #endregion Constructors
    }
}

/*
 * Defines an action on a principal entity and an accessory entity that keeps a per-run State, and
 * sends each execution to a private Execute that gets only the state and the two entities. The
 * base class supplies the state through OnNewState and OnExecute, and State overrides the checksum
 * of ActionStateContainer.
 */
using Carbon.Core;
using Carbon.Core.Map;
using Carbon.Core.Collections;
using Carbon.Core.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Delegates;
using Carbon.Core.Map.Anchors;
using Carbon.Core.Memory;
using Carbon.Core.Numerics.Q64;

using System.Runtime.CompilerServices;

using Lidgren.Network;

using static Carbon.Core.Assertion;

using Carbon.Attributes;

using Carbon.Simulation.Data;
using Carbon.Simulation.Commands;
using Carbon.Simulation.ActionSystem;
using Carbon.Simulation.BehaviourTree;
using Carbon.Simulation.GoalSystem;

using Carbon.Network;
using Carbon.Core.AnimatorSystem;

namespace Carbon.Simulation
{
    /// <summary>
    /// The first type argument is the state type the base class passes to OnNewState and OnExecute;
    /// EntityAccessoryActionBase gives the accessory as an Entity&lt;Sim&gt;, where
    /// AccessoryActionBase gives a Target&lt;Sim&gt;.
    /// </summary>
    public sealed class FollowAction
        : EntityAccessoryActionBase<FollowAction.State, Data.FollowActionProvider>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override void OnNewState(State state)
        {
            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionResult OnExecute(State state, Entity<Sim> principal, Entity<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            // The context, dependencies and thread are not passed on, so Execute works only from
            // the state and the two entities.
            return Execute(state, principal, accessory);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ActionResult Execute(State state, Entity<Sim> entity, Entity<Sim> targetEntity)
        {
            return default(ActionResult);
        }

        public class State : ActionStateContainer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public State()
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override int GetChecksum()
            {
                return default(int);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            void OnGoalExiting(Entity<Sim> entity, GoalResult goalResult)
            {
            }
        }
    }
}

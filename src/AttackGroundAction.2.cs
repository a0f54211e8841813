/*
 * Defines an action on a principal entity and a target that keeps a per-run State object, and
 * sends each execution to a static Execute that also receives the game map from the action
 * dependencies. The base class supplies the state through OnNewState and OnExecute, and State
 * overrides the checksum of ActionStateContainer.
 */
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Collections;
using Carbon.Core.Map;
using Carbon.Core.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Delegates;
using Carbon.Core.Map.Anchors;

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
    /// The first type argument is the state type that the base class hands to OnNewState and
    /// OnExecute; the second is the data provider type.
    /// </summary>
    public sealed class AttackGroundAction : AccessoryActionBase<AttackGroundAction.State, Data.AttackGroundActionProvider>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override void OnNewState(State state)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override ActionResult OnExecute(State state, Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            // Only the state, principal, target and map reach Execute; the context, the other
            // dependencies and the thread stop here.
            return Execute(state, principal, accessory, dependencies.GameMap);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static ActionResult Execute(State state, Entity<Sim> goalOwner, Target<Sim> target, RTSGameMap rtsGameMap)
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

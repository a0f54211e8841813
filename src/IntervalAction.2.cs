/*
 * Defines an action on a principal entity whose State carries a template action, a duration, an
 * indefinite flag and an interval length. Each execution reads those State members and passes
 * them, with the state itself, the context, the dependencies and the thread, to a private static
 * Execute. The class also overrides OnNewState and OnReleaseStateContainer from its base.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Delegates;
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

namespace Carbon.Simulation
{
    public sealed partial class IntervalAction : PrincipalActionBase<IntervalAction.State, Data.IntervalActionProvider>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override void OnNewState(State state)
        {
            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override void OnReleaseStateContainer(State state)
        {
            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            // Execute takes the context by value, not by ref as OnExecute does, so a reassignment
            // of context inside Execute does not reach the caller.
            return Execute(principal, state.TemplateAction, state.Duration, state.IsIndefinite, state.IntervalLength, state, context, dependencies, thread);
        }

        /// <summary>
        /// The State goes in beside its own unpacked members, so Execute has both the values and
        /// their container.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ActionResult Execute(Entity<Sim> principal, ActionBase actionToExecute, Real duration,
            bool isIndefinite, Real intervalLength, State state, ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            return default(ActionResult);
        }

        
        public partial class State : ActionStateContainer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override int GetChecksum()
            {
                return default(int);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public State()
            {
            }
        }
    }
}

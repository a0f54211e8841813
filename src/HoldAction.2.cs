/*
 * Defines an action on a principal entity alone that keeps a per-run State, and sends each
 * execution to Execute with the state, the principal and the entity process from the dependencies.
 * State exposes a read-only IsInitialized flag and overrides the checksum of ActionStateContainer.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Delegates;
using Carbon.Core.Map.Anchors;
using Carbon.Core.Numerics.Q64;

using System.Runtime.CompilerServices;

using Lidgren.Network;

using static Carbon.Core.Assertion;

using Carbon.Simulation.Data;
using Carbon.Simulation.Commands;
using Carbon.Simulation.ActionSystem;
using Carbon.Simulation.BehaviourTree;
using Carbon.Simulation.GoalSystem;
using Carbon.Simulation.Tooling.Serialization;
using Carbon.Core.AnimatorSystem;

namespace Carbon.Simulation
{
    /// <summary>
    /// The state type argument ties the nested State to the base class, which hands it to
    /// OnNewState and OnExecute.
    /// </summary>
    public sealed class HoldAction : PrincipalActionBase<HoldAction.State, Data.HoldActionProvider>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override void OnNewState(State state)
        {
            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            return Execute(state, principal, dependencies.EntityProcess);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ActionResult Execute(State state, Entity<Sim> principal, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            return default(ActionResult);
        }
        
        public sealed class State : ActionStateContainer
        {
            /// <summary>
            /// IsInitialized has only a getter, so code outside State cannot set it through this
            /// property.
            /// </summary>
            public bool IsInitialized
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return default(bool);
                }
            }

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

/*
 * Defines an action on a principal entity and a target that keeps a per-run State. The class is
 * not sealed, so a subclass can override OnExecute but not OnNewState, which is sealed.
 * OnFirstExecute takes the jumping entity, its JumpComponent, the jump target and the entity
 * process, and State overrides the checksum of ActionStateContainer.
 */
using Carbon.Core;
using Carbon.Core.Map;
using Carbon.Core.Collections;
using Carbon.Core.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Delegates;
using Carbon.Core.Map.Anchors;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Extensions;

using System.Runtime.CompilerServices;

using Lidgren.Network;

using static Carbon.Core.Assertion;

using Carbon.Attributes;

using Carbon.Simulation.Data;
using Carbon.Simulation.Commands;
using Carbon.Simulation.ActionSystem;
using Carbon.Simulation.BehaviourTree;
using Carbon.Simulation.GoalSystem;
using Carbon.Simulation.Extensions;

namespace Carbon.Simulation
{
    public class JumpAction
        : AccessoryActionBase<JumpAction.State, Data.JumpActionProvider>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override void OnNewState(State state)
        {
            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionResult OnExecute(State state, Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            return default(ActionResult);
        }

        /// <summary>
        /// With no access modifier, OnFirstExecute is private to JumpAction and cannot be reached
        /// or overridden from a subclass.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        ActionResult OnFirstExecute(State state, Entity<Sim> jumpingEntity, JumpComponent jumpComponent, Target<Sim> jumpTarget, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            return default(ActionResult);
        }

        public class State : ActionStateContainer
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

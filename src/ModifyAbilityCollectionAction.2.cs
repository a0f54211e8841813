/*
 * Defines an action on a principal entity that keeps a per-run State and also implements
 * IUndoAction, so the same class both runs its change and carries an undo entry point. It
 * overrides OnNewState and OnReleaseStateContainer along with OnExecute.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Delegates;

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
    public sealed class ModifyAbilityCollectionAction : PrincipalActionBase<ModifyAbilityCollectionAction.State, Data.ModifyAbilityCollectionActionProvider>, IUndoAction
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
            return default(ActionResult);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUndoAction.Undo(ActionStateContainer state)
        {
            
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

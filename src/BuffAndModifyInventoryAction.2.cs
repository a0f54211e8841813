/*
 * Defines an action that runs on a principal entity alone, with no per-run state, and passes the
 * principal, the provider data from the schema and the entity process from the dependencies to
 * Execute. Because Execute is public and static, it can be called with an inventory owner and
 * provider data without an action instance or the action system's context and thread.
 */
using Carbon.Core;
using Carbon.Core.Collections;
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
    public sealed class BuffAndModifyInventoryAction : PrincipalActionBase<Data.BuffAndModifyInventoryActionProvider>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            return Execute(principal, Schema.Data, dependencies.EntityProcess);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ActionResult Execute(Entity<Sim> inventoryOwner, Data.BuffAndModifyInventoryActionProvider actionProvider, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            return default(ActionResult);
        }
    }
}

/*
 * Runs the attach step for a principal entity and an accessory entity, as one part of a partial
 * AttachAction class whose other part holds the shared Execute. OnExecute takes the creation
 * manager from the action dependencies and the attach option from the provider's schema data.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Delegates;
using Carbon.Core.Map.Anchors;
using Carbon.Core.Memory;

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
using Carbon.Simulation.Tooling.Serialization;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.AnimatorSystem;

namespace Carbon.Simulation
{
    public sealed partial class AttachAction : EntityAccessoryActionBase<Data.AttachActionProvider>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionResult OnExecute(Entity<Sim> principal, Entity<Sim> accessoryEntity, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            // The last argument is fixed to true here, and the context and thread do not reach
            // Execute.
            return Execute(dependencies.CreationManager, principal, accessoryEntity, Schema.Data.AttachOption, true);
        }
    }
}

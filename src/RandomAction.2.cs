/*
 * Runs one action chosen from the provider's list, picking it from the current simulation tick
 * rather than from a random generator. The same tick therefore always picks the same entry.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Execute a single action on the target entity from a collection 
    /// of predefined actions defined within the blueprint.
    /// </summary>
    public sealed class RandomAction : PrincipalActionBase<RandomActionProvider>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            return Execute(provider.RandomActions, principal, context.Commander(), context.Fork(ForkConfiguration.R), dependencies);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ActionResult Execute(Reference<ActionProviderBase>[] randomActions, Entity<Sim> principal, Entity<Sim> executingCommander, ActionContext context, ActionDependencies dependencies)
        {
            // An empty list fails, which also keeps the modulo below from dividing by zero.
            if (randomActions.Length is 0)
                return ActionResult.Fail;

            var time = context.SimContext.Service<Time>();
            // Example: at raw tick 10 with 3 actions, the index is 10 % 3 = 1, so the second
            // action runs.
            var i = time.Tick.Raw % randomActions.Length;

            return randomActions[i].reference.Execute(principal, ForkConfiguration.R, ref context, dependencies);
        }
    }
}

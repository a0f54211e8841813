/*
 * Adds the accessory step to the principal action chain. Each sealed OnExecute here receives the
 * principal that PrincipalActionBase took from thread.Entity, reads the thread's Accessory, and
 * forwards both to a new abstract overload. The first class serves actions with pooled per-thread
 * state and the second serves stateless ones. Subclasses implement only the accessory overload.
 */
#region Using Directives

using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;

#endregion

namespace Carbon.Simulation
{
    /// <summary>
    /// Action executed by one entity on a single accessory target.
    /// </summary>
    /// <typeparam name="TState">Type of the action state this action uses.</typeparam>
    public abstract class AccessoryActionBase<TState, TActionProvider>
        : PrincipalActionBase<TState, TActionProvider>
        where TState : ActionStateContainer, new()
        where TActionProvider : ActionProviderBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override ActionResult OnExecute(TState state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            // The accessory is read from the thread on each run, so each execution uses the target
            // the thread holds at that moment.
            var accessory = thread.Accessory;
            return OnExecute(state, principal, accessory, ref context, dependencies, thread);
        }

        /// <summary>
        /// Derived actions implement this overload, and EntityAccessoryActionBase seals it again to
        /// turn the target into an entity.
        /// </summary>
        protected abstract ActionResult OnExecute(TState state, Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread);
    }

    /// <summary>
    /// Stateless action executed by one entity on a single accessory target.
    /// </summary>
    public abstract class AccessoryActionBase<TActionProvider>
        : PrincipalActionBase<TActionProvider>
        where TActionProvider : ActionProviderBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            // This is the same forwarding as in the stateful variant, without a state argument.
            var accessory = thread.Accessory;
            return OnExecute(principal, accessory, ref context, dependencies, thread);
        }

        protected abstract ActionResult OnExecute(Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread);
    }
}

/*
 * Narrows the accessory step to entity targets. Each sealed override converts the accessory Target
 * with ToEntityTarget and forwards it, with the principal, to an abstract overload that takes an
 * Entity. The first class serves actions with pooled state and the second stateless ones. Both
 * require an EntityAccessoryActionProviderBase provider.
 */
#region Using Directives

using Carbon.Core;
using Carbon.Core.Entities;
using System.Runtime.CompilerServices;

#endregion

namespace Carbon.Simulation
{
    /// <summary>
    /// Subclasses implement only the Entity overload, because the Target overload is sealed here.
    /// </summary>
    public abstract class EntityAccessoryActionBase<TState, TActionProvider> : AccessoryActionBase<TState, TActionProvider>
        where TState : ActionStateContainer, new()
        where TActionProvider : EntityAccessoryActionProviderBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override ActionResult OnExecute(TState state, Entity<Sim> principal, Target<Sim> accessory, ref ActionContext actionContext, ActionDependencies dependencies, ActionThread thread)
        {
            // The conversion runs on every execution, and the derived action receives whatever
            // ToEntityTarget returns, so derived actions such as HarvestAction check the entity
            // themselves.
            var entityTarget = accessory.ToEntityTarget();
            return OnExecute(state, principal, entityTarget, ref actionContext, dependencies, thread);
        }

        protected abstract ActionResult OnExecute(TState state, Entity<Sim> principal, Entity<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread);
    }

    public abstract class EntityAccessoryActionBase<TActionProvider> : AccessoryActionBase<TActionProvider>
        where TActionProvider : EntityAccessoryActionProviderBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override ActionResult OnExecute(Entity<Sim> principal, Target<Sim> accessory, ref ActionContext actionContext, ActionDependencies dependencies, ActionThread thread)
        {
            var entityTarget = accessory.ToEntityTarget();
            return OnExecute(principal, entityTarget, ref actionContext, dependencies, thread);
        }

        protected abstract ActionResult OnExecute(Entity<Sim> principal, Entity<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread);
    }
}

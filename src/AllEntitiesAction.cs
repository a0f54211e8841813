using System;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class AllEntitiesAction : PrincipalActionBase<AllEntitiesActionProvider>
    {
	    public AllEntitiesAction( AllEntitiesActionProvider actionProvider ) : base( actionProvider ) { }
	 
	    protected sealed override ActionResult OnExecute( Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread )
	    {
		    return Execute( principal, context, mActionProvider.ActionToExecute, mActionProvider.FilterRequirement, dependencies, thread );
	    }

	    /// <summary>
	    /// Goes through all entities, and for each one that passes the filter requirement
	    /// posts a request to enqueue the action for the executing commander
	    /// </summary>
	    public static ActionResult Execute(Entity<Sim> principal, ActionContext context, ActionProviderBase actionToExecute, RequirementBase filterRequirement, ActionDependencies dependencies, ActionThread thread)
	    {
		    // The query covers every entity in the system, including the principal, so it can be
		    // enqueued as well if it passes the filter.
		    EntityQuery<Sim> entitiesToAffect = dependencies.EntityProcess.EntitySystem.Query();
		    foreach( Entity<Sim> filteredEntity in entitiesToAffect )
		    {
			    FilterEntityAndExecute( principal, context, filteredEntity, actionToExecute, filterRequirement, dependencies, thread );
		    }

		    // This always succeeds, even when no entity passes the filter.
		    return ActionResult.Success;
	    }

		/// <summary>
		/// With no filter requirement every entity passes.
		/// </summary>
		private static void FilterEntityAndExecute( Entity<Sim> principal, ActionContext actionContext, Entity<Sim> filteredEntity, ActionProviderBase action, RequirementBase filterRequirement, ActionDependencies dependencies, ActionThread thread )
		{
			bool isFiltered = true;
			if ( filterRequirement != null )
			{
				// Add the commander the ability is being executed by into the context object scratch pad
				// to allow requirements like PlayerOwnedEntityRequirement to function the same way as it
				// would when using the requirement to determine an ability's usability
				dependencies.RequirementValidator.GetContextObjectScratchpad().Add( thread.ExecutingCommander );
			
				RequirementContext<Sim> context = new RequirementContext<Sim>( filteredEntity, thread.ExecutingCommander ); 
				isFiltered = RequirementHelper<Sim>.CheckRequirements( dependencies.RequirementValidator, context, filterRequirement, true );
			}
			
			if ( isFiltered )
			{
				// The action is enqueued by event, not run here, so it runs later on each entity
				// and is removed when its collection completes.
				dependencies.EntityProcess.Post( EnqueueActionEvent.GetEvent(action.Action, 
					principal, 
					thread.ExecutingCommander, 
					filteredEntity, 
					ActionCollectionCompletionEventType.RemoveComponent, 
					actionContext.Accessory) );
			}
		}
    }
}

/*
 * Asks the simulation to cancel construction of an entity by posting a cancel request event. Both
 * the action and its static Execute report success without checking the entity.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class CancelConstructionAction : PrincipalActionBase<CancelConstructionActionProvider>
    {
	    public CancelConstructionAction( CancelConstructionActionProvider actionProvider ) : base( actionProvider ) { }

	    protected sealed override ActionResult OnExecute( Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread )
	    {
		    // The principal is the entity under construction; the context and thread are not used.
		    return Execute( principal, dependencies.EntityProcess );
	    }

	    public static ActionResult Execute( Entity<Sim> entityInConstruction, EntityProcess<Sim, SimCreationPayload> entityProcess )
	    {
		    // The first event argument is Entity<Sim>.None and the second is the entity being
		    // built.
		    entityProcess.Post( CancelConstructionRequestEvent.GetEvent( Entity<Sim>.None, entityInConstruction ) );

		    return ActionResult.Success;
	    }
    }
}

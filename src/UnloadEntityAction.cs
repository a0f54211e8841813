/*
 * Accessory action in which the principal is the host and the accessory is the occupant, the
 * reverse of the self-load action's order. After checking both entities' garrison attributes, it
 * posts an unload request for the pair.
 */
using Carbon.Assets;
using Carbon.Attributes;
using Carbon.Audio;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pipeline;
using Carbon.Simulation.Data;
using Phases = Carbon.Core.Pipeline.FixedUpdateGroup.SimulationPhases;
using Systems = Carbon.Core.Pipeline.FixedUpdateGroup.SimulationSystems;

namespace Carbon.Simulation
{
	public sealed class UnloadEntityAction : EntityAccessoryActionBase<UnloadEntityActionProvider>
	{
		public UnloadEntityAction(UnloadEntityActionProvider actionProvider) : base(actionProvider, false)
		{ }

		protected override ActionResult OnExecute(Entity<Sim> principal, Entity<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			return Execute(principal, accessory, dependencies.EntityProcess);
		}

		public static ActionResult Execute(Entity<Sim> hostEntity, Entity<Sim> occupantEntity, IEventBroadcaster eventBroadcaster)
		{
			var garrisonData = hostEntity.GetBuffedElement<GarrisonAttributes, Sim>();
			if (garrisonData == null)
			{
				return ActionResult.Failure;
			}

			// The occupant attributes serve only as a precondition here; unlike in the self-load
			// request, they are not passed in the event.
			var occupantData = occupantEntity.GetBuffedElement<GarrisonOccupantAttributes, Sim>();
			if (occupantData == null)
			{
				return ActionResult.Failure;
			}

			// Success only means the request was posted.
			eventBroadcaster.Post(UnloadEntityRequestEvent.GetEvent(hostEntity, occupantEntity));
			return ActionResult.Success;
		}
	}
}

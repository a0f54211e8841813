/*
 * Accessory action in which the principal is the occupant and the accessory is the host. It checks
 * that the host has garrison attributes and the occupant has occupant attributes, then posts a
 * self-load request that carries the occupant data.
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
	public sealed class RequestSelfLoadAction : EntityAccessoryActionBase<RequestSelfLoadActionProvider>
	{
		public RequestSelfLoadAction(RequestSelfLoadActionProvider actionProvider) : base(actionProvider, false)
		{ }

		protected override ActionResult OnExecute(Entity<Sim> principal, Entity<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			return Execute(principal, accessory, dependencies.EntityProcess);
		}

		public static ActionResult Execute(Entity<Sim> occupantEntity, Entity<Sim> hostEntity, IEventBroadcaster eventBroadcaster)
		{
			// If either set of attributes is missing, the action fails before any event is posted.
			var garrisonData = hostEntity.GetBuffedElement<GarrisonAttributes, Sim>();
			if (garrisonData == null)
			{
				return ActionResult.Failure;
			}

			var occupantData = occupantEntity.GetBuffedElement<GarrisonOccupantAttributes, Sim>();
			if (occupantData == null)
			{
				return ActionResult.Failure;
			}

			eventBroadcaster.Post(SelfLoadRequestEvent.GetEvent(occupantEntity, hostEntity, occupantData));
			// Success reports that the request was posted, not that loading took place.
			return ActionResult.Success;
		}
	}
}

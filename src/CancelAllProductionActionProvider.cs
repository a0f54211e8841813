/*
 * Attribute-typed provider whose CreateAction builds a new cancel-all-production action, passing
 * null, on every call.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.BehaviourTrees.Nodes;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Utility;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	[AttributeType]
	public sealed partial class CancelAllProductionActionProvider : ActionProviderBase
	{
		protected override ActionBase CreateAction()
		{
			return new CancelAllProductionAction(null);
		}
	}
}

using System;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
	public sealed partial class HarvestReporter : Reporter<HarvestReporter>
	{
		private const int kExpectedResourceNodeCount    = 20;
		private const int kExpectedDropOffsPerCommanderCount = 2; //Hopefully that is enough, this should already track multiple DropOffs per commander

		public readonly Collection<Entity<Sim>> AllResourceNodes;

		public readonly System.Collections.Generic.Dictionary<Entity<Sim>, Collection<Entity<Sim>>> DropOffsPerCommander;

		public void RegisterCommander( Entity<Sim> commander )
		{
			Guard.IsValid( commander );
			// Registering a commander again replaces its drop-off list with an empty one.
			DropOffsPerCommander[ commander ] = Collection<Entity<Sim>>.Create( "" );
		}

		public void AddDropOffEntity( Entity<Sim> commander, Entity<Sim> dropOff, IEventBroadcaster eventBroadcaster )
		{
			// The commander must be registered first, or the dictionary lookup throws.
			DropOffsPerCommander[ commander ].Add( dropOff );

			UpdateResourceNodesForDropOff( dropOff, eventBroadcaster );
		}

		public void AddResourceNodeEntity( Entity<Sim> resourceNode, IEventBroadcaster eventBroadcaster )
		{
			AllResourceNodes.Add( resourceNode );
			UpdateClosestDropOffForResourceNode( resourceNode, eventBroadcaster );
		}

		public void RemoveDropOffEntity( Entity<Sim> commander, Entity<Sim> dropOff, IEventBroadcaster eventBroadcaster )
		{
			DropOffsPerCommander[ commander ].Remove( dropOff );

			// Only the resource nodes whose closest drop-off was the removed one are recalculated.
			foreach( Entity<Sim> resource in AllResourceNodes )
			{
				var dropOffIdToCheck = resource.Get<ResourceReporterInfo>().ClosestDropOffID;

				if( dropOff.GuidComponent.IGuid == dropOffIdToCheck.Guid )
					UpdateClosestDropOffForResourceNode( resource, eventBroadcaster );
			}
		}

		public void RemoveResourceNodeEntity( Entity<Sim> resourceNode )
		{
			AllResourceNodes.Remove( resourceNode );
		}

		private void UpdateResourceNodesForDropOff( Entity<Sim> dropOffCandidate, IEventBroadcaster eventBroadcaster )
		{
			foreach( Entity<Sim> resource in AllResourceNodes )
			{
				ref var currentClosestDropOffData = ref resource.Get<ResourceReporterInfo>();
				var currentClosestDropOffId       = currentClosestDropOffData.ClosestDropOffID;

				// The stored closest ID is a drop-off, so it is resolved to the drop-off entity
				// here despite the variable name.
				Entity<Sim> commander = currentClosestDropOffId.IsValid ? mGameAttributes.HandleGuidRegistry.ResolveEntity<Sim>( currentClosestDropOffId.Guid ) : null;

				// The new candidate is compared against the current one unless the current
				// drop-off already points back at this node, in which case every drop-off is
				// rechecked.
				if( ( currentClosestDropOffId.IsValid == false )
				    ||
				    (
					    ( currentClosestDropOffId.IsValid )
					    && ( commander.Get<DropOffReporterData>().ClosestResourceID != resource.GuidComponent.IGuid )
					)
				)
				{
					clCheckNewDropOffCandidateAgainstCurrent
						( dropOffCandidate, ref currentClosestDropOffData, resource, eventBroadcaster );
				}
				else
				{
					clCheckAllDropOffsForClosest( ref currentClosestDropOffData, resource, eventBroadcaster );
				}
			}
		}

		private void UpdateAllClosestDropOff( IEventBroadcaster eventBroadcaster )
		{
			foreach( Entity<Sim> resource in AllResourceNodes )
			{
				UpdateClosestDropOffForResourceNode( resource, eventBroadcaster );
			}
		}

		private void UpdateClosestDropOffForResourceNode( Entity<Sim> resourceNode, IEventBroadcaster eventBroadcaster )
		{
			ref var resourceNodeClosestDropOffInfo = ref resourceNode.Get<ResourceReporterInfo>();
			// The closest data is reset before the full scan, so a node with no drop-offs ends up
			// Invalid.
			resourceNodeClosestDropOffInfo.ClosestDropOffID = Identification.Invalid;
			resourceNodeClosestDropOffInfo.ClosestDropOffCost = default;
			resourceNodeClosestDropOffInfo.ResourceMiningCost = default;

			clCheckAllDropOffsForClosest( ref resourceNodeClosestDropOffInfo, resourceNode, eventBroadcaster );
		}
	}
}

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

		/// <summary>
		/// The interval each harvester works at, as its processor last reported it.
		/// </summary>
		public readonly System.Collections.Generic.Dictionary<Entity<Sim>, Core.Numerics.Q64.Real> JobIntervals;

		private Core.Name mComponentLabel;
		private Core.Name mEntityLabel;
		private Action<Entity<Sim>, IConsistencyRecord> mProcessDelegate;
		private ConsistencyLevel mConsistencyLevel;

		public HarvestReporter()
		{
			AllResourceNodes = new Collection<Entity<Sim>>( kExpectedResourceNodeCount );
			DropOffsPerCommander = new System.Collections.Generic.Dictionary<Entity<Sim>, Collection<Entity<Sim>>>();
			JobIntervals = new System.Collections.Generic.Dictionary<Entity<Sim>, Core.Numerics.Q64.Real>();
		}

		/// <summary>
		/// Names what the processor reports with: the labels of the harvester and its component, the
		/// harvester's tick and how strictly its reports take part in the consistency checks.
		/// </summary>
		public void Configure( Core.Name componentLabel, Action<Entity<Sim>, IConsistencyRecord> processDelegate, Core.Name entityLabel, ConsistencyLevel consistencyLevel )
		{
			mComponentLabel = componentLabel;
			mProcessDelegate = processDelegate;
			mEntityLabel = entityLabel;
			mConsistencyLevel = consistencyLevel;
		}

		/// <summary>
		/// A harvester's job this tick: the interval it works at (harvesting a node, or carrying).
		/// </summary>
		public void ReportJob( Entity<Sim> harvester, Core.Numerics.Q64.Real interval )
		{
			JobIntervals[ harvester ] = interval;
		}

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
			dropOff.GetOrAdd<DropOffReporterData>();

			UpdateResourceNodesForDropOff( dropOff, eventBroadcaster );
		}

		public void AddResourceNodeEntity( Entity<Sim> resourceNode, IEventBroadcaster eventBroadcaster )
		{
			AllResourceNodes.Add( resourceNode );
			resourceNode.GetOrAdd<ResourceReporterInfo>();
			UpdateClosestDropOffForResourceNode( resourceNode, eventBroadcaster );
		}

		public void RemoveDropOffEntity( Entity<Sim> commander, Entity<Sim> dropOff, IEventBroadcaster eventBroadcaster )
		{
			DropOffsPerCommander[ commander ].Remove( dropOff );

			// Only the resource nodes whose closest drop-off was the removed one are recalculated.
			foreach( Entity<Sim> resource in AllResourceNodes )
			{
				var dropOffIdToCheck = resource.Get<ResourceReporterInfo>().ClosestDropOffID;

				if( dropOff == dropOffIdToCheck )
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
				var currentClosestDropOffData = resource.Get<ResourceReporterInfo>();
				var currentClosestDropOffId       = currentClosestDropOffData.ClosestDropOffID;

				// The stored closest ID is a drop-off, so it is resolved to the drop-off entity
				// here despite the variable name.
				Entity<Sim> commander = currentClosestDropOffId;

				// The new candidate is compared against the current one unless the current
				// drop-off already points back at this node, in which case every drop-off is
				// rechecked.
				if( ( currentClosestDropOffId.IsValid == false )
				    ||
				    (
					    ( currentClosestDropOffId.IsValid )
					    && ( commander.Get<DropOffReporterData>().ClosestResourceID != resource )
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
			var resourceNodeClosestDropOffInfo = resourceNode.Get<ResourceReporterInfo>();
			// The closest data is reset before the full scan, so a node with no drop-offs ends up
			// Invalid.
			resourceNodeClosestDropOffInfo.ClosestDropOffID = Entity<Sim>.Invalid;
			resourceNodeClosestDropOffInfo.ClosestDropOffCost = default;
			resourceNodeClosestDropOffInfo.ResourceMiningCost = default;

			clCheckAllDropOffsForClosest( ref resourceNodeClosestDropOffInfo, resourceNode, eventBroadcaster );
		}

		/// <summary>
		/// The candidate becomes the node's closest drop-off when the node has none or the
		/// candidate is nearer than the one it has.
		/// </summary>
		private void clCheckNewDropOffCandidateAgainstCurrent( Entity<Sim> dropOffCandidate, ref ResourceReporterInfo info, Entity<Sim> resourceNode, IEventBroadcaster eventBroadcaster )
		{
			if( !dropOffCandidate.Has<PositionComponent>() || !resourceNode.Has<PositionComponent>() )
				return;

			var cost = ( PositionComponent.GetPosition2( dropOffCandidate ) - PositionComponent.GetPosition2( resourceNode ) ).SqrMagnitude;
			if( info.ClosestDropOffID.IsValid && cost >= info.ClosestDropOffCost )
				return;

			SetClosestDropOff( info, resourceNode, dropOffCandidate, cost, eventBroadcaster );
		}

		/// <summary>
		/// Looks through the drop-offs of every commander for the one nearest the node (the first
		/// found of equally near ones).
		/// </summary>
		private void clCheckAllDropOffsForClosest( ref ResourceReporterInfo info, Entity<Sim> resourceNode, IEventBroadcaster eventBroadcaster )
		{
			if( !resourceNode.Has<PositionComponent>() )
				return;

			Entity<Sim> closest = info.ClosestDropOffID;
			var closestCost = info.ClosestDropOffCost;
			foreach( Collection<Entity<Sim>> dropOffs in DropOffsPerCommander.Values )
			{
				foreach( Entity<Sim> dropOff in dropOffs )
				{
					if( !dropOff.IsValid || !dropOff.Has<PositionComponent>() )
						continue;

					var cost = ( PositionComponent.GetPosition2( dropOff ) - PositionComponent.GetPosition2( resourceNode ) ).SqrMagnitude;
					if( closest.IsValid && cost >= closestCost )
						continue;

					closest = dropOff;
					closestCost = cost;
				}
			}

			SetClosestDropOff( info, resourceNode, closest, closestCost, eventBroadcaster );
		}

		/// <summary>
		/// The node and the drop-off learn of each other, and a change of the node's closest
		/// drop-off is announced.
		/// </summary>
		private void SetClosestDropOff( ResourceReporterInfo info, Entity<Sim> resourceNode, Entity<Sim> dropOff, Core.Numerics.Q64.Real cost, IEventBroadcaster eventBroadcaster )
		{
			var nodeComponent = resourceNode.Get<ResourceNodeComponent<Sim>>();
			Entity<Sim> previous = nodeComponent != null ? nodeComponent.ClosestDropOff : Entity<Sim>.Invalid;

			info.ClosestDropOffID = dropOff;
			info.ClosestDropOffCost = cost;
			if( dropOff.IsValid )
				dropOff.GetOrAdd<DropOffReporterData>().ClosestResourceID = resourceNode;
			if( nodeComponent == null || previous == dropOff )
				return;

			nodeComponent.ClosestDropOff = dropOff;
			eventBroadcaster?.Post( ClosestDropOffUpdatedEvent.GetEvent( resourceNode, previous, dropOff ) );
		}
	}

	/// <summary>
	/// What the harvest reporter keeps on a resource node: its closest drop-off and what reaching
	/// it costs (the squared distance).
	/// </summary>
	public sealed class ResourceReporterInfo
	{
		public Entity<Sim> ClosestDropOffID;
		public Core.Numerics.Q64.Real ClosestDropOffCost;
		public Core.Numerics.Q64.Real ResourceMiningCost;
	}

	/// <summary>
	/// What the harvest reporter keeps on a drop-off: the resource node it was last found closest
	/// to.
	/// </summary>
	public sealed class DropOffReporterData
	{
		public Entity<Sim> ClosestResourceID;
	}
}

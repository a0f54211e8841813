/*
 * Moves the principal or the target entity to a free spot near the other one, optionally taking
 * nearby companions along. Execute picks a search position and a raw destination, then takes a
 * single-entity path when no target finder is set and a group path otherwise. Each entity's
 * destination is shifted by its offset from the search position, clamped into the map rectangle
 * and snapped to a free cell. It is then posted as a teleport only if it lies within the maximum
 * placement radius. The group path shares one static scratchpad collection.
 */
using System;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pathfinding;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	//Makes a particular entity of the Action, principal or target, teleport to the valid location nearest to the position of
	//the target or principal entity.
	public sealed class TeleportEntityToTargetAction : AccessoryActionBase<TeleportEntityToTargetActionProvider>
	{
		/// <summary>
		/// This list is shared by every call. FindEntitiesToTeleport fills it and
		/// HandleGroupTeleport empties it at the end, so it must start each group teleport empty.
		/// </summary>
		private static readonly Collection<Target<Sim>> sEntitiesToTeleportScratchpad = new Collection<Target<Sim>>( 160 );
		
		public TeleportEntityToTargetAction( TeleportEntityToTargetActionProvider actionProvider ) : base( actionProvider ) { }

		protected sealed override ActionResult OnExecute( Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread )
		{
			PathfindingDataLayer pathfindingData = dependencies.GameMap.GetLayer<PathfindingDataLayer>();
			return Execute( principal, accessory, mActionProvider.EntityToTeleport, mActionProvider.TargetFinder, pathfindingData, dependencies.GameMap.GridRect, mActionProvider.MaxPlacementRadius, dependencies.EntityProcess );
		}
		
		public static ActionResult Execute( Entity<Sim> sourceEntity, Target<Sim> target, ActionEntitySelection entityToTeleportSelection, TargetFinderAttributesBase targetFinder, PathfindingDataLayer pathfindindData, GridRect gridRect, Real maxPlacementRadius, IEventBroadcaster eventBroadcaster)
		{
			// The radius is squared once so range checks can compare squared distances.
			Real sqrMaxPlacementRadius = maxPlacementRadius * maxPlacementRadius;
			// The two positions are swapped by the selection: when the source teleports, it
			// searches from its own position and goes to the target. Otherwise the search starts
			// at the target position and the destination is the source's position.
			Vector2 searchPosition = GetSearchPosition( sourceEntity, target, entityToTeleportSelection );
			Vector2 teleportDestination = GetTeleportDestination( sourceEntity, target, entityToTeleportSelection );

			// With no target finder only one entity moves; otherwise the finder's results are all
			// moved.
			if ( targetFinder == null )
				return HandleIndividualTeleport( sourceEntity, target, entityToTeleportSelection, teleportDestination, searchPosition, sqrMaxPlacementRadius, pathfindindData, gridRect, eventBroadcaster );

			return HandleGroupTeleport( sourceEntity, targetFinder, teleportDestination, searchPosition, sqrMaxPlacementRadius, pathfindindData, gridRect, eventBroadcaster );
		}

		private static Vector2 GetSearchPosition(Entity<Sim> sourceEntity, Target<Sim> target, ActionEntitySelection entityToTeleportSelection)
		{
			return entityToTeleportSelection == ActionEntitySelection.Source
				? PositionComponent.GetPosition2( sourceEntity )
				: target.GetValidatedTargetPosition2();
		}

		private static Vector2 GetTeleportDestination(Entity<Sim> sourceEntity, Target<Sim> target,
			ActionEntitySelection entityToTeleport)
		{
			return entityToTeleport == ActionEntitySelection.Source
				? target.GetValidatedTargetPosition2()
				: PositionComponent.GetPosition2( sourceEntity );
		}

		private static ActionResult HandleIndividualTeleport(Entity<Sim> sourceEntity, Target<Sim> target, ActionEntitySelection entityToTeleportSelection, Vector2 rawTeleportDestination, Vector2 searchPosition, Real sqrMaxPlacementRadius, PathfindingDataLayer pathfindindData, GridRect gridRect, IEventBroadcaster eventBroadcaster )
		{
			Entity<Sim> entityToTeleport;
			if ( entityToTeleportSelection == ActionEntitySelection.Source )
			{
				entityToTeleport = sourceEntity;
			}
			else
			{
				// A target without an entity, such as a bare position, cannot be teleported, so
				// the action fails.
				if ( !target.UseTargetEntity )
					return ActionResult.Failure;
        
				entityToTeleport = target.TargetEntity;
			}

			// No offset and no ability cancelling are used here. The action reports Success even
			// when the placement check rejects the move.
			TryTeleportEntity( entityToTeleport, rawTeleportDestination, searchPosition, pathfindindData, gridRect, sqrMaxPlacementRadius, false, false, eventBroadcaster );
			return ActionResult.Success;
		}

		private static ActionResult HandleGroupTeleport(Entity<Sim> sourceEntity, TargetFinderAttributesBase targetFinder, Vector2 rawTeleportDestination, Vector2 searchPosition, Real sqrMaxPlacementRadius, PathfindingDataLayer pathfindindData, GridRect gridRect, IEventBroadcaster eventBroadcaster )
		{
			FindEntitiesToTeleport( sourceEntity, targetFinder, searchPosition, sEntitiesToTeleportScratchpad);

			foreach ( Target<Sim> target in sEntitiesToTeleportScratchpad )
			{
				Entity<Sim> targetEntity = target.TargetEntity;
				// Companions keep their offset from the search position and have their abilities
				// cancelled; the source entity itself gets neither. Success is returned even if no
				// entity was moved.
				bool useOffSet = targetEntity != sourceEntity;
				TryTeleportEntity( targetEntity, rawTeleportDestination, searchPosition, pathfindindData, gridRect, sqrMaxPlacementRadius, useOffSet, useOffSet, eventBroadcaster );
			}

			sEntitiesToTeleportScratchpad.Clear();
			return ActionResult.Success;
		}

		private static bool TryTeleportEntity(Entity<Sim> entity, Vector2 rawTeleportDestination,
			Vector2 searchPosition, PathfindingDataLayer pathfindindData, GridRect gridRect, 
			Real sqrMaxPlacementRadius, bool useOffSet, bool clearAbilityOrders, IEventBroadcaster eventBroadcaster )
		{
			Vector2 teleportDestination = ResolveTeleportDestination( entity, rawTeleportDestination, searchPosition,
				pathfindindData, gridRect, useOffSet );

			// The check is made against the unshifted raw destination, so a companion's offset
			// counts toward the radius. For example, with a radius of 3 (squared 9), an offset of
			// (2, -1) is about 2.24 away and can pass, while (3, 2) is about 3.61 away and is
			// skipped.
			if ( DistanceChecks.CenterToCenter.InSqrRange2D(teleportDestination, rawTeleportDestination, sqrMaxPlacementRadius) )
			{
				TeleportEntity( entity, teleportDestination, clearAbilityOrders, eventBroadcaster );
				return true;
			}

			return false;
		}

		private static Vector2 ResolveTeleportDestination( Entity<Sim> teleporter, Vector2 rawTeleportDestination, Vector2 searchPosition, 
			PathfindingDataLayer pathfindingData, GridRect gridRect, bool useOffset )
		{
			Vector2 teleportDestination = rawTeleportDestination;

			if ( useOffset )
			{
				// Preserves the group's layout. For example, with a search position of (10, 10), a
				// companion at (12, 9) and a destination of (50, 50), the companion aims for (52,
				// 49).
				Vector2 offset = PositionComponent.GetPosition2( teleporter ) - searchPosition;
				teleportDestination += offset;
			}

			// Clamping into the grid rectangle comes first, so the cell lookup below works on a
			// point inside the map.
			teleportDestination = gridRect.PointInsideClosestTo( teleportDestination );
			
			//Find the closest free cell to the teleport destination, essential for non-roundish units
			RTSCollision rtsCollision = teleporter.GetComponent<Sim, RTSCollision>( RTSCollision.ComponentID );

			// Entities whose collision overlaps map obstacles keep the clamped point and skip the
			// free-cell search. Entities with no RTSCollision do the search.
			if ( !( rtsCollision?.Attributes.OverlapsMapObstacles ?? false ) )
			{
				GridCellID cellID = gridRect.GetCellID( teleportDestination );
				ShapeAttributes shape = teleporter.GetComponent<EntityInitializationComponent<Sim>>()?.Blueprint?.GetElement<ShapeAttributes>();
				// With no shape a radius of one is used for the free-cell search.
				Real shapeRadius = shape?.Radius ?? Real.One;
				cellID = PathfindingSimHelper.GetPathfindingGridLayer( teleporter, pathfindingData ).FindClosestNonBlockedCell( gridRect, cellID, shapeRadius );
				// The result becomes the centre of the free cell, not the shifted point.
				teleportDestination = gridRect.GetCellCenterPosition( cellID );
			}

			return teleportDestination;
		}

		private static void TeleportEntity(Entity<Sim> entity, Vector2 teleportDestination, bool clearAbilityQueue, IEventBroadcaster eventBroadcaster)
		{
			// A request event and a notification event are always posted together for the same
			// destination.
			eventBroadcaster.Post( TeleportEntityRequestEvent.GetEvent( entity, teleportDestination ) );
			eventBroadcaster.Post( NotifyTeleportEntityRequestEvent.GetEvent(entity, teleportDestination ) );

			if (clearAbilityQueue && entity.HasComponent<Sim, AbilityOrdersComponent>(AbilityOrdersComponent.ComponentID))
			{
				// When a unit is teleported, its active and queued abilities are canceled.
				eventBroadcaster.Post(CancelAbilityOrderRequestEvent.GetEvent(entity, null, AbilityOrderStatusFilter.Active | AbilityOrderStatusFilter.Queued, true));
			}
		}
		
		private static void FindEntitiesToTeleport(Entity<Sim> sourceEntity, TargetFinderAttributesBase companionFinder, Vector2 searchPosition, Collection<Target<Sim>> scratchpad)
		{
			// The finder searches from the search position, with the source as the context entity
			// and a local-forward orientation.
			TargetFinderContext context = new TargetFinderContext( sourceEntity, searchPosition, Orientation2.LocalForward );
			TargetFinderHelper.Find( companionFinder, context, scratchpad );
		}
	}
}

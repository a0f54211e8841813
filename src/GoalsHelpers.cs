/*
 * Helpers shared by the detective construction goals: a safety test for a worker unit and a
 * routine that cancels that worker's construction.
 */
namespace Carbon.Simulation
{
	using Carbon.Core;
	using Carbon.Core.Entities;
	public static class GoalsHelpers
	{
		/// <summary>
		/// One list is reused by every IsSafetyNearbyWorker call. Each path that fills it clears it
		/// before returning, so the next call starts empty.
		/// </summary>
		private static readonly Core.Collections.Collection<Entity<Sim>> mSpottedEntitiesScratchpad =
			new Core.Collections.Collection<Entity<Sim>>(1280);
		
		/// <summary>
		/// Returns false as soon as any check finds danger: the worker is under attack, an entity
		/// in its LastSeenBy list is spotted by the worker's commander, or a sight check against
		/// any entity the commander has spotted passes. It returns true only when all these checks
		/// pass.
		/// </summary>
		public static bool IsSafetyNearbyWorker(Entity<Sim> workerEntity, EntityTrackerReporter entityTrackerReporter,
			GlobalAIInfrastructureAttributes globalBuildAttributes, TeamMap teamMap, SightChecker sightChecker, EntityProcess<Sim,SimCreationPayload> entityProcess)
		{
			var isUnderAttack = EntityStateHelper.IsUnderAttack(workerEntity);
			if (isUnderAttack)
			{
				return false;
			}

			var fogOfWarComponent = workerEntity.GetComponent<Sim, FogOfWarComponent>(FogOfWarComponent.ComponentID);
			var workerCommander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(workerEntity);
			//see previous scout data first
			if (fogOfWarComponent != null && fogOfWarComponent.LastSeenBy.Count > 0)
			{
				for (int i = 0; i < fogOfWarComponent.LastSeenBy.Count; i++)
				{
					if (FogOfWarHelper.EntityIsSpottedByCommander<Sim, FogOfWarComponent>(fogOfWarComponent.LastSeenBy[i], workerCommander))
					{
						return false;
					}
				}
			}
			
			FogOfWarHelper.GetAICommanderSpottedEntities(workerCommander, entityTrackerReporter, globalBuildAttributes, teamMap, mSpottedEntitiesScratchpad);

			foreach (var enemyEntity in mSpottedEntitiesScratchpad)
			{
				//check if it can spot the constructing unit
				var enemyCanSpotEntity = sightChecker.EntityCanSpotEntity(workerEntity, enemyEntity);
				if (enemyCanSpotEntity)
				{
					mSpottedEntitiesScratchpad.Clear();
					return false;
				}
			}	
			mSpottedEntitiesScratchpad.Clear();

			return true;
		}

		public static void CancelConstructionGoal(Entity<Sim> workerEntity,
			EntityProcess<Sim, SimCreationPayload> entityProcess)
		{
			// The goal stack is exited first, then the cancel request is posted with the
			// constructor's current build target; the worker must have a ConstructorComponent.
			GoalsProcessor.ExitActiveGoalStack(workerEntity, entityProcess);
			var constructorComponent = workerEntity.GetComponent<Sim, ConstructorComponent>(ConstructorComponent.ComponentID);
			entityProcess.Post(CancelConstructionRequestEvent.GetEvent(workerEntity, constructorComponent.CurrentEntityToConstruct));
		}
	}
}

/*
 * Spawns entities relative to a principal and a target and controls what happens to them
 * afterwards. OnExecute skips when there is no trigger context. Otherwise it takes the map canvas,
 * tries to get a spawn rotation toward the target's center and passes the provider's spawn list,
 * placements, lifetime rule and path flag to the static Execute. Thread termination and Undo both
 * switch on SpawnedEntitiesLifetime and call TryUndoSpawn only for BeKilledWhenExecutorIsKilled.
 */
using Carbon.Core.Entities;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
	public sealed class SpawnEntitiesAction : AccessoryActionBase<SpawnEntitiesAction.State, SpawnEntitiesActionProvider>, IUndoAction
	{
		public class State : ActionStateContainer
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			[Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
			public State() { /* required for pooling */ }

			[MethodImpl(MethodImplOptions.NoInlining)]
			public State(int spawnedEntitiesCapacity) { }

			[MethodImpl(MethodImplOptions.NoInlining)]
			public override int GetChecksum() => base.GetChecksum();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnNewState(State state) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnReleaseStateContainer(State state) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void TryUndoSpawn(State state, SpawnedEntitiesLifetime spawnedLifetimeBehaviour, DespawnMethod despawnMethod) {; }


		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnThreadTerminated(State state)
		{
			// Only BeKilledWhenExecutorIsKilled removes spawned entities when the thread ends,
			// while OutliveAction, BeKilledWhenSpawnerIsKilled and any other value leave them in
			// place.
			switch (Provider.SpawnedLifetimeBehaviour.Calculate())
			{
				case SpawnedEntitiesLifetime.OutliveAction:
					break;
				case SpawnedEntitiesLifetime.BeKilledWhenExecutorIsKilled:
					// The lifetime rule and the destroy method are both read from the provider at
					// termination time, not taken from the moment of spawning.
					TryUndoSpawn(state, Provider.SpawnedLifetimeBehaviour.Calculate(), Provider.DestroyEntityMethod.Calculate());
					break;
				case SpawnedEntitiesLifetime.BeKilledWhenSpawnerIsKilled:
					break;
				default:
					break;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override ActionResult OnExecute(State state, Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			var triggerContext = context.TriggerContext;
			// Without a trigger context there is no map to place entities on, so the action is
			// skipped.
			if(triggerContext == null)
			{
				return ActionResult.SkipAction;
			}

			var gameMap = triggerContext.Map.Canvas;
			// TryGetSpawnRotation sets spawnRotation to default and returns false, so Execute
			// receives hasSpawnRotation as false.
			var hasSpawnRotation = TryGetSpawnRotation(principal, accessory.GetCenter(gameMap), triggerContext, out var spawnRotation);

			return Execute(principal, accessory,
				Provider.EntitiesToSpawn.Calculate(), Provider.EntityPlacement.Calculate(),
				Provider.SpawnedLifetimeBehaviour.Calculate(), entityProcess, gameMap, state, hasSpawnRotation, spawnRotation, Provider.FindOpenPath.Calculate());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ActionResult Execute(Entity<Sim> principal, Target<Sim> spawnTarget,
			   EntityMakerPayload<SimCreationPayload>[] entitiesToSpawn, SpawnPlacement[] entityPlacement,
			   SpawnedEntitiesLifetime spawnedLifetimeBehaviour, EntityProcess<Sim, SimCreationPayload> entityProcess, RTSGameMap gameMap,
			   State state, bool hasSpawnRotation, Orientation2 spawnRotation, bool findOpenPath) => ActionResult.PassedImmediately;

		/// <summary>
		/// Moves the start point by Real.Half along one axis of the orientation. SpawnFromFront
		/// adds Forward times Half, SpawnFromBack subtracts it, SpawnFromLeft adds Right times Half
		/// and SpawnFromRight subtracts it. Any other placement returns the start point unchanged.
		/// For example, a start point P with SpawnFromBack gives P minus Forward times Half.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static Vector2 DetermineSpawnPosition(Vector2 initialSpawnPosition,
													  Orientation2 relativeSpawnForward,
													  SpawnPlacement placement) => placement switch
													  {
														  SpawnPlacement.SpawnFromFront => ((relativeSpawnForward.Forward * Real.Half) + initialSpawnPosition),
														  SpawnPlacement.SpawnFromBack => ((-relativeSpawnForward.Forward * Real.Half) + initialSpawnPosition),
														  SpawnPlacement.SpawnFromLeft => ((relativeSpawnForward.Right * Real.Half) + initialSpawnPosition),
														  SpawnPlacement.SpawnFromRight => ((-relativeSpawnForward.Right * Real.Half) + initialSpawnPosition),
														  _ => initialSpawnPosition
													  };

		/// <summary>
		/// Front keeps the given orientation, back negates it, left uses its Right and right uses
		/// the negated Right. Other placements give the default orientation, whereas
		/// DetermineSpawnPosition falls back to the start point.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static Orientation2 GetSpawnOrientation(Orientation2 relativeSpawnForward, SpawnPlacement placement) => placement switch
		{
			SpawnPlacement.SpawnFromFront => relativeSpawnForward,
			SpawnPlacement.SpawnFromBack => -relativeSpawnForward,
			SpawnPlacement.SpawnFromLeft => relativeSpawnForward.Right,
			SpawnPlacement.SpawnFromRight => -relativeSpawnForward.Right,
			_ => default
		};

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool TryGetSpawnRotation(Entity<Sim> principal,
												Vector2 spawnPosition,
												IActionTriggerContext actionTriggerContext,
												out Orientation2 spawnRotation)
		{
			spawnRotation = default;
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUndoAction.Undo(ActionStateContainer state)
		{
			if(state is State spawnState)
			{
				// Follows the same rule as OnThreadTerminated: spawned entities are removed only
				// under BeKilledWhenExecutorIsKilled, and only when the container is this action's
				// State.
				switch (Provider.SpawnedLifetimeBehaviour.Calculate())
				{
					case SpawnedEntitiesLifetime.OutliveAction:
						break;
					case SpawnedEntitiesLifetime.BeKilledWhenExecutorIsKilled:
						SpawnEntitiesAction.TryUndoSpawn(spawnState, Provider.SpawnedLifetimeBehaviour.Calculate(), Provider.DestroyEntityMethod.Calculate());
						break;
					case SpawnedEntitiesLifetime.BeKilledWhenSpawnerIsKilled:
						break;
					default:
						break;
				}
			}
		}
	}
}

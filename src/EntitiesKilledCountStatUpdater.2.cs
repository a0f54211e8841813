/*
 * Counts kills per owning player and writes one sample per player into the stats buffer selected
 * by the attributes. The handler is attached to the event system's EntitiesKilled trigger on bind
 * and removed on unbind, so samples are produced only while bound. For each event it decides, per
 * dead sim, whether the kill counts and for which owner. It uses one rule set for the RedKills
 * buffer and another for every other buffer type, tallies counts by owner id in a growable list,
 * and then emits the samples.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Core.Utility.Logging;
using Carbon.Core.Utility.Profiler;
using Carbon.Core.Entities;
using Carbon.Core.Utility;
using Carbon.Core.Utility.EnumerableExtensions;

namespace Carbon.Simulation
{
	public sealed class EntitiesKilledCountStatUpdater : PerPlayerCountStatUpdaterBase<EntitiesKilledCountStatAttributes>
	{
		#region Event Processing
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnBindEventSystem(IEventSystem service)
		{
			service.EntitiesKilled.Trigger += OnEntitiesKilledEvent;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnUnbindEventSystem(IEventSystem service)
		{
			service.EntitiesKilled.Trigger -= OnEntitiesKilledEvent;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnEntitiesKilledEvent(EntitiesKilledEvent ev)
		{
			var entitiesKilled = new EntitiesKilledCountStatSample();

			// Keyed by owner id and created fresh for each event, so the counts cover only the
			// sims in this event.
			ArrayViewGrowable<EntityValueItem<uint>> playerNumberToCountGrowable = new ArrayViewGrowable<EntityValueItem<uint>>(Allocator.Invalid);

			foreach (var deadSim in ev.list)
			{
				// UPDATE PLAYER STATS
				Entity<Sim> ownerPlayer = Entity<Sim>.Invalid;

				// USES #RED_KILLS ATTRIBUTE
				if (attributes.gameStatsBufferType == GameStatsBufferType.RedKills)
				{
					// For RedKills, turrets count only under the Player command class, while the
					// other listed types count whenever they die; unlisted types leave the owner
					// invalid.
					if (deadSim.simType == SimType.Turret && deadSim.attributes.commandClassType == SimComponentAttributes.DropCommandClassType.Player)
					{
						ownerPlayer = deadSim.owner;
					}
					else if (deadSim.simType == SimType.Infantry)
					{
						ownerPlayer = deadSim.owner;
					}
					else if (deadSim.simType == SimType.Ship)
					{
						ownerPlayer = deadSim.owner;
					}
					else if (deadSim.simType == SimType.Aircraft)
					{
						ownerPlayer = deadSim.owner;
					}
					else if (deadSim.simType == SimType.BaseCommander)
					{
						ownerPlayer = deadSim.owner;
					}
					else if (deadSim.simType == SimType.Structure)
					{
						ownerPlayer = deadSim.owner;
					}
					else if (deadSim.simType == SimType.Cannon)
					{
						ownerPlayer = deadSim.owner;
					}
					else if (deadSim.simType == SimType.Vehicle)
					{
						ownerPlayer = deadSim.owner;
					}
					else if (deadSim.simType == SimType.HitzoneSurface)
					{
						continue;
					}
				}
				// USES #BLUE_KILLS ATTRIBUTE
				else
				{
					// Other buffer types count turrets unconditionally, infantry only with trait
					// attributes, and ships, aircraft, structures, cannons and vehicles only under
					// the Player command class.
					if (deadSim.simType == SimType.Turret)
					{
						ownerPlayer = deadSim.owner;
					}
					else if (deadSim.simType == SimType.Infantry && deadSim.traitAttributes.IsNull == false)
					{
						ownerPlayer = deadSim.owner;
					}
					else if (deadSim.simType == SimType.Ship && deadSim.attributes.commandClassType == SimComponentAttributes.DropCommandClassType.Player)
					{
						ownerPlayer = deadSim.owner;
					}
					else if (deadSim.simType == SimType.Aircraft && deadSim.attributes.commandClassType == SimComponentAttributes.DropCommandClassType.Player)
					{
						ownerPlayer = deadSim.owner;
					}
					else if (deadSim.simType == SimType.Structure && deadSim.attributes.commandClassType == SimComponentAttributes.DropCommandClassType.Player)
					{
						ownerPlayer = deadSim.owner;
					}
					else if (deadSim.simType == SimType.Cannon && deadSim.attributes.commandClassType == SimComponentAttributes.DropCommandClassType.Player)
					{
						ownerPlayer = deadSim.owner;
					}
					else if (deadSim.simType == SimType.Vehicle && deadSim.attributes.commandClassType == SimComponentAttributes.DropCommandClassType.Player)
					{
						ownerPlayer = deadSim.owner;
					}
					else if (deadSim.simType == SimType.BaseCommander)
					{
						// Base commander kills are traced but not counted, because the owner stays
						// invalid.
						debugLog.Trace("Should we do something with kills on BaseCommanders?");
					}
					else if (deadSim.simType == SimType.HitzoneSurface)
					{
						continue;
					}
				}

				// Skips unlisted or filtered sim types as well as sims whose owner is not a valid
				// entity.
				if (!ownerPlayer.IsValid())
				{
					continue;
				}

				// A negative index means this owner has no entry yet.
				int index = playerNumberToCountGrowable.SearchByKey(ownerPlayer.id, default);

				if (index < 0)
				{
					playerNumberToCountGrowable.Add(new EntityValueItem<uint>(ownerPlayer.id));
					// Add appends at the end, so the new entry is at Count - 1 and starts at one
					// kill.
					playerNumberToCountGrowable._items[playerNumberToCountGrowable.Count - 1].value = 1;
				}
				else
				{

					playerNumberToCountGrowable._items[index].value += 1;
				}

				var ownerEntity = gameSimulation.entityTable.entityLut.LookupEntity(ownerPlayer.id);
				
				debugLog.Trace($"[EntitiesKilledCountStatUpdater] Entity {ownerEntity.attributes.gameRulesData.friendlyName}:{ownerEntity.attributes.runtimeID} We gott {entitiesKilled.count}");
			}

			// Produce a sample for each of the players
			for (int i = 0; i < playerNumberToCountGrowable._count; i++)
			{
				// Example: with the RedKills buffer, two infantry owned by player A and one ship
				// owned by player B give entries A:2 and B:1, and therefore two samples.
				entitiesKilled.playerNumber = (int)(playerNumberToCountGrowable._items[i].entity);
				entitiesKilled.count = (int)(playerNumberToCountGrowable._items[i].value);
				// The buffer is fetched by the configured type for each sample, so all samples
				// from one event go into the same buffer.
				ref var gameStatsBuffer = ref provider.GetGameStatsBuffer(attributes.gameStatsBufferType);

				gameStatsBuffer.Create(entitiesKilled);
			}
		}
		#endregion
	}
}

/*
 * Static helpers for commander roles and for building each player loadout's allied and hostile
 * slot lists. The list builders collect slot indices in one shared static hash set and turn it
 * into an array with CreateFromScratchpadAndClear, which also empties it for the next list.
 */
using System;
using System.Collections.Generic;
using Carbon.Audio;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Components;
using Carbon.Core.Entities;
using Carbon.Core.Pipeline;
using Carbon.Network;
using Carbon.Simulation;
using Carbon.Simulation.Data;
using Carbon.Simulation.Systems;

namespace Carbon.Simulation
{
	public static class TeamHelper
	{
		/// <summary>
		/// True for an AI commander, or for a human one only when its network ID is valid.
		/// </summary>
		public static bool IsCommanderPlayerOrAI(Entity<Sim> commanderEntity)
		{
			Commander<Sim> commander = commanderEntity.GetComponent<Sim, Commander<Sim>>( ComponentBase<Sim, Commander<Sim>>.ComponentID );
			return ( commander.PlayerType == PlayerType.Human && commander.NetworkID.IsValid() ) || commander.PlayerType == PlayerType.AI;
		}

		public static bool HasAIInTeam( Entity<Sim> teamEntity )
		{
			foreach ( Entity<Sim> commanderEntity in teamEntity.GetComponent<Sim, Team<Sim>>( ComponentBase<Sim, Team<Sim>>.ComponentID ).ActiveCommanders )
			{
				Commander<Sim> commander = commanderEntity.GetComponent<Sim, Commander<Sim>>( ComponentBase<Sim, Commander<Sim>>.ComponentID );
				// Any active commander that is not a human with a valid network ID counts,
				// including one whose player type is neither Human nor AI.
				if ( commander.PlayerType != PlayerType.Human || !commander.NetworkID.IsValid() )
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// For each team that holds the slot, the allies become that team's other slots; slots of
		/// every other team are gathered. Example: teams {0,1} and {2,3}, slot 1 of an AI player
		/// gives allies {0} and hostiles {2,3}. The gathered slots go to the allied list for a
		/// human loadout and to the hostile list otherwise, and are assigned only when at least one
		/// was found.
		/// </summary>
		public static void CreateTeamDiplomacyWithSlot( int slotIndex, TeamsConfigurationInfo teamsConfig, ref PlayerLoadoutSlot playerLoadout )
		{
			foreach ( TeamsConfigurationTeamInfo teamInfo in teamsConfig.Teams )
			{
				if ( Array.IndexOf( teamInfo.CommanderSlots, slotIndex ) != -1 )
				{
					// The array has one entry fewer than the team, leaving out the slot itself.
					int newAliasesLength = teamInfo.CommanderSlots.Length - 1;
					playerLoadout.AlliedPlayerIndices = new int[newAliasesLength];
					int destIndex = 0;
					foreach ( int commanderSlot in teamInfo.CommanderSlots )
					{
						if ( slotIndex != commanderSlot )
						{
							playerLoadout.AlliedPlayerIndices[destIndex] = commanderSlot;
							destIndex++;
						}
					}
				}
				else
				{
					// all commanders are hostiles against the loadout
					foreach ( int commanderSlot in teamInfo.CommanderSlots )
					{
						sSlotScratchpad.Add( commanderSlot );
					}
				}
			}

			if ( sSlotScratchpad.Count > 0 )
			{
				if ( playerLoadout.PlayerType == PlayerType.Human )
				{
					playerLoadout.AlliedPlayerIndices = CreateFromScratchpadAndClear();
				}
				else
				{
					playerLoadout.HostilePlayerIndices = CreateFromScratchpadAndClear();
				}
			}
		}

		/// <summary>
		/// A team ID of 0 means none chosen; a playable slot then gets a team of its own, so slot 2
		/// goes to team 3.
		/// </summary>
		public static void InitializeSelectedTeam( ref PlayerLoadoutSlot slot )
		{
			if ( slot.IsPlayable && slot.SelectedTeamID == 0 )
			{
				slot.SelectedTeamID = slot.SlotID + 1;
			}
		}

		/// <summary>
		/// Fills each loadout's allied and hostile lists with list indices, based on
		/// SelectedTeamID, with 0 meaning no team. Example: teams [1, 1, 2] give slot 0 allies {1}
		/// and hostiles {2}. The list holds structs, so each loadout is edited as a copy and
		/// written back.
		/// </summary>
		public static void CreateDiplomacyForFlexibleTeams( List<PlayerLoadoutSlot> playersLoadout )
		{
			for ( int playerIndex = 0; playerIndex < playersLoadout.Count; playerIndex++ )
			{
				PlayerLoadoutSlot playerLoadout = playersLoadout[playerIndex];

				if ( playerLoadout.PlayerType == PlayerType.Human )
				{
					for ( int neutralIndex = 0; neutralIndex < playersLoadout.Count; neutralIndex++ )
					{
						if ( playersLoadout[neutralIndex].IsPlayable )
						{
							sSlotScratchpad.Add( neutralIndex );
						}
					}
					// A human starts with every playable index as an ally, including its own.
					playerLoadout.AlliedPlayerIndices = CreateFromScratchpadAndClear();
				}

				// A slot with no team is skipped before the write-back at the end. Only the human
				// allied list above changes, on the local copy, so for such a slot it is written
				// back here.
				if ( playerLoadout.SelectedTeamID == 0 )
				{
					playersLoadout[playerIndex] = playerLoadout;
					continue;
				}
				
				// create the player's allied indices
				int teamID = playerLoadout.SelectedTeamID;
				for ( int allyIndex = 0; allyIndex < playersLoadout.Count; allyIndex++ )
				{
					PlayerLoadoutSlot otherLoadout = playersLoadout[allyIndex];
					
					// loadout is always an enemy to itself and other uninitialized loadouts
					if ( playerLoadout.SlotID == otherLoadout.SlotID || otherLoadout.SelectedTeamID == 0 )
					{
						continue;
					}
				
					// all loadout are allies to commanders in the same team
					if ( teamID == otherLoadout.SelectedTeamID )
					{
						sSlotScratchpad.Add( allyIndex );
					}
				}
				// For a human with a team this replaces the all-playable list built above.
				playerLoadout.AlliedPlayerIndices = CreateFromScratchpadAndClear();

				// create the player's hostile indices
				for ( int hostileIndex = 0; hostileIndex < playersLoadout.Count; hostileIndex++ )
				{
					PlayerLoadoutSlot otherLoadout = playersLoadout[hostileIndex];
					
					// loadout is always an enemy to itself and other uninitialized loadouts
					if ( playerLoadout.SlotID == otherLoadout.SlotID || otherLoadout.SelectedTeamID == 0 )
					{
						continue;
					}
				
					// all loadout are enemies to commanders not int the team
					if ( teamID != otherLoadout.SelectedTeamID )
					{
						sSlotScratchpad.Add( hostileIndex );
					}
				}
				playerLoadout.HostilePlayerIndices = CreateFromScratchpadAndClear();

				playersLoadout[playerIndex] = playerLoadout;
			}
		}

		/// <summary>
		/// Duplicates have already collapsed in the set. The clear keeps the next list from picking
		/// up old indices, so every builder must end with this call.
		/// </summary>
		private static int[] CreateFromScratchpadAndClear()
		{
			int[] allyIndices = new int[sSlotScratchpad.Count];
			sSlotScratchpad.CopyTo( allyIndices, 0 );
			sSlotScratchpad.Clear();

			return allyIndices;
		}

		public const int kInvalidTeamID = -1;
		public const int kExpectedTeamSize = 3;

		/// <summary>
		/// Shared by all calls; kExpectedTeamSize only sets its starting capacity.
		/// </summary>
		private static BBIHashSet<int> sSlotScratchpad = new BBIHashSet<int>( kExpectedTeamSize );
	}
}

/*
 * Validates spawn locations against the game mode. Each location's loadout must be one the mode
 * allows. As a group, each team needs at least one spawn per player, and extra spawns, per team or
 * in total, are rejected unless SpawnsCanExceedPlayers is set.
 */
using System.Linq;

using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;

using static Carbon.Simulation.Data.LevelAttributes;

namespace Carbon.Simulation.Data
{
    [AttributeType(false)]
    public class GameModeConstraintSpawnPoint : GameModeConstraint<LoadoutLocation>
    {
        [PropertyMetadata(true, "Can Exceed Player Count", "Admin", "Whether the spawn point count on the map can exceed the expected player count")]
        public bool SpawnsCanExceedPlayers { get; set; }

        protected override void SetupValidation()
        {
            AddValidationLayer(IsSpawnLoadoutAvailableForCurrentGameMode);
            AddGroupValidationLayer(AreSpawnLoadoutsEnoughForPlayers);
        }

        /// <summary>
        /// An empty list of allowed loadouts means every loadout is accepted. Otherwise the
        /// location's loadout reference ID must equal the ID of an allowed loadout.
        /// </summary>
        bool IsSpawnLoadoutAvailableForCurrentGameMode(LoadoutLocation loadout)
        {
            // Game Mode Specific SpawnLoadouts
            if (mGameMode.SpawnLoadoutsAvailable.Count == 0)
            {
                return true;
            }

            foreach(var loadoutRef in mGameMode.SpawnLoadoutsAvailable)
            {
                if (((PlayerSpawnLoadout)loadoutRef).ID == loadout.Loadout.ReferenceID)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reports every failing team rather than stopping at the first. TeamID is compared with
        /// the 0-based team index.
        /// </summary>
        bool AreSpawnLoadoutsEnoughForPlayers(Collection<LoadoutLocation> spawnPointsInMap)
        {
            bool result = true;
            // Integer division: 5 players over 2 teams expects 2 spawns per team, so a remainder
            // player adds nothing to each team's need.
            int playersPerTeam = mTeamsSetup.PlayerCount / mTeamsSetup.TeamCount;
            for(int i=0;i<mTeamsSetup.TeamCount;i++)
            {
                int amountInTeam = spawnPointsInMap.Count(sl => sl.TeamID == i);
                bool hasEnoughSpawns = amountInTeam >= playersPerTeam;
                bool hasTooManySpawns = amountInTeam > playersPerTeam;
                if (!hasEnoughSpawns)
                {
                    result = false;
                    Fail($"Not enough spawn points exist for team {i + 1}");
                }
                if (hasTooManySpawns && !SpawnsCanExceedPlayers)
                {
                    result = false;
                    Fail($"Too many spawn points for team {i + 1}! This team should have exactly one spawn point for each player");
                }
            }

            // Also checks the map-wide total. This can fail when each team passes, because spawns
            // whose TeamID matches no team still count toward the total.
            if (!SpawnsCanExceedPlayers && spawnPointsInMap.Count > mTeamsSetup.PlayerCount)
            {
                result = false;
                Fail($"Too many spawn points in the map! There should be only {mTeamsSetup.PlayerCount} spawn points in the map");
            }

            return result;
        }
    }
}

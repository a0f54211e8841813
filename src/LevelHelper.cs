/*
 * Tells whether a level's first game mode configuration is the battle-lines mode, matched by its
 * game mode ID.
 */
using Carbon.Simulation.Data;

namespace Carbon.Simulation {
	public static class LevelHelper {
		private const string kBattleLinesGameID = "gamemode-bl";

		public static bool IsBattleLineMode(LevelAttributes levelAttributes) {
			// A null level or one with no configurations is never treated as battle lines.
			if (levelAttributes == null || levelAttributes.GameModeConfigurations.Count < 1) {
				return false;
			}

			// Only the first configuration counts, and string.Equals here is an exact,
			// case-sensitive match.
			return levelAttributes.GameModeConfigurations[0].GameMode.RefParse<GameModeDefinitionAttribute>().GameModeID.Equals(kBattleLinesGameID);
		}
	}
}

/*
 * Pairs a level with one game mode search object and the position the level takes in that search's
 * display order. A class-level DependencyCheck ties it to GameModeSearchAttributes with the
 * RequiredByAllReferrers option.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Editor;


namespace Carbon.Simulation.Components.Levels
{
    [DependencyCheck(typeof(GameModeSearchAttributes), AttributeDependencyOptions.RequiredByAllReferrers)]
    public class LevelGameModeSearchConfiguration
    {
        [RequiredReference]
        [PropertyMetadata("Game Mode Search", "Data", "The game mode search associated with the level")]
        public Reference<ObjectBase> GameModeSearch { get; set; }

        /// <summary>
        /// Used only as an ordering key; it stays 0 when not set.
        /// </summary>
        [PropertyMetadata("Level Sort Order", "Data", "Level display sort order for this game mode search")]
        public int SortOrder { get; set; }
    }
}

/*
 * Describes one game mode: a string ID, a UI info reference, the config definitions it exposes,
 * the levels it supports and the spawn loadouts it permits. Levels point to GameModeLevelAttribute
 * entries, and each of those pairs a level with its own list of config definitions, so config
 * options exist both per mode here and per level there. SpawnLoadoutsAvailable is the only
 * collection that starts as an empty instance; the other fields stay null or default until set.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public class GameModeDefinitionAttribute : ObjectBase
    {
        private string _gameModeID;
        /// <summary>
        /// Typed only as ObjectBase, so any attribute object can be referenced as the info view.
        /// </summary>
        private Reference<ObjectBase> _infoViewConfigRef;
        /// <summary>
        /// Same element type as GameModeLevelAttribute.LevelConfigOptionsOverrides and the
        /// GameModeConfigLookupAttribute slots.
        /// </summary>
        private Collection<Reference<GameModeDefinitionConfigAttribute>> _configOptions;
        private Collection<Reference<GameModeLevelAttribute>> _supportedLevels;

        [PropertyMetadata(required: true, displayName: "Game Mode ID", category: "UI", description: "the string identifier used for this game mode")]
        public string GameModeID
        {
            get => _gameModeID;
            set => _gameModeID = value;
        }

        [PropertyMetadata(required: true, displayName: "Info View", category: "UI", description: "The display information for the UI")]
        public Reference<ObjectBase> InfoView
        {
            get => _infoViewConfigRef;
            set => _infoViewConfigRef = value;
        }

        [PropertyMetadata(required: true, displayName: "Game Mode Config", category: "Data", description: "The configuration options available for this game mode")]
        public Collection<Reference<GameModeDefinitionConfigAttribute>> ConfigOptions
        {
            get => _configOptions;
            set => _configOptions = value;
        }

        [PropertyMetadata(required: true, displayName: "Available Levels", category: "Maps", description: "The default list of levels and their configuration associated with this game mode")]
        public Collection<Reference<GameModeLevelAttribute>> Levels
        {
            get => _supportedLevels;
            set => _supportedLevels = value;
        }

        /// <summary>
        /// Empty means every spawn loadout may be used with this game mode.
        /// </summary>
        [PropertyMetadata(required: false, displayName: "Spawn Loadouts Available", category: "Data", description: "The spawn loadouts this game mode allows; none listed allows all")]
        public Collection<Reference<PlayerSpawnLoadout>> SpawnLoadoutsAvailable { get; set; } = new Collection<Reference<PlayerSpawnLoadout>>();
    }
}

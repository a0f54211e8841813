/*
 * Defines one configurable setting of a game mode: the key the game uses for it, its UI info, the
 * list of selectable values and a default value. Values are separate
 * GameModeDefinitionConfigValueAttribute objects held by reference, and each pairs a game-facing
 * string with a display name.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class GameModeDefinitionConfigAttribute : ObjectBase
    {
        private string _gameKey;
        private Reference<ObjectBase> _configInfoView;
        private Collection<Reference<GameModeDefinitionConfigValueAttribute>> _configValues;
        /// <summary>
        /// Kept as its own reference, apart from _configValues; this class does not tie the two
        /// together.
        /// </summary>
        private Reference<GameModeDefinitionConfigValueAttribute> _defaultConfigValue;

        [PropertyMetadata(required: true, displayName: "Game Key", category: "Data", description: "The id used by the game to identify a configuration")]
        public string GameKey
        {
            get => _gameKey;
            set => _gameKey = value;
        }

        [PropertyMetadata(required: true, displayName: "Config Info View", category: "UI", description: "The ui display information for this configuration")]
        public Reference<ObjectBase> ConfigInfoView
        {
            get => _configInfoView;
            set => _configInfoView = value;
        }

        [PropertyMetadata(required: true, displayName: "Config Values", category: "Data", description: "The values available for this configuration")]
        public Collection<Reference<GameModeDefinitionConfigValueAttribute>> ConfigValues
        {
            get => _configValues;
            set => _configValues = value;
        }

        /// <summary>
        /// Unlike the other properties here, this one also carries RequiredReference.
        /// </summary>
        [PropertyMetadata(required: true, displayName: "Config Default Value", category: "Data", description: "The default value for this configuration")]
        [RequiredReference]
        public Reference<GameModeDefinitionConfigValueAttribute> DefaultConfigValue
        {
            get => _defaultConfigValue;
            set => _defaultConfigValue = value;
        }
    }
}

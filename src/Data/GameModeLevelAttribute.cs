/*
 * Ties one level to a game mode entry and lists the config definitions that apply to that level,
 * held by reference like GameModeDefinitionAttribute.ConfigOptions. The level reference carries
 * RequiredReference; the config list does not and has no initializer, so it is null until set.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public class GameModeLevelAttribute : ObjectBase
    {
        private Reference<LevelAttributes> _levelRef;
        private Collection<Reference<GameModeDefinitionConfigAttribute>> _configOptions;

        [PropertyMetadata(required: true, displayName: "Level", category: "Maps", description: "The level used")]
        [RequiredReference]
        public Reference<LevelAttributes> Level
        {
            get => _levelRef;
            set => _levelRef = value;
        }

        [PropertyMetadata(required: true, displayName: "Level Specific Config", category: "Data", description: "The configuration options available for this particular level")]
        public Collection<Reference<GameModeDefinitionConfigAttribute>> LevelConfigOptionsOverrides
        {
            get => _configOptions;
            set => _configOptions = value;
        }
    }
}

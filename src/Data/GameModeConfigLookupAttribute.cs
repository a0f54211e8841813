/*
 * Holds named references to five particular game mode config definitions (bots, enemy and friendly
 * commanders, objectives, difficulty) and the list of game mode definitions offered for lobby
 * creation, all exposed for editing through PropertyMetadata. Each property is a plain get/set
 * over its field with no checks, so whatever the data assigns is returned unchanged. The five
 * slots share the GameModeDefinitionConfigAttribute type, so each one leads to a GameKey, a set of
 * selectable values and a default value defined in that class.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public class GameModeConfigLookupAttribute : ObjectBase
    {
        /// <summary>
        /// A slot stores a reference to a whole config definition, not to one of its values.
        /// </summary>
        private Reference<GameModeDefinitionConfigAttribute> _allowBotsConfigRef;
        private Reference<GameModeDefinitionConfigAttribute> _showEnemyCommandersConfigRef;
        private Reference<GameModeDefinitionConfigAttribute> _showFriendlyCommandersConfigRef;
        private Reference<GameModeDefinitionConfigAttribute> _showObjectivesConfigRef;
        private Reference<GameModeDefinitionConfigAttribute> _difficultyConfigRef;
        /// <summary>
        /// No initializer, so this collection is null until the data or a caller assigns it;
        /// readers cannot assume an empty list.
        /// </summary>
        private Collection<Reference<GameModeDefinitionAttribute>> _lobbyCreationGameModes;

        [PropertyMetadata(required: true, displayName: "Allow Bots", category: "Data", description: "The config attribute reference that allows bots")]
        public Reference<GameModeDefinitionConfigAttribute> AllowBots
        {
            get => _allowBotsConfigRef;
            set => _allowBotsConfigRef = value;
        }

        [PropertyMetadata(required: true, displayName: "Show Enemy Commanders", category: "Data", description: "The config attribute reference that shows enemy commanders on the tac map")]
        public Reference<GameModeDefinitionConfigAttribute> ShowEnemyCommanders
        {
            get => _showEnemyCommandersConfigRef;
            set => _showEnemyCommandersConfigRef = value;
        }

        [PropertyMetadata(required: true, displayName: "Show Friendly Commanders", category: "Data", description: "The config attribute reference that shows friendly commanders on the tac map")]
        public Reference<GameModeDefinitionConfigAttribute> ShowFriendlyCommanders
        {
            get => _showFriendlyCommandersConfigRef;
            set => _showFriendlyCommandersConfigRef = value;
        }
        
        [PropertyMetadata(required: true, displayName: "Show Objectives", category: "Data", description: "The config attribute reference that shows objectives on the tac map")]
        public Reference<GameModeDefinitionConfigAttribute> ShowObjectives
        {
            get => _showObjectivesConfigRef;
            set => _showObjectivesConfigRef = value;
        }

        [PropertyMetadata(required: true, displayName: "Difficulty", category: "Data", description: "The config attribute reference that corresponds to the difficulty")]
        public Reference<GameModeDefinitionConfigAttribute> Difficulty
        {
            get => _difficultyConfigRef;
            set => _difficultyConfigRef = value;
        }

        /// <summary>
        /// The metadata files this list under Frontend while the five config slots sit under Data;
        /// both groups are marked required.
        /// </summary>
        [PropertyMetadata(required: true, displayName: "Lobby Creation Gamemodes", category: "Frontend", description: "The default game modes displayed in the front end for creation")]
        public Collection<Reference<GameModeDefinitionAttribute>> LobbyCreationGameModes
        {
            get => _lobbyCreationGameModes;
            set => _lobbyCreationGameModes = value;
        }
    }
}

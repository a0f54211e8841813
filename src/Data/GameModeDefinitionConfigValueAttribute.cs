/*
 * Represents one selectable value of a config setting: ConfigValue is the string handed to the
 * game and ConfigValueName is the text shown in the UI, so the stored value and its on-screen
 * label can differ.
 */
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class GameModeDefinitionConfigValueAttribute : ObjectBase
    {
        private string _configValue;
        private string _configValueName;

        [PropertyMetadata(required: true, displayName: "Config Value", category: "Data", description: "The value used for this option in the game")]
        public string ConfigValue
        {
            get => _configValue;
            set => _configValue = value;
        }

        [PropertyMetadata(required: true, displayName: "Config Value Name", category: "UI", description: "The value used to represent the value in the UI")]
        public string ConfigValueName
        {
            get => _configValueName;
            set => _configValueName = value;
        }
    }
}

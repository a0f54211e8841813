/*
 * Holds the single string used as a player's default loadout display name. There is no
 * constructor, so DisplayName is null until data sets it.
 */
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
    [AttributeType(RuntimeInstantiable = false)]
    [TechTreeSetting(Definition = "Used to configure the default loadout display name of a player")]
    public class DefaultLoadoutDisplayNameAttributes : ObjectBase
    {
        [PropertyMetadata(
            Name = "Default DisplayName",
            Category = "Infoview",
            Description = "The default player loadout display name."
            )]
        public string DisplayName { get; set; }
    }
}

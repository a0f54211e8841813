/*
 * Design-data object that maps abilities to activation conditions and behaviour trees for AI
 * commanders. Its attributes mark it as not runtime-instantiable and as supported for AI
 * commanders but not for human ones.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Editor;

namespace Carbon.Simulation.Data
{
    [AttributeType(RuntimeInstantiable = false)]
    [TechTreeSetting(Definition = "Used to establish activation rules and behaviour for AI Commander abilities")]
    [CommanderGameModeSetting(SupportsHumanCommanders = false, SupportsAICommanders = true)]

    public class AICommanderAbilityAttributes : ObjectBase
    {
        /// <summary>
        /// Starts with an empty collection so a new object never exposes a null map, although the
        /// public setter can still replace it.
        /// </summary>
        public AICommanderAbilityAttributes() : base()
        {
            AbilityActivationCollection = new AbilityActivationKeyedCollection();
        }

        [PropertyMetadata(
            Name = "AI Group Ability Activation Map",
            Category = "Ability Activation",
            Description = "A mapping of abilities to activation conditions, and behaviour trees"
        )]
        public AbilityActivationKeyedCollection AbilityActivationCollection { get; set; }
    }
}

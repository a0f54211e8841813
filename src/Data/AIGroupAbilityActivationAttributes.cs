/*
 * Holds designer data that pairs abilities with an AI group's activation settings. The pairs sit
 * in a keyed collection, so each activation map can be found by the ability its reference resolves
 * to. The attribute object exposes that collection as one editable property.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    public sealed class AbilityActivationKeyedCollection : KeyedCollection<AbilityAttributes, AIGroupAbilityActivationMap>
    {
        private const int kDefaultCapacity = 10;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override AbilityAttributes GetKeyForItem(AIGroupAbilityActivationMap item)
        {
            // The key is the resolved ability object, not the reference that points to it. Lookups
            // therefore take the AbilityAttributes itself, and the map's ability reference must
            // resolve before a key can be read.
            return item.Ability.Value;
        }
    }

    [AttributeType]
    public sealed class AIGroupAbilityActivationAttributes : ObjectBase
    {
        private AbilityActivationKeyedCollection abilityActivationCollection;

        [PropertyMetadata(true, "AI Group Ability Activation Map", "Ability Activation",
            "A mapping of abilities to activation conditions, and behaviour trees")]
        public AbilityActivationKeyedCollection AbilityActivationCollection
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.abilityActivationCollection;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => this.abilityActivationCollection = value;
        }
    }
}

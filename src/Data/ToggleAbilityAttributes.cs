/*
 * Defines a toggle ability as a pair of abilities. The initial one shows by default, and the
 * secondary one takes its place once the initial one is activated, with flags to tune the switch.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Attributes.Preloading;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public class ToggleAbilityAttributes : AbilityObjectBase
    {
        /// <summary>
        /// The constructor sets nothing, so Flags starts at the enum's zero value and both ability
        /// references start at their type's default until assigned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ToggleAbilityAttributes()
        {
        }

        [PropertyMetadata(true, "Flags", "Ability Flags", "Flags for the toggle ability")]
        public ToggleAbilityFlags Flags { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Both ability references are marked required, so a toggle is only complete with both
        /// abilities set.
        /// </summary>
        [PropertyMetadata(true, "Initial ability", "Toggle", "The ability that is shown initially by default")]
        [RequiredReference()]
        public Reference<AbilityAttributes> InitialAbility { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [PropertyMetadata(true, "Secondary Ability", "Toggle", "The ability that replaces the initial ability when the initial ability is activated")]
        [RequiredReference()]
        public Reference<AbilityAttributes> SecondaryAbility { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}

/*
 * A requirement that pairs a reference to an ability with a state of that ability, and it holds
 * only these two settings. The ability reference is marked as required.
 */
using Carbon.Core;
using Carbon.Attributes;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    [AttributeType]
    public sealed class AbilityStateRequirement : RequirementBase
    {

        #region Configurable Data

        /// <summary>
        /// RestrictionType.IsNot with Uninitialized keeps that value out of the choices the editor
        /// offers for AbilityState.
        /// </summary>
        [PropertyMetadata(true, "Ability State", "Requirement Settings", "The state of an Ability.")]
        [RestrictedEnumView(RestrictedEnumViewAttribute.RestrictionType.IsNot, typeof(AbilityStateFlags), AbilityStateFlags.Uninitialized)]
        public AbilityStateFlags AbilityState
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mAbilityState; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { mAbilityState = value; }
        }
        private AbilityStateFlags mAbilityState;

        [RequiredReference]
        [PropertyMetadata(true, "Ability", "Requirement Settings", "The ability we want to check the state for.")]
        public Reference<AbilityAttributes> Ability
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mAbility; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { mAbility = value; }
        }
        /// <summary>
        /// This holds a reference to the ability attributes rather than the attributes themselves.
        /// </summary>
        private Reference<AbilityAttributes> mAbility;

        #endregion

        #region Constructor

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AbilityStateRequirement() { }

        #endregion
    }
}

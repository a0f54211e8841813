/*
 * Designer data for an action that swaps one weapon for another. It holds required references to
 * the weapon blueprints to enable and to disable, plus a policy on whether the target carries
 * over. CreateAction builds a WeaponSwapAction from this provider.
 */
using Carbon.Attributes;
using Carbon.Core;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class WeaponSwapActionProvider : ActionProviderBase
    {
        /// <summary>
        /// Both weapons are named by entity blueprint and marked required, so a swap always names
        /// the weapon it enables and the one it disables.
        /// </summary>
        private Reference<EntityBlueprint> weaponToEnable;

        [PropertyMetadata(true, "Weapon to Enable", "Action Settings",
            "The weapon to swap to (i.e. enable)")]
        [RequiredReference]
        public Reference<EntityBlueprint> WeaponToEnable
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => weaponToEnable;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => weaponToEnable = value;
        }

        private Reference<EntityBlueprint> weaponToDisable;
        [PropertyMetadata(true, "Weapon to Disable", "Action Settings",
                    "The weapon to swap from (i.e. disable)")]
        [RequiredReference]
        public Reference<EntityBlueprint> WeaponToDisable
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => weaponToDisable;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => weaponToDisable = value;
        }

        /// <summary>
        /// The policy decides whether the enabled weapon keeps the disabled weapon's target.
        /// </summary>
        private WeaponSwapTargetTransferPolicy targetTransferPolicy;
        /// <summary>
        /// The editor's choices are limited to a whitelist that names only None.
        /// </summary>
        [PropertyMetadata(true, "Target Transfer Policy", "Action Settings",
                    "Whether the weapon being enabled preserves the target of the weapon being disabled")]
        [RestrictedEnumView(RestrictedEnumViewAttribute.RestrictionType.Whitelist, typeof(WeaponSwapTargetTransferPolicy), WeaponSwapTargetTransferPolicy.None)]
        public WeaponSwapTargetTransferPolicy TargetTransferPolicy
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => targetTransferPolicy;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => targetTransferPolicy = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            // The swap action receives this provider and reads both blueprints and the policy from
            // it.
            return new WeaponSwapAction(this);
        }
    }
}

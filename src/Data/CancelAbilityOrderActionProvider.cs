/*
 * Configures which ability orders get cancelled: by ability, by order status, and by whether
 * uninterruptible abilities may be stopped. It builds a CancelAbilityOrderAction from this
 * provider. The three settings live in private fields behind plain pass-through properties, and
 * the action receives the provider itself, so it reaches all three through this object.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Datum;
using Carbon.Simulation.Validation;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class CancelAbilityOrderActionProvider : ActionProviderBase
    {
        #region Fields

        /// <summary>
        /// Defaults to Reference.Empty, so a provider that was never given an ability holds the
        /// empty reference rather than null.
        /// </summary>
        private Reference<AbilityAttributes> mAbility = Reference<AbilityAttributes>.Empty;
        /// <summary>
        /// Defaults to None, yet the enum view on OrderStatus excludes None, so the starting value
        /// is one the view will not offer for selection.
        /// </summary>
        private AbilityOrderStatusFilter mOrderStatus = AbilityOrderStatusFilter.None;
        private bool mCanStopUninterruptible = false;

        #endregion // Fields

        [RequiredReference]
        [PropertyMetadata(true, "Ability", "Action Settings", "The ability to cancel AbilityOrders of")]
        public Reference<AbilityAttributes> Ability
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mAbility; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { mAbility = value; }
        }

        [RestrictedEnumView(RestrictedEnumViewAttribute.RestrictionType.exclude, typeof(AbilityOrderStatusFilter), AbilityOrderStatusFilter.None)]
        [PropertyMetadata(true,"Order Status", "Action Settings", "The status that the AbilityOrder must be in to be cancelled.")]
        public AbilityOrderStatusFilter OrderStatus
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mOrderStatus; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { mOrderStatus = value; }
        }

        [PropertyMetadata(true, "Can Stop Uninterruptible", "Action Settings", "If true, it will be able to cancel uninterruptible abilities")]
        public bool CanStopUninterruptible
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mCanStopUninterruptible; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { mCanStopUninterruptible = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            return  new Carbon.Simulation.CancelAbilityOrderAction(this);
        }
    }
}

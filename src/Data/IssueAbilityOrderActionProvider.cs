/*
 * Provider for an action that orders a unit to use an ability. It names the ability, how to find
 * the ability's target and how the order joins the unit's order queue. CreateAction hands this
 * provider to a new IssueAbilityOrderAction, which then reads these settings.
 */
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class IssueAbilityOrderActionProvider : ActionProviderBase
    {
        private Reference<AbilityAttributes> _ability;
        private Reference<TargetFinderAttributesBase> _targetFindAttribute;
        private OrderQueueOption _enqueueOption;

        /// <summary>
        /// Only the ability is marked RequiredReference. The target finder carries no such mark, so
        /// it is not flagged when left unset.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Ability", "Ability", "Ability to be queued up if the TargetFinder returns a valid target")]
        public Reference<AbilityAttributes> Ability
        {
            get { return _ability; }
            set { _ability = value; }
        }

        [PropertyMetadata(true, "Target Finder Attributes", "Target", "How to find a target for the ability")]
        public Reference<TargetFinderAttributesBase> TargetFinderAttributes
        {
            get { return _targetFindAttribute; }
            set { _targetFindAttribute = value; }
        }

        [PropertyMetadata(true, "Enqueue Order", "Ability", "How to enqueue the ability order")]
        public OrderQueueOption EnqueueOption
        {
            get { return _enqueueOption; }
            set { _enqueueOption = value; }
        }

        protected override ActionBase CreateAction()
        {
            // The action receives the provider itself rather than copies of its values.
            var action = new IssueAbilityOrderAction(this);
            return action;
        }
    }
}

/*
 * Defines portrait animation entries and a collection that indexes them by trigger type.
 * PortraitAnimationKeyedCollection takes each item's key from its TriggerType, so lookups by
 * trigger reach the entry configured for it. Each entry also carries a priority, a cooldown in
 * seconds and a streamable animation asset.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;

namespace Carbon.Simulation.Data
{
    public sealed class PortraitAnimationKeyedCollection : KeyedCollection<PortraitAnimationTriggerType, PortraitAnimationAttributes>
    {
        /// <summary>
        /// The key comes straight from the item, so two entries with the same TriggerType produce
        /// the same key.
        /// </summary>
        protected override PortraitAnimationTriggerType GetKeyForItem(PortraitAnimationAttributes item)
        {
            /* USER FUNCTION [START] */
            return item.TriggerType;
            /* USER FUNCTION [END] */
        }
    }

    public sealed class PortraitAnimationAttributes
    {
        /* USER PROPERTIES AREA [START]
         * *************************/
        private PortraitAnimationTriggerType triggerType;
        [PropertyMetadata(true, "Trigger", "Portrait", "The trigger type for this animation.")]
        public PortraitAnimationTriggerType TriggerType
        {
            get { return triggerType; }
            set { triggerType = value; }
        }

        private uint priority;
        /// <summary>
        /// Per the description, the comparison is greater-or-equal. An animation playing at
        /// priority 2 would give way to a new one at 2 or 3, but not to one at 1.
        /// </summary>
        [PropertyMetadata(true, "Priority", "Portrait", "The priority of this animation relative to other portraits.  Priorities that are >= the priority of the existing animation will take precedence.")]
        public uint Priority
        {
            get { return priority; }
            set { priority = value; }
        }

        private float cooldown;
        /// <summary>
        /// A float in seconds with no range attribute, so negative values are not rejected here.
        /// </summary>
        [PropertyMetadata(true, "Cooldown", "Portrait", "The number of seconds to wait before this animation can be triggered again.")]
        public float Cooldown
        {
            get { return cooldown; }
            set { cooldown = value; }
        }

        private StreamableAssetDescriptor animation;
        /// <summary>
        /// The asset attribute restricts the animation to the ui asset bundle subpath.
        /// </summary>
        [PropertyMetadata(true, "Animation", "Portrait", "The animation asset to display in the UI.")]
        [StreamableAssetTypeProperty(AssetBundleSubPath = "ui")]
        public StreamableAssetDescriptor Animation
        {
            get { return animation; }
            set { animation = value; }
        }

        /* 
         * USER PROPERTIES AREA [END]
         ***************************/
    }

}

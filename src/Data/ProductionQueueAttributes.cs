/*
 * Configures a production queue identified by a required tag: its capacity, how many items it
 * produces at once, an optional requirement checked before a produced unit is placed, and an
 * action run on each deployed entity.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Data;
using System;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class ProductionQueueAttributes : ObjectBase
    {
        /// <summary>
        /// RequiredReference marks QueueTag as a reference that has to be assigned.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Queue tag", "Entity Production", "The tag related with this production queue")]
        public Reference<Tag> QueueTag { get; set; }

        [PropertyMetadata(true, "Has Infinite Queue Capacity", "Entity Production", "If checked, the queue will have unlimited capacity.")]
        public bool HasInfiniteQueueCapacity { get; set; }

        /// <summary>
        /// QueueSize and ProductionSlots each declare a zero minimum and no maximum. Nothing here
        /// ties either one to the other or to HasInfiniteQueueCapacity.
        /// </summary>
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Queue Size", "Entity Production", "The size of the production queue.")]
        public int QueueSize { get; set; }
        
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Production Slots", "Entity Production", "The number of items that can be actively produced at the same time. How many production slots this queue will start with.")]
        public int ProductionSlots { get; set; }

        [PropertyMetadata(true, "Deploy Requirements", "Entity Production", "If assigned, the DeployRequirement must be validated before the production queue places the new unit in the world. Runs the validator on the Production Queue owner")]
        public Reference<RequirementBase> DeployRequirement { get; set; }

        [PropertyMetadata(true, "On Deploy Action", "Entity Production", "The Action to run on each produced entity when they are deployed.")]
        public Reference<ActionProviderBase> OnDeployAction { get; set; }
    }
}

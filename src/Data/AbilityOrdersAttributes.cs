/*
 * Blueprint data that gives an entity a goal to fall back on when it has no other orders, and a
 * cap on how many orders it may queue.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;

using LitJson;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class AbilityOrdersAttributes : EntityBlueprintElement
    {
        #region Properties

        [RequiredReference]
        [PropertyMetadata(true, "Default Goal", "Ability Orders", "The goal the entity performs whenever it has no other orders")]
        public Reference<GoalProvider> DefaultGoal { get; set; }

        /// <summary>
        /// ValueRange allows 0 as the lowest value, so a blueprint can set a cap of zero.
        /// </summary>
        [PropertyMetadata(true, "Max Number Of Queued Ability Orders", "Ability Orders", "The max number of orders that can be queued by the entity")]
        [ValueRange(MinValue = 0)]
        public int MaxNumberOfQueuedOrders { get; set; }

        #endregion Properties
    }
}

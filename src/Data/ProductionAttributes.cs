using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Simulation.Subsystems.Exchange;
using Carbon.Core.Utility;
using Carbon.Pipeline;
using LitJson;
using Numerics = Carbon.Core.Numerics;

namespace Carbon.Simulation.Data
{
    #region ProductionAttributes

    /// <summary>
    /// Entity Production Attributes used for Entities that can produce other entities.  Can assign what can be produced and
    /// any cost required for production.
    /// </summary>
    [AttributeType]
    public sealed class ProductionAttributes : EntityBlueprintElement
    {
        /// <summary>
        /// Time is in seconds, held as a Q64 fixed-point value so that results stay deterministic
        /// in the simulation.
        /// </summary>
        private Numerics.Q64.Real productionTime;
        private InventoryCostCollection inventoryCosts;
        private bool skipToFront;

        #region Construction
        /// <summary>
        /// Creates an instance.
        /// </summary>
        public ProductionAttributes() : base() { }
        #endregion

        #region Properties

        /// <summary>
        /// A value of zero is allowed by the range, so production may take no time at all.
        /// </summary>
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(MustOverride = true, Group = "Entity Production", Description = "The time in seconds for a entity to be produced.", Name = "Production Time")]
        public Numerics.Q64.Real ProductionTime
        {
            get { return productionTime; }
            set { productionTime = value; }
        }

        [PropertyMetadata(MustOverride = true, Group = "Entity Production", Description = "Which inventory and how much it will cost to produce the blueprint. A collection of inventory + cost.", Name = "Inventory Costs")]
        public InventoryCostCollection InventoryCosts { get { return inventoryCosts; } set { inventoryCosts = value; } }

        /// <summary>
        /// This only has an effect when the queue is stopped; otherwise the item keeps its place in
        /// the queue.
        /// </summary>
        [PropertyMetadata(MustOverride = true, Group = "Entity Production", Description = "If true, this item will move from the queue to the production slots if the queue is stopped.", Name = "Skip to Front")]
        public bool SkipToFront { get { return skipToFront; } set { skipToFront = value; } }

        /// <summary>
        /// Unset, the blueprint goes to the producer's first queue.
        /// </summary>
        [PropertyMetadata(MustOverride = false, Group = "Entity Production", Description = "The tag of the producer's queue this blueprint is produced in. Unset, the producer's first queue.", Name = "Queue Tag")]
        public Reference<Tag> QueueTag { get; set; }

        /// <summary>
        /// Zero or less sets no limit.
        /// </summary>
        [PropertyMetadata(MustOverride = false, Group = "Entity Production", Description = "How many batches one production request queues at most; zero for no limit.", Name = "Maximum Batches")]
        public int MaximumBatches { get; set; }

        /// <summary>
        /// Zero sets no cap.
        /// </summary>
        [PropertyMetadata(MustOverride = false, Group = "Entity Production", Description = "How many batches of this blueprint its queue holds at most; zero for no cap.", Name = "Maximum Batches In Queue")]
        public int MaximumBatchesTag { get; set; }

        #endregion
    }
    #endregion
}

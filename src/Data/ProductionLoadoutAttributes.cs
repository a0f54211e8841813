using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Scripting;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed partial class ProductionLoadoutAttributes : EntityBlueprintElement, IPostProcessed
    {
        /// <summary> Declares the events that can potentially be triggered in response to production simulation events. </summary>
        public enum ProductionEventID
        {
            ProductionBegin,        // A new unit has been enqueued
            ItemProduced,           // A unit has been fully produced
            ProductionStopped,      // Production has stopped on subordinate queues (becomes idle)
            OnMaxBatchesReached     // A request queued more batches than the queue's cap allows
        }

        /// <summary>
        /// When true, production on this entity skips costs entirely.
        /// </summary>
        [PropertyMetadata(exposed: true, category: "Free Production", group: "Production", description: "Production on this entity bypasses costs.")]
        public bool FreeProduction
        {
            get { return freeProduction; }
            set { freeProduction = value; }
        }

        /// <summary>
        /// Multiplier on production speed: 1 keeps normal speed, 2 halves the time, and 0 is
        /// allowed by the editor range.
        /// </summary>
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(exposed: true, category: "Production Rate", group: "Production", description: "A multiplier on the production speed of this producer.")]
        public Real ProductionRate
        {
            get { return productionRate; }
            set { productionRate = value; }
        }

        /// <summary>
        /// May be null; OnLoad skips the check in that case.
        /// </summary>
        [PropertyMetadata(exposed: true, category: "Production queue collection", group: "Entity Production", description: "Collection of production queue attributes.")]
        public Reference<ProductionQueueAttributes>[] ProductionQueueCollection
        {
            get { return productionQueueCollection; }
            set { productionQueueCollection = value; }
        }

        /// <summary>
        /// Keyed by ProductionEventID, so reordering that enum can shift stored event keys.
        /// </summary>
        [PropertyMetadata(exposed: true, category: "Event Triggers", group: "Triggers", description: "The (S)FX to trigger in response to production events")]
        public EventTriggerCollection<ProductionEventID, ProductionSimEventTrigger> EventTriggers
        {
            get { return eventTriggers; }
            set { eventTriggers = value; }
        }

        [PropertyMetadata(exposed: true, category: "Rally Point", group: "UI", description: "The the RallyPoint prefab used to draw the line")]
        [StreamableAssetTypeProperty(AssetBundleSubPath = "ui/hud")]
        public StreamableAssetDescriptor RallyPoint
        {
            get { return rallyPoint; }
            set { rallyPoint = value; }
        }

        /// <summary>
        /// Unset, each produced blueprint goes to its own queue.
        /// </summary>
        [PropertyMetadata(exposed: true, category: "Override Default Tag", group: "Production", description: "The queue every blueprint this producer makes goes to, whatever its own queue tag.")]
        public Reference<Tag> OverrideDefaultTag
        {
            get { return overrideDefaultTag; }
            set { overrideDefaultTag = value; }
        }

        private Reference<Tag> overrideDefaultTag;
        private bool freeProduction;
        private Real productionRate;
        private Reference<ProductionQueueAttributes>[] productionQueueCollection;
        private EventTriggerCollection<ProductionEventID, ProductionSimEventTrigger> eventTriggers;
        private StreamableAssetDescriptor rallyPoint;

        /// <summary>
        /// Runs after loading to verify every production queue reference resolves against the
        /// attribute database.
        /// </summary>
        void IPostProcessed.OnLoad(IAttributeDatabase attributeDB)
        {
            if (productionQueueCollection != null)
            {
                foreach (Reference<ProductionQueueAttributes> reference in productionQueueCollection)
                {
                    // Each element is resolved, so an unresolved reference is reported once per
                    // entry rather than failing silently later.
                    var target = reference.Target;
                    System.Diagnostics.Debug.Assert(target != null, string.Format("all reference in {0} should be resolved.", this.GetType().Name));
                }
            }
        }

        /// <summary>
        /// Runs an action when the production event it names happens.
        /// </summary>
        public sealed class ProductionSimEventTrigger : SimEventTriggerBase<ProductionEventID>
        {
            /// <summary>
            /// The group of the collection's random groups this trigger draws its random actions
            /// from; unset for none.
            /// </summary>
            [PropertyMetadata(exposed: true, category: "Random Group", group: "Triggers", description: "The random group this trigger draws its actions from")]
            public string SelectedRandomGroupKey { get; set; }

            /// <summary>
            /// The actions drawn from the selected random group when the data loads.
            /// </summary>
            [LitJson.JsonIgnore(LitJson.JsonIgnore.IgnoreFlags.ReadAndWrite)]
            public System.Collections.Generic.Dictionary<ProductionEventID, ProductionSimEventTrigger> RandomEventTriggerCollection { get; } = new System.Collections.Generic.Dictionary<ProductionEventID, ProductionSimEventTrigger>();
        }
    }
}

/*
 * Provider for an action that sets a model's material according to a diplomacy state, with one
 * material per state held in a keyed collection. CreateAction binds a new
 * SetModelMaterialByDiplomacyStateAction to this provider, and OnLoadComplete only defers to the
 * base class. Each ModelMaterialContainer keeps its DiplomacyState key and an integer copy of that
 * key in step, so setting either form updates both.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Core.Utility;
using LitJson;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed partial class SetModelMaterialByDiplomacyStateActionProvider : ActionProviderBase, IPostProcessed
    {
        [PropertyMetadata( serialized: true, name: "Custom materials", category: "Rendering",
            shortDescription: "The material asset to use" )]
        public DiplomacyStateMaterialKeyedCollection Materials { get; set; }

        protected override ActionBase CreateAction()
        {
            return new SetModelMaterialByDiplomacyStateAction(this);
        }

        protected override void OnLoadComplete( Carbon.Attributes.IAttributeDatabase attributeDB )
        {
            base.OnLoadComplete( attributeDB );
        }

        /// <summary>
        /// Implements IEventTrigger keyed by DiplomacyState, which lets it serve as the element
        /// type of the EventTriggerCollection declared below.
        /// </summary>
        public class ModelMaterialContainer : IEventTrigger<DiplomacyState>
        {
            private StreamableAssetDescriptor _asset;
            private DiplomacyState _id;
            private int _idInt;

            [PropertyMetadata( serialized: true, name: "Custom material", category: "Rendering",
                shortDescription: "The material asset to use" )]
            [StreamableAssetTypeProperty( AssetBundleSubPath = "units/materials" )]
            public StreamableAssetDescriptor Material
            {
                get { return _asset; }
                set { _asset = value; }
            }

            [PropertyMetadata( serialized: true, name: "Dimplomatic State", category: "Diplomacy",
                shortDescription: "The diplomatic state to use for this material" )]
            public DiplomacyState EventID
            {
                get { return _id; }
                // Setting the enum also refreshes the integer copy. For example, a state whose
                // underlying value is 2 stores 2 in _idInt.
                set
                {
                    _id = value;
                    _idInt = (int) _id;
                }
            }

            /// <summary>
            /// Excluded from JSON in both directions and marked not serialized in its metadata. It
            /// mirrors EventID as an int, and its setter casts back without a range check, so any
            /// integer becomes a DiplomacyState value even if no named state matches it.
            /// </summary>
            [JsonIgnore( JsonIgnore.BOTH_READ_AND_WRITE )]
            [DirectCopyOnMigration]
            [PropertyMetadata( false, "", "", "" )]
            public int EventIDInt
            {
                get { return _idInt; }
                set
                {
                    _idInt = value;
                    _id = (DiplomacyState) _idInt;
                }
            }
        }

        /// <summary>
        /// The materials of the provider, one entry per diplomatic state, keyed by that state.
        /// </summary>
        public sealed class DiplomacyStateMaterialKeyedCollection : EventTriggerCollection<DiplomacyState, ModelMaterialContainer>
        {
        }
    }
}

/*
 * Pairs a kicker type with the UI prefab that is shown for it. The type also serves as the lookup
 * key when these entries are stored in KickerKeyedCollection.
 */
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
    public sealed class KickerAttributes
    {
        private KickerType _kickerType;
        private StreamableAssetDescriptor _kickerPrefab;

        [PropertyMetadata(true, "Kicker Type", "Kicker", "The type of this kicker.")]
        public KickerType KickerType
        {
            // Changing this after the item has been added to a KickerKeyedCollection changes the
            // key that the item reports.
            get => _kickerType;
            set => _kickerType = value;
        }

        [PropertyMetadata(true, "Kicker prefab", "Kicker", "Kicker prefab for this component.")]
        [StreamableAssetTypeProperty(AssetBundleSubPath = "ui/kickers")]
        public StreamableAssetDescriptor KickerPrefab
        {
            get => _kickerPrefab;
            set => _kickerPrefab = value;
        }
    }
}

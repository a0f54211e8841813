/*
 * Holds the minimap and tactical-map display settings for an entity blueprint: a size multiplier,
 * three streamable assets, and an optional diplomacy override reference. Each asset property
 * carries a different asset-bundle sub-path, so the editor offers minimap prefabs, tactical-map
 * prefabs and icons from separate folders. Every property passes straight through to its backing
 * field with no checks in code. Ranges and descriptions exist only as editor metadata.
 */
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.Data {
    [AttributeType]
    public sealed class MinimapViewAttributes : EntityBlueprintElement
    {
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(exposed: true, category: "Scale", group: "Minimap", description: "The scale of the prefab representing the unit on the minimap. 2 is twice as large as the unit would normally display.")]
        public float Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        [StreamableAssetTypeProperty(AssetBundleSubPath = "ui/minimap")]
        [PropertyMetadata(exposed: true, category: "Minimap Prefab", group: "Minimap", description: "The prefab used to display the unit on the minimap.")]
        public StreamableAssetDescriptor ViewPrefabAsset
        {
            get { return viewPrefabAsset; }
            set { viewPrefabAsset = value; }
        }

        [StreamableAssetTypeProperty(AssetBundleSubPath = "ui/tacticalmap")]
        [PropertyMetadata(exposed: true, category: "Tac Map Prefab", group: "Tactical Map", description: "The prefab used to display the unit on the tactical map.")]
        public StreamableAssetDescriptor TacticalMapPrefabAsset
        {
            get { return tacticalMapPrefabAsset; }
            set { tacticalMapPrefabAsset = value; }
        }

        [StreamableAssetTypeProperty(AssetBundleSubPath = "ui/icons")]
        [PropertyMetadata(exposed: true, category: "Icon to Display", group: "Minimap", description: "The optional icon the minimap prefab can display.")]
        public StreamableAssetDescriptor MinimapIcon
        {
            get { return minimapIcon; }
            set { minimapIcon = value; }
        }

        /// <summary>
        /// Unlike the targeting filter references elsewhere, this one is not marked required, so it
        /// may be left unset.
        /// </summary>
        [PropertyMetadata(exposed: true, category: "Diplomacy Override", description: "An override to apply to the current diplomacy state, to determine what allegiance color the minimap icon uses.")]
        public Reference<DiplomacyStateViewOverrideAttributes> DiplomacyOverride
        {
            get { return diplomacyOverride; }
            set { diplomacyOverride = value; }
        }
        
        /// <summary>
        /// No constructor or initializer sets this, so a new instance has scale 0 unless loaded
        /// data supplies a value.
        /// </summary>
        private float scale;
        private StreamableAssetDescriptor viewPrefabAsset;
        private StreamableAssetDescriptor tacticalMapPrefabAsset;
        private StreamableAssetDescriptor minimapIcon;
        private Reference<DiplomacyStateViewOverrideAttributes> diplomacyOverride;
    }
}

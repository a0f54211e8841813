/*
 * Builds one CSV row per entity blueprint by gathering the rows of its production, mover, sight,
 * loadout, armor and weapon attributes from their own exporters and joining them after the name
 * and editor display name columns. Header and row put the sections in the same order, so each
 * value lands under its heading. A name comparer lets the rows be sorted.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.IO;
using Carbon.Core.IO.Archives;
using Carbon.Core.IO.Archives.Zip;
using Carbon.Core.IO.Streams;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Core.Pipeline.Planets;
using Carbon.Core.Collections;
using Carbon.Simulation.Data;
using Carbon.Core.Text;

namespace Carbon.Simulation
{
    public struct EntityBlueprintCSVEntry : IAttributeCSVEntry<EntityBlueprint>
    {
        /// <summary>
        /// Heading of the second column, which holds the blueprint's editor display name.
        /// </summary>
        private const string kEditorDisplayNameHeader = "Editor Display Name";

        public string Name;
        public string EditorDisplayName;
        public ProductionAttributesCSVEntry ProductionAttributes;
        public MoverAttributesCSVEntry      MoverAttributes;
        public SightAttributesCSVEntry      SightAttributes;
        public InventoryLoadoutAttributesCSVEntry InventoryLoadoutAttributes;
        public ArmorAttributesCSVEntry      ArmorAttributes;
        public WeaponEntityArrayAttributesCSVEntry WeaponEntityArrayAttributes;

        /// <summary>
        /// Must list sections in the same order as ToCSVString; moving one only here would shift
        /// every later column under the wrong heading.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetCSVHeader()
        {
            string production = ProductionAttributes.GetCSVHeader();
            string mover      = MoverAttributes     .GetCSVHeader();
            string sight      = SightAttributes     .GetCSVHeader();
            string loadout    = InventoryLoadoutAttributes     .GetCSVHeader();
            string armor      = ArmorAttributes     .GetCSVHeader();
            string weapons    = WeaponEntityArrayAttributes     .GetCSVHeader();

            string res        = StringUtils.Concatenate("Name", kEditorDisplayNameHeader, production, mover, sight, loadout, armor, weapons);
            return res;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ToCSVString()
        {
            string production = ProductionAttributes.ToCSVString();
            string mover      = MoverAttributes     .ToCSVString();
            string sight      = SightAttributes     .ToCSVString();
            string loadout    = InventoryLoadoutAttributes     .ToCSVString();
            string armor      = ArmorAttributes     .ToCSVString();
            string weapons    = WeaponEntityArrayAttributes     .ToCSVString();

            // Name and EditorDisplayName come first to match the Name and Editor Display Name
            // headings.
            string res        = StringUtils.Concatenate(Name, EditorDisplayName, production, mover, sight, loadout, armor, weapons);
            return res;
        }

        /// <summary>
        /// Ordinal comparison uses raw character codes, so case matters and "Zebra" sorts before
        /// "apple".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int CompareByName(IAttributeCSVEntry<EntityBlueprint> lhs, IAttributeCSVEntry<EntityBlueprint> rhs)
                      => string.CompareOrdinal(lhs.Name, rhs.Name);

        /// <summary>
        /// A comparer that compares the Name of the entity attributes. The result is sorting entities attributes by alphabetical order
        /// </summary>
        public static readonly IComparer<IAttributeCSVEntry<EntityBlueprint>> AlphabeticalByName = new Comparer<IAttributeCSVEntry<EntityBlueprint>>(CompareByName);
    }

    public sealed class EntityBlueprintCSVExporter : AttributeCSVExporterBase<EntityBlueprint>
    {
        /// <summary>
        /// Written in place of a display name that is null, empty or only whitespace.
        /// </summary>
        private const string kNoEditorDisplayName = "None";

        /// <summary>
        /// Passes the service through so GetEntry can fetch each sub-exporter from it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IAttributeCSVEntry<EntityBlueprint> GetCSVEntry(AttributeCSVExporterService service, EntityBlueprint obj)
        {
            return GetEntry(service, obj);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityBlueprintCSVEntry GetEntry(AttributeCSVExporterService service, EntityBlueprint obj)
        {
            // Each section comes from the exporter the service returns for that attribute type;
            // the loadout section reads the value behind the blueprint's LoadoutAttributes
            // reference.
            EntityBlueprintCSVEntry AttributesAndData = new EntityBlueprintCSVEntry
            {
                Name                        = obj.Name.ToString(),
                EditorDisplayName           = StringUtils.IsNullOrEmptyOrWhiteSpace(obj.BlueprintMetadata.DisplayName) ? kNoEditorDisplayName : obj.BlueprintMetadata.DisplayName, 
                ProductionAttributes        = ProductionAttributesCSVExporter.GetEntry(service.GetAttributeCSVExporter<ProductionAttributesCSVExporter>(), obj.ProductionAttributes),
                MoverAttributes             = MoverAttributesCSVExporter.GetEntry(service.GetAttributeCSVExporter<MoverAttributesCSVExporter>(), obj.MoverAttributes),
                SightAttributes             = SightAttributesCSVExporter.GetEntry(service.GetAttributeCSVExporter<SightAttributesCSVExporter>(), obj.SightAttributes),
                InventoryLoadoutAttributes  = InventoryLoadoutAttributesCSVExporter.GetEntry(service.GetAttributeCSVExporter<InventoryLoadoutAttributesCSVExporter>(), obj.LoadoutAttributes.Value),
                ArmorAttributes             = ArmorAttributesCSVExporter.GetEntry(service.GetAttributeCSVExporter<ArmorAttributesCSVExporter>(), obj.ArmorAttributes),
                WeaponEntityArrayAttributes = WeaponEntityArrayAttributesCSVExporter.GetEntry(service.GetAttributeCSVExporter<WeaponEntityArrayAttributesCSVExporter>(), obj.WeaponEntityArrayAttributes),
            };
            return AttributesAndData;
        }
    }
}

/*
 * Registers the CSV exporters for mover, sight, inventory loadout, armor, weapon array and shape
 * attributes with the exporter service. Each registration replaces any exporter already held for
 * that attribute type, so calling this again still leaves one exporter per type.
 */
using Carbon.Core;
using Carbon.Core.IO;
using Carbon.Core.IO.Archives;
using Carbon.Core.IO.Archives.Zip;
using Carbon.Core.IO.Streams;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Core.Pipeline.Planets;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;


namespace Carbon.Simulation
{
    public static class SimulationAttributeExport
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RegisterExporters(AttributeCSVExporterService service)
        {
            // The whole-blueprint and production exporters read another version's data; they stay
            // out of the build and are not registered.
            service.RegisterOrReplaceCSVExporter<MoverAttributes, MoverAttributesCSVExporter>();
            service.RegisterOrReplaceCSVExporter<SightAttributes, SightAttributesCSVExporter>();
            service.RegisterOrReplaceCSVExporter<InventoryLoadoutAttributes, InventoryLoadoutAttributesCSVExporter>();
            service.RegisterOrReplaceCSVExporter<ArmorAttributes, ArmorAttributesCSVExporter>();
            service.RegisterOrReplaceCSVExporter<WeaponEntityArrayAttributes, WeaponEntityArrayAttributesCSVExporter>();
            service.RegisterOrReplaceCSVExporter<ShapeAttributes, ShapeAttributesCSVExporter>();
        }
    }
}

/*
 * Turns a production attribute into CSV columns: a quantity and a per-second delta column for
 * every inventory type in the database, then the production time. The exporter loads the inventory
 * types once in Initialize, and GetEntry places each cost at the position of its inventory type,
 * so every row has the same column layout whichever costs a production declares.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.IO;
using Carbon.Core.IO.Archives;
using Carbon.Core.IO.Archives.Zip;
using Carbon.Core.IO.Streams;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Core.Pipeline.Planets;
using Carbon.Core.Collections;
using Carbon.Core.Text;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public struct ProductionAttributesCSVEntry : IAttributeCSVEntry<ProductionAttributes>
    {
        /// <summary>
        /// A static field never assigned here, so it holds default values with a null Costs
        /// collection.
        /// </summary>
        public static ProductionAttributesCSVEntry kDefault;
        public Collection<InventoryCostCSVEntry>  Costs;
        public float ProductionTime;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetCSVHeader()
        {
            string res = string.Empty;
            // Each cost adds two headings, "Cost <type> Quantity" and "Cost <type> Delta"; with no
            // costs the header is just ", ProductionTime".
            for (int i = 0; i < Costs.Count; i++)
                res = StringUtils.Concatenate(res, ", ", string.Concat("Cost ", Costs[i].InventoryType.ToStorageString(), " Quantity, Cost ", Costs[i].InventoryType.ToStorageString(), " Delta"));
            return string.Concat(res, ", ProductionTime");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ToCSVString()
        {
            string res      = string.Empty;
            // Emits quantity then delta for each cost, matching the heading pair order in
            // GetCSVHeader.
            for(int i = 0; i < Costs.Count; i++)
                res = StringUtils.Concatenate(res, ", ", string.Concat(Costs[i].Quantity.ToStorageString(), ", ", Costs[i].QuantityDeltaPerSecond.ToStorageString()));
            return string.Concat(res, ", ", ProductionTime.ToStorageString());
        }
    }

    public sealed class ProductionAttributesCSVExporter : AttributeCSVExporterBase<ProductionAttributes>
    {
        public Collection<InventoryAttributes> InventoryTypes;

        /// <summary>
        /// Must run before GetEntry, which sizes and indexes the costs by this list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Initialize(IEditableAttributeDatabase db)
        {
            this.InventoryTypes = db.GetAll<InventoryAttributes>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IAttributeCSVEntry<ProductionAttributes> GetCSVEntry(AttributeCSVExporterService service, ProductionAttributes obj)
        {
            return GetEntry(this, obj);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ProductionAttributesCSVEntry GetEntry(ProductionAttributesCSVExporter exporter, ProductionAttributes obj)
        {
            ProductionAttributesCSVEntry UnitProduction = new ProductionAttributesCSVEntry
            {
                Costs                        = new Collection<InventoryCostCSVEntry>(exporter.InventoryTypes.Count),
                ProductionTime               = obj.Duration.ToFloat()
            };

            // Pre-fills one default cost per inventory type so every type keeps a fixed column
            // even when the production declares no cost for it.
            for (int i = 0; i < exporter.InventoryTypes.Count; ++i)
            {
                UnitProduction.Costs.Add(InventoryCostCSVEntry.kDefault);
            }

            for (int i = 0; i < obj.Costs.Count; ++i)
            {
                int index = -1;
                // Finds the column of this cost by matching its inventory type against the
                // database list; with types [A, B, C] a cost in B lands at index 1.
                for (int j = 0; j < exporter.InventoryTypes.Count; ++j)
                    if (obj.Costs[i].InventoryType == exporter.InventoryTypes[j])
                    {
                        index = j;
                        break;
                    }

                UnitProduction.Costs[index] = new InventoryCostCSVEntry { InventoryType = obj.Costs[i].InventoryType, Quantity = obj.Costs[i].Quantity.ToFloat(), QuantityDeltaPerSecond = obj.Costs[i].QuantityDeltaPerSecond.ToFloat() };
            }

            return UnitProduction;
        }
    }
}

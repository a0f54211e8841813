/*
 * Converts armor data into its two-column entry. Null armor gives the "None"/0 default; otherwise
 * the entry holds the referenced armor type's name and the amount converted to float.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public sealed class ArmorAttributesCSVExporter : AttributeCSVExporterBase<ArmorAttributes>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override IAttributeCSVEntry<ArmorAttributes> GetCSVEntry(AttributeCSVExporterService service, ArmorAttributes obj)
		{
			return GetEntry(obj);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ArmorAttributesCSVEntry GetEntry(ArmorAttributes obj)
		{
			if (obj == null)
			{
				return ArmorAttributesCSVEntry.kDefault;
			}

			// A null reference and a reference with no target both leave armorType null, and the
			// entry then falls back to "None" instead of throwing.
			ArmorTypeAttributes armorType = obj.ArmorType?.Target;
			return new ArmorAttributesCSVEntry
			{
				ArmorType = armorType == null ? ArmorAttributesCSVEntry.kDefault.ArmorType : armorType.ArmorName,
				ArmorAmount = (float)obj.ArmorAmount,
			};
		}
	}
}

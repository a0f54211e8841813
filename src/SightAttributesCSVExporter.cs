/*
 * Maps sight data to its single-column entry. Null gives the zero-range default; otherwise the
 * sight range is converted to float.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{

	public sealed class SightAttributesCSVExporter : AttributeCSVExporterBase<SightAttributes>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override IAttributeCSVEntry<SightAttributes> GetCSVEntry(AttributeCSVExporterService service, SightAttributes obj)
		{
			return GetEntry(obj);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static SightAttributesCSVEntry GetEntry(SightAttributes obj)
		{
			if (obj == null)
			{
				return SightAttributesCSVEntry.kDefault;
			}

			return new SightAttributesCSVEntry { SightRange = (float)obj.SightRange };
		}
	}
}

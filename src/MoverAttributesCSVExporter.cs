/*
 * Maps mover data to its single-column entry. Null gives the zero-speed default; otherwise the
 * maximum speed is converted to float for printing.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{

	public sealed class MoverAttributesCSVExporter : AttributeCSVExporterBase<MoverAttributes>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override IAttributeCSVEntry<MoverAttributes> GetCSVEntry(AttributeCSVExporterService service, MoverAttributes obj)
		{
			return GetEntry(obj);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static MoverAttributesCSVEntry GetEntry(MoverAttributes obj)
		{
			if (obj == null)
			{
				return MoverAttributesCSVEntry.kDefault;
			}

			return new MoverAttributesCSVEntry { MaximumSpeed = (float)obj.MaximumSpeed };
		}
	}
}

/*
 * Maps shape data to its single-column entry. Null gives the zero-radius default; otherwise the
 * radius is converted to float.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{

	public sealed class ShapeAttributesCSVExporter : AttributeCSVExporterBase<ShapeAttributes>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override IAttributeCSVEntry<ShapeAttributes> GetCSVEntry(AttributeCSVExporterService service, ShapeAttributes obj)
		{
			return GetEntry(obj);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ShapeAttributesCSVEntry GetEntry(ShapeAttributes obj)
		{
			if (obj == null)
			{
				return ShapeAttributesCSVEntry.kDefault;
			}

			return new ShapeAttributesCSVEntry { Radius = (float)obj.Radius };
		}
	}
}

using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{

	/// <summary>
	/// Exports movement as a single maximum speed column.
	/// </summary>
	public sealed class MoverAttributesCSVExporter : AttributeCSVExporterBase<MoverAttributes>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override IAttributeCSVEntry<MoverAttributes> GetCSVEntry(AttributeCSVExporterService service, MoverAttributes obj)
		{
			throw null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static MoverAttributesCSVEntry GetEntry(MoverAttributes obj)
		{
			throw null;
		}
	}
}

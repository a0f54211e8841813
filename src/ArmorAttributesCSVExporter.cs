using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Exports armor as a type name and amount.
	/// </summary>
	public sealed class ArmorAttributesCSVExporter : AttributeCSVExporterBase<ArmorAttributes>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override IAttributeCSVEntry<ArmorAttributes> GetCSVEntry(AttributeCSVExporterService service, ArmorAttributes obj)
		{
			throw null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ArmorAttributesCSVEntry GetEntry(ArmorAttributes obj)
		{
			throw null;
		}
	}
}

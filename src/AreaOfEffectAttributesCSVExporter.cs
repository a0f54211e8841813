using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{

	/// <summary>
	/// Builds area-of-effect rows by delegating the area itself to the area exporter's rows.
	/// </summary>
	public sealed class AreaOfEffectAttributesCSVExporter : AttributeCSVExporterBase<AreaOfEffectAttributes>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override IAttributeCSVEntry<AreaOfEffectAttributes> GetCSVEntry(AttributeCSVExporterService service, AreaOfEffectAttributes obj)
		{
			throw null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static AreaOfEffectAttributesCSVEntry GetEntry(AreaOfEffectAttributes obj)
		{
			throw null;
		}
	}
}

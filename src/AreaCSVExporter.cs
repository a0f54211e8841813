using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Turns any AreaBase into the entry type for its concrete shape.
	/// </summary>
	public sealed class AreaCSVExporter : AttributeCSVExporterBase<AreaBase>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override IAttributeCSVEntry<AreaBase> GetCSVEntry(AttributeCSVExporterService service, AreaBase obj)
		{
			throw null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IAttributeCSVEntry<AreaBase> GetEntry(AreaBase obj)
		{
			throw null;
		}
	}
}

/*
 * Builds the area-of-effect entry by resolving the referenced shape and handing it to the shape
 * exporter; null area data gives the shared default.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{

	public sealed class AreaOfEffectAttributesCSVExporter : AttributeCSVExporterBase<AreaOfEffectAttributes>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override IAttributeCSVEntry<AreaOfEffectAttributes> GetCSVEntry(AttributeCSVExporterService service, AreaOfEffectAttributes obj)
		{
			return GetEntry(obj);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static AreaOfEffectAttributesCSVEntry GetEntry(AreaOfEffectAttributes obj)
		{
			if (obj == null)
			{
				return AreaOfEffectAttributesCSVEntry.kDefault;
			}

			// A missing shape reference makes this null, which the shape exporter maps to the
			// zero-radius circle entry.
			return new AreaOfEffectAttributesCSVEntry { Area = AreaCSVExporter.GetEntry(obj.Shape?.Target) };
		}
	}
}

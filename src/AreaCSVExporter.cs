/*
 * Turns an area shape into a one-column CSV entry chosen by the shape's concrete type. Both the
 * exporter service path and callers that already hold a shape go through the static GetEntry.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public sealed class AreaCSVExporter : AttributeCSVExporterBase<AreaBase>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override IAttributeCSVEntry<AreaBase> GetCSVEntry(AttributeCSVExporterService service, AreaBase obj)
		{
			return GetEntry(obj);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IAttributeCSVEntry<AreaBase> GetEntry(AreaBase obj)
		{
			// Each shape exports its reach: a cone its length, a ring its outer radius.
			switch (obj)
			{
				case AreaCircleAttributes circle:
					return new AreaCircleCSVEntry { Radius = (float)circle.Radius };
				case AreaConeAttributes cone:
					return new AreaConeCSVEntry { Radius = (float)cone.Length };
				case AreaRectAttributes rect:
					return new AreaRectCSVEntry { Length = (float)rect.Length };
				case AreaRingAttributes ring:
					return new AreaRingCSVEntry { Radius = (float)ring.OuterRadius };
				// Any other type, and also null (type patterns never match null), falls to the
				// shared zero-radius circle entry. The header is then still the single column
				// Radius.
				default:
					return AreaCircleCSVEntry.kDefault;
			}
		}
	}
}

using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Exports one weapon; the modifier exporter fixes armor column order.
	/// </summary>
	public sealed class WeaponAttributesCSVExporter : AttributeCSVExporterBase<WeaponAttributes>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override IAttributeCSVEntry<WeaponAttributes> GetCSVEntry(AttributeCSVExporterService service, WeaponAttributes obj)
		{
			throw null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static WeaponAttributesCSVEntry GetEntry(WeaponDamageModifierAttributesCSVExporter modifierExporter, WeaponAttributes obj)
		{
			throw null;
		}
	}
}

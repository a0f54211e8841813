using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Exports a unit's weapons, reading each weapon from its entity blueprint.
	/// </summary>
	public sealed class WeaponEntityArrayAttributesCSVExporter : AttributeCSVExporterBase<WeaponEntityArrayAttributes>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override IAttributeCSVEntry<WeaponEntityArrayAttributes> GetCSVEntry(AttributeCSVExporterService service, WeaponEntityArrayAttributes obj)
		{
			throw null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static WeaponEntityArrayAttributesCSVEntry GetEntry(WeaponDamageModifierAttributesCSVExporter modifierExporter, WeaponEntityArrayAttributes obj)
		{
			throw null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static WeaponAttributesCSVEntry GetEntryForWeaponBlueprint(WeaponDamageModifierAttributesCSVExporter modifierExporter, EntityBlueprint weaponBlueprint)
		{
			throw null;
		}
	}
}

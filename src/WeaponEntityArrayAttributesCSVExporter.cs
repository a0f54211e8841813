/*
 * Builds a weapon-array row from the primary weapon and the first two secondary bindings. Each
 * binding is resolved to its blueprint's weapon data and converted by the weapon exporter. The
 * damage-modifier exporter comes from the service, so every weapon slot gets the same armor
 * columns.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline;
using Carbon.Core.Collections;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public sealed class WeaponEntityArrayAttributesCSVExporter : AttributeCSVExporterBase<WeaponEntityArrayAttributes>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override IAttributeCSVEntry<WeaponEntityArrayAttributes> GetCSVEntry(AttributeCSVExporterService service, WeaponEntityArrayAttributes obj)
		{
			return GetEntry(service.GetAttributeCSVExporter<WeaponDamageModifierAttributesCSVExporter>(), obj);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static WeaponEntityArrayAttributesCSVEntry GetEntry(WeaponDamageModifierAttributesCSVExporter modifierExporter, WeaponEntityArrayAttributes obj)
		{
			// The primary weapon and a fixed number of secondaries get columns, unused ones the
			// default weapon's, so every row is as wide as the header.
			var entry = new WeaponEntityArrayAttributesCSVEntry
			{
				PrimaryWeapon = GetEntryForWeaponBlueprint(modifierExporter, obj?.PrimaryWeapon?.Blueprint?.Target),
				SecondaryWeapons = new Collection<WeaponAttributesCSVEntry>(WeaponEntityArrayAttributesCSVEntry.kNumberOfSecondaryWeaponsToExport),
			};
			// The primary is counted only when its blueprint resolves.
			if (obj?.PrimaryWeapon?.Blueprint?.Target != null)
			{
				++entry.WeaponCount;
			}

			// A null array is replaced by an empty one, so the counting and indexing below need no
			// further null checks.
			SecondaryWeaponBinding[] secondaries = obj?.SecondaryWeapons ?? new SecondaryWeaponBinding[0];
			// Every secondary binding is counted, even past the exported slots: a primary plus
			// three secondaries gives WeaponCount 4 but only two secondary column groups.
			entry.WeaponCount += secondaries.Length;
			for (int i = 0; i < WeaponEntityArrayAttributesCSVEntry.kNumberOfSecondaryWeaponsToExport; ++i)
			{
				// Slots beyond the bindings, and bindings with no resolved blueprint, get null and
				// so the zero-valued weapon entry.
				EntityBlueprint blueprint = i < secondaries.Length ? secondaries[i].Blueprint?.Target : null;
				entry.SecondaryWeapons.Add(GetEntryForWeaponBlueprint(modifierExporter, blueprint));
			}

			return entry;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static WeaponAttributesCSVEntry GetEntryForWeaponBlueprint(WeaponDamageModifierAttributesCSVExporter modifierExporter, EntityBlueprint weaponBlueprint)
		{
			// A null blueprint skips the element lookup and passes null on, which yields the
			// zero-valued weapon entry with its armor slots.
			return WeaponAttributesCSVExporter.GetEntry(modifierExporter, weaponBlueprint?.FindElement<WeaponAttributes>());
		}
	}
}

/*
 * Loads all armor types, sorts them by ordinal name, and publishes both the sorted list and their
 * names. This sets the order of the per-armor modifier columns for every weapon. Initialize must
 * run before the weapon or weapon-array exporters read ArmorTypes. The static GetEntry converts a
 * single modifier, giving an empty armor name and an Add of 0 for null.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public sealed class WeaponDamageModifierAttributesCSVExporter : AttributeCSVExporterBase<WeaponDamageModifierAttributes>
	{
		public static IComparer<ArmorTypeAttributes> ArmorTypeByAlphabetical;
		public Collection<ArmorTypeAttributes> ArmorTypes;

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static int CompareByArmorTypeName(ArmorTypeAttributes a, ArmorTypeAttributes b)
		{
			return string.CompareOrdinal(a.ArmorName, b.ArmorName);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Initialize(IEditableAttributeDatabase db)
		{
			ArmorTypes = db.GetAll<ArmorTypeAttributes>();
			ArmorTypes.Sort(ArmorTypeByAlphabetical);
			// Cleared before refilling, so running Initialize again leaves one name per armor type
			// rather than duplicates.
			WeaponDamageModifierAttributesCSVEntry.ArmorTypeNames.Clear();
			for (int i = 0; i < ArmorTypes.Count; ++i)
			{
				WeaponDamageModifierAttributesCSVEntry.ArmorTypeNames.Add(ArmorTypes[i].ArmorName);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override IAttributeCSVEntry<WeaponDamageModifierAttributes> GetCSVEntry(AttributeCSVExporterService service, WeaponDamageModifierAttributes obj)
		{
			return GetEntry(obj);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static WeaponDamageModifierAttributesCSVEntry GetEntry(WeaponDamageModifierAttributes obj)
		{
			if (obj == null)
			{
				return WeaponDamageModifierAttributesCSVEntry.kDefault;
			}

			// An unresolved armor reference gives the default's empty name.
			ArmorTypeAttributes armorType = obj.ArmorType?.Target;
			return new WeaponDamageModifierAttributesCSVEntry
			{
				ArmorType = armorType == null ? WeaponDamageModifierAttributesCSVEntry.kDefault.ArmorType : armorType.ArmorName,
				DamageModifier = (float)obj.DamageModifier,
				DamageOperator = obj.DamageOperator,
			};
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static WeaponDamageModifierAttributesCSVExporter()
		{
			ArmorTypeByAlphabetical = Comparer<ArmorTypeAttributes>.Create(CompareByArmorTypeName);
		}
	}
}

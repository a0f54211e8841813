/*
 * Gives each armor type two columns, the modifier value and its operator, with headers prefixed by
 * the armor name. For example, the header is "Heavy DamageModifier, Heavy DamageOperator" and the
 * row is "0.5, Add".
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public struct WeaponDamageModifierAttributesCSVEntry : IAttributeCSVEntry<WeaponDamageModifierAttributes>, IAttributeCSVEntry
	{
		/// <summary>
		/// Armor type names in sorted order, refilled by the modifier exporter's Initialize; this
		/// entry's own methods do not read it.
		/// </summary>
		public static Collection<string> ArmorTypeNames;
		public static readonly WeaponDamageModifierAttributesCSVEntry kDefault;
		public string ArmorType;
		public float DamageModifier;
		public DamageModifierOperator DamageOperator;
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetCSVHeader()
		{
			// With the default's empty ArmorType this yields " DamageModifier,  DamageOperator".
			return string.Concat(ArmorType, " ", nameof(DamageModifier), ", ", ArmorType, " ", nameof(DamageOperator));
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string ToCSVString()
		{
			return string.Concat(DamageModifier.ToString(CultureInfo.InvariantCulture), ", ", DamageOperator.ToString());
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		static WeaponDamageModifierAttributesCSVEntry()
		{
			ArmorTypeNames = new Collection<string>();
			// Adding nothing leaves the damage unchanged.
			kDefault = new WeaponDamageModifierAttributesCSVEntry { ArmorType = string.Empty, DamageModifier = 0f, DamageOperator = DamageModifierOperator.Add };
		}
	}
}

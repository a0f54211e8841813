/*
 * Exports an entity's weapons as a weapon count, then the primary weapon's columns, then each
 * secondary weapon's. Every weapon header is prefixed by its slot so the repeated column names
 * stay distinct. The static constructor also sets the weapon entry's shared default and builds
 * this type's default from two copies of it. Row values are joined in the same order as the
 * headers but without prefixes.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{

	public struct WeaponEntityArrayAttributesCSVEntry : IAttributeCSVEntry<WeaponEntityArrayAttributes>, IAttributeCSVEntry
	{
		/// <summary>
		/// Constant slot count that keeps the column layout identical across entities; the exporter
		/// pads or cuts the secondaries to it.
		/// </summary>
		public const int kNumberOfSecondaryWeaponsToExport = 2;
		public static readonly WeaponEntityArrayAttributesCSVEntry kDefault;
		public int WeaponCount;
		public WeaponAttributesCSVEntry PrimaryWeapon;
		public Collection<WeaponAttributesCSVEntry> SecondaryWeapons;
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetCSVHeader()
		{
			// The weapons' columns share names, so each is prefixed with the weapon it belongs to.
			var columns = new List<string> { nameof(WeaponCount), Prefixed(nameof(PrimaryWeapon), PrimaryWeapon.GetCSVHeader()) };
			for (int i = 0; i < SecondaryWeapons.Count; ++i)
			{
				columns.Add(Prefixed(string.Concat("SecondaryWeapon", (i + 1).ToString(CultureInfo.InvariantCulture)), SecondaryWeapons[i].GetCSVHeader()));
			}

			return string.Join(", ", columns);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string ToCSVString()
		{
			var columns = new List<string> { WeaponCount.ToString(CultureInfo.InvariantCulture), PrimaryWeapon.ToCSVString() };
			for (int i = 0; i < SecondaryWeapons.Count; ++i)
			{
				columns.Add(SecondaryWeapons[i].ToCSVString());
			}

			return string.Join(", ", columns);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		static WeaponEntityArrayAttributesCSVEntry()
		{
			// The weapon entry has no set-up of its own: its default (no weapon) is made here.
			WeaponAttributesCSVEntry.kDefault = new WeaponAttributesCSVEntry
			{
				AreaOfEffect = AreaOfEffectAttributesCSVEntry.kDefault,
				DamageModifiers = new Collection<WeaponDamageModifierAttributesCSVEntry>(),
			};
			// Example: with two slots the default header runs WeaponCount, then
			// PrimaryWeapon-prefixed, SecondaryWeapon1-prefixed and SecondaryWeapon2-prefixed
			// column groups.
			var secondaries = new Collection<WeaponAttributesCSVEntry>(kNumberOfSecondaryWeaponsToExport);
			for (int i = 0; i < kNumberOfSecondaryWeaponsToExport; ++i)
			{
				secondaries.Add(WeaponAttributesCSVEntry.kDefault);
			}

			kDefault = new WeaponEntityArrayAttributesCSVEntry { WeaponCount = 0, PrimaryWeapon = WeaponAttributesCSVEntry.kDefault, SecondaryWeapons = secondaries };
		}

		private static string Prefixed(string prefix, string header)
		{
			// Example: prefix "SecondaryWeapon1" and header "Amount, Operator" give
			// "SecondaryWeapon1 Amount, SecondaryWeapon1 Operator". The split relies on every
			// sub-header joining its columns with exactly ", ".
			string[] columns = header.Split(", ");
			for (int i = 0; i < columns.Length; ++i)
			{
				columns[i] = string.Concat(prefix, " ", columns[i]);
			}

			return string.Join(", ", columns);
		}
	}
}

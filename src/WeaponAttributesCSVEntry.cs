/*
 * Flattens one weapon into eleven named columns, with the area-of-effect column inserted after
 * AttackRate and two columns per armor-type damage modifier at the end. Header and row build their
 * lists in the same order, so a column added to one must go at the same position in the other.
 * Numbers print in invariant culture and the operator by its enum name.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{

	public struct WeaponAttributesCSVEntry : IAttributeCSVEntry<WeaponAttributes>, IAttributeCSVEntry
	{
		/// <summary>
		/// Not readonly because WeaponEntityArrayAttributesCSVEntry's static constructor assigns
		/// it, with an empty modifier list.
		/// </summary>
		public static WeaponAttributesCSVEntry kDefault;
		public float Amount;
		public VitalsOperator Operator;
		public float AttackRate;
		public AreaOfEffectAttributesCSVEntry AreaOfEffect;
		public float MaxRange;
		public float MinRange;
		public float WindupTime;
		public float BurstTime;
		public float CooldownTime;
		public int Frequency;
		public float ReloadTime;
		public int ShotsPerBurst;
		public Collection<WeaponDamageModifierAttributesCSVEntry> DamageModifiers;
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetCSVHeader()
		{
			var columns = new List<string>
			{
				nameof(Amount), nameof(Operator), nameof(AttackRate), AreaOfEffect.GetCSVHeader(), nameof(MaxRange), nameof(MinRange),
				nameof(WindupTime), nameof(BurstTime), nameof(CooldownTime), nameof(Frequency), nameof(ReloadTime), nameof(ShotsPerBurst),
			};
			// Example: with armor types Heavy and Light this adds "Heavy DamageModifier, Heavy
			// DamageOperator" and then "Light DamageModifier, Light DamageOperator".
			for (int i = 0; i < DamageModifiers.Count; ++i)
			{
				columns.Add(DamageModifiers[i].GetCSVHeader());
			}

			return string.Join(", ", columns);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string ToCSVString()
		{
			CultureInfo invariant = CultureInfo.InvariantCulture;
			var columns = new List<string>
			{
				Amount.ToString(invariant), Operator.ToString(), AttackRate.ToString(invariant), AreaOfEffect.ToCSVString(), MaxRange.ToString(invariant),
				MinRange.ToString(invariant), WindupTime.ToString(invariant), BurstTime.ToString(invariant), CooldownTime.ToString(invariant),
				Frequency.ToString(invariant), ReloadTime.ToString(invariant), ShotsPerBurst.ToString(invariant),
			};
			// Modifier values are appended in the same slot order as their headers, so each value
			// sits under its armor type's columns.
			for (int i = 0; i < DamageModifiers.Count; ++i)
			{
				columns.Add(DamageModifiers[i].ToCSVString());
			}

			return string.Join(", ", columns);
		}
	}
}

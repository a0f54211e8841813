/*
 * Builds a weapon's entry with one damage-modifier slot per armor type, taking the armor list from
 * the modifier exporter so the weapon columns match the armor types it loaded. The exporter
 * service path and the weapon-array exporter both call the static GetEntry. The modifier exporter
 * must already be initialized, because its ArmorTypes list is read first.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public sealed class WeaponAttributesCSVExporter : AttributeCSVExporterBase<WeaponAttributes>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override IAttributeCSVEntry<WeaponAttributes> GetCSVEntry(AttributeCSVExporterService service, WeaponAttributes obj)
		{
			return GetEntry(service.GetAttributeCSVExporter<WeaponDamageModifierAttributesCSVExporter>(), obj);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static WeaponAttributesCSVEntry GetEntry(WeaponDamageModifierAttributesCSVExporter modifierExporter, WeaponAttributes obj)
		{
			// One modifier column group per armor type, in the modifier exporter's order; an armor type
			// the weapon has no modifier against keeps the default (no change).
			var modifiers = new Collection<WeaponDamageModifierAttributesCSVEntry>(modifierExporter.ArmorTypes.Count);
			for (int i = 0; i < modifierExporter.ArmorTypes.Count; ++i)
			{
				// kDefault is a struct, so this copy can take the armor name without altering the
				// shared default.
				WeaponDamageModifierAttributesCSVEntry modifier = WeaponDamageModifierAttributesCSVEntry.kDefault;
				modifier.ArmorType = modifierExporter.ArmorTypes[i].ArmorName;
				modifiers.Add(modifier);
			}

			if (obj == null)
			{
				// A null weapon still carries the per-armor modifier slots, so its row is as wide
				// as a real weapon's; all of its numbers stay 0.
				return new WeaponAttributesCSVEntry { AreaOfEffect = AreaOfEffectAttributesCSVEntry.kDefault, DamageModifiers = modifiers };
			}

			if (obj.DamageModifiers != null)
			{
				foreach (WeaponDamageModifierAttributes modifier in obj.DamageModifiers)
				{
					// A modifier whose armor type is unresolved or not in the list is dropped. A
					// second modifier for the same armor type replaces the first.
					int index = modifierExporter.ArmorTypes.IndexOf(modifier.ArmorType?.Target);
					if (index >= 0)
					{
						modifiers[index] = WeaponDamageModifierAttributesCSVExporter.GetEntry(modifier);
					}
				}
			}

			return new WeaponAttributesCSVEntry
			{
				Amount = (float)obj.Amount,
				Operator = obj.Operator,
				AttackRate = (float)obj.AttackRate,
				AreaOfEffect = AreaOfEffectAttributesCSVExporter.GetEntry(obj.AreaOfEffectAction?.AreaOfEffect?.Target),
				MaxRange = (float)obj.MaxRange,
				MinRange = (float)obj.MinRange,
				WindupTime = (float)obj.WindupTime,
				BurstTime = (float)obj.BurstTime,
				CooldownTime = (float)obj.CooldownTime,
				Frequency = obj.Frequency,
				ReloadTime = (float)obj.ReloadTime,
				ShotsPerBurst = obj.ShotsPerBurst,
				DamageModifiers = modifiers,
			};
		}
	}
}

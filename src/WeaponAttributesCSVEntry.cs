using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{

	/// <summary>
	/// CSV row for a single weapon: its damage, timing, range, area and per-armor modifiers.
	/// </summary>
	public struct WeaponAttributesCSVEntry : IAttributeCSVEntry<WeaponAttributes>, IAttributeCSVEntry
	{
		/// <summary>
		/// Not readonly, unlike the other kDefault fields, so it can be reassigned.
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
		/// <summary>
		/// One entry per armor type, in the modifier exporter's order.
		/// </summary>
		public Collection<WeaponDamageModifierAttributesCSVEntry> DamageModifiers;
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetCSVHeader()
		{
			throw null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string ToCSVString()
		{
			throw null;
		}
	}
}

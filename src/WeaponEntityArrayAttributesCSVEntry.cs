using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{

	/// <summary>
	/// CSV row for a weapon array: the first weapon plus a fixed number of secondaries.
	/// </summary>
	public struct WeaponEntityArrayAttributesCSVEntry : IAttributeCSVEntry<WeaponEntityArrayAttributes>, IAttributeCSVEntry
	{
		/// <summary>
		/// Only this many secondary weapons get columns, so every row has the same width.
		/// </summary>
		public const int kNumberOfSecondaryWeaponsToExport = 2;
		public static readonly WeaponEntityArrayAttributesCSVEntry kDefault;
		public int WeaponCount;
		public WeaponAttributesCSVEntry PrimaryWeapon;
		public Collection<WeaponAttributesCSVEntry> SecondaryWeapons;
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
		[MethodImpl(MethodImplOptions.NoInlining)]
		static WeaponEntityArrayAttributesCSVEntry()
		{
			throw null;
		}
	}
}

/*
 * Gives armor two CSV columns, with the header "ArmorType, ArmorAmount" and a row such as "Heavy,
 * 2.5". The amount is formatted in invariant culture.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{

	public struct ArmorAttributesCSVEntry : IAttributeCSVEntry<ArmorAttributes>, IAttributeCSVEntry
	{
		public static readonly ArmorAttributesCSVEntry kDefault;
		public string ArmorType;
		public float ArmorAmount;
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetCSVHeader()
		{
			return string.Concat(nameof(ArmorType), ", ", nameof(ArmorAmount));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string ToCSVString()
		{
			return string.Concat(ArmorType, ", ", ArmorAmount.ToString(CultureInfo.InvariantCulture));
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		static ArmorAttributesCSVEntry()
		{
			// "None" is both the row value for missing armor and the fallback type name when an
			// armor type reference does not resolve.
			kDefault = new ArmorAttributesCSVEntry { ArmorType = "None", ArmorAmount = 0f };
		}
	}
}

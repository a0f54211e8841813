/*
 * One CSV column, MaximumSpeed, holding a mover's top speed as an invariant-culture float, e.g.
 * "4.5".
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{

	public struct MoverAttributesCSVEntry : IAttributeCSVEntry<MoverAttributes>, IAttributeCSVEntry
	{
		public static readonly MoverAttributesCSVEntry kDefault;
		public float MaximumSpeed;
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetCSVHeader()
		{
			return nameof(MaximumSpeed);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string ToCSVString()
		{
			return MaximumSpeed.ToString(CultureInfo.InvariantCulture);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		static MoverAttributesCSVEntry()
		{
			// Row written for entities without mover data: MaximumSpeed 0.
			kDefault = new MoverAttributesCSVEntry { MaximumSpeed = 0f };
		}
	}
}

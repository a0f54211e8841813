using System;
using System.Runtime.CompilerServices;
using Carbon.Core.IO.Streams;

namespace Carbon.Simulation
{
	/// <summary>
	/// Concrete pooled ability order with no state beyond its base class.
	/// </summary>
	public sealed class AbilityOrder : AbilityOrderBase
	{
		/// <summary>
		/// MANDATORY CONSTRUCTOR
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
		public AbilityOrder()
		{

		}
	}
}

/*
 * Base for simulation messages that sets delivery to reliable and tenancy to unique. Subclasses
 * inherit both unless they override them, and several messages here re-state Reliable.
 */
using System.Runtime.CompilerServices;
using Carbon.Network;

namespace Carbon.Simulation
{
	public abstract class SimMessageBase : SessionGameMessageBase
	{
		public override DatagramDeliveryRequirement DeliveryRequirement
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return DatagramDeliveryRequirement.Reliable; }
		}

		public override DatagramTenancyAttribute DeliveryTenancy
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return DatagramTenancyAttribute.Unique; }
		}
	}
}

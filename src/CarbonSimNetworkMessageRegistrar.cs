using System.Runtime.CompilerServices;
using Carbon.Network;

namespace Carbon.Simulation
{
	/// <summary>
	/// Registers the simulation's network message constructors with a factory.
	/// </summary>
	public static class CarbonSimNetworkMessageRegistrar
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Register(NetworkMessageFactory messageFactory)
		{
			messageFactory.RegisterMessageType(SimChecksumMessage.ConstructMessage);
			messageFactory.RegisterMessageType(SimCommandsMessage.ConstructMessage);
			messageFactory.RegisterMessageType(SimPlayerDropMessage.ConstructMessage);
			messageFactory.RegisterMessageType(SimRequestResendCommandsMessage.ConstructMessage);
		}

		/// <summary>
		/// Deregister must remove the same four constructors that Register adds. Keep the two lists
		/// in step when adding a message.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Deregister(NetworkMessageFactory messageFactory)
		{
			messageFactory.RemoveMessageType(SimChecksumMessage.ConstructMessage);
			messageFactory.RemoveMessageType(SimCommandsMessage.ConstructMessage);
			messageFactory.RemoveMessageType(SimPlayerDropMessage.ConstructMessage);
			messageFactory.RemoveMessageType(SimRequestResendCommandsMessage.ConstructMessage);
		}
	}
}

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
			// SimCommandsMessage is written against another version's command API and stays out of the build;
			// this version's commands travel in SessionGameMessageSim.
			messageFactory.RegisterMessageType(SessionGameMessageSim.ConstructMessage);
			messageFactory.RegisterMessageType(SimChecksumMessage.ConstructMessage);
			messageFactory.RegisterMessageType(SimPlayerDropMessage.ConstructMessage);
			messageFactory.RegisterMessageType(SimRequestResendCommandsMessage.ConstructMessage);
		}

		/// <summary>
		/// Deregister must remove the same constructors that Register adds. Keep the two lists
		/// in step when adding a message.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Deregister(NetworkMessageFactory messageFactory)
		{
			messageFactory.RemoveMessageType(SessionGameMessageSim.ConstructMessage);
			messageFactory.RemoveMessageType(SimChecksumMessage.ConstructMessage);
			messageFactory.RemoveMessageType(SimPlayerDropMessage.ConstructMessage);
			messageFactory.RemoveMessageType(SimRequestResendCommandsMessage.ConstructMessage);
		}
	}
}

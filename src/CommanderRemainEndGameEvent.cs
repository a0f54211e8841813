/*
 * Pooled external event carrying the network IDs of players who left, held in a collection that
 * each instance owns, which GetEvent fills and release empties.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Events;
using Carbon.Network;

namespace Carbon.Simulation
{
	public class CommanderRemainEndGameEvent : ExternalEvent<CommanderRemainEndGameEvent>
	{
		public Collection<NetworkPlayerID> LeftPlayers { get; private set; }

		static CommanderRemainEndGameEvent()
		{
			InitializePool(16);
		}

		[System.Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
		public CommanderRemainEndGameEvent()
		{
			LeftPlayers = new Collection<NetworkPlayerID>(6);
		}

		public override CommanderRemainEndGameEvent Clone()
		{
			return GetEvent(LeftPlayers);
		}

		public static CommanderRemainEndGameEvent GetEvent(Collection<NetworkPlayerID> leftPlayers)
		{
			var ev = Reserve();

			// AddRange appends, so an instance starts empty only because OnEventReleased clears
			// it. Clone copies this list into the new instance's own collection.
			ev.LeftPlayers.AddRange(leftPlayers);

			return ev;
		}

		protected override void OnEventReleased()
		{
			LeftPlayers.Clear();
		}
	}
}

/*
 * Pooled external event naming the commander entity that abandoned the game. Clone copies that
 * entity into a freshly reserved event, and release resets it to None.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
	public class CommanderAbandonGameEvent : ExternalEvent<CommanderAbandonGameEvent>
	{
		public Entity<Sim> AbandonCommander { get; private set; }

		static CommanderAbandonGameEvent()
		{
			InitializePool(16);
		}

		public override CommanderAbandonGameEvent Clone()
		{
			return GetEvent(AbandonCommander);
		}

		public static CommanderAbandonGameEvent GetEvent(Entity<Sim> abandonCommander)
		{
			var ev = Reserve();

			ev.AbandonCommander = abandonCommander;

			return ev;
		}

		protected override void OnEventReleased()
		{
			AbandonCommander = Entity<Sim>.None;
		}
	}
}

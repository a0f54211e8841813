/*
 * Pooled external event recording the winning and losing entities of a surrender. Clone reserves a
 * new event holding both, and release resets both to None.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
	public class CommanderSurrenderGameEvent : ExternalEvent<CommanderSurrenderGameEvent>
	{
		public Entity<Sim> WinningEntity { get; private set; }
		public Entity<Sim> LosingEntity { get; private set; }

		/// <summary>
		/// This event type reports false for IsCheckSum, overriding the base member.
		/// </summary>
		public override bool IsCheckSum => false;

		static CommanderSurrenderGameEvent()
		{
			InitializePool(16);
		}

		public override CommanderSurrenderGameEvent Clone()
		{
			return GetEvent(WinningEntity, LosingEntity);
		}

		public static CommanderSurrenderGameEvent GetEvent(Entity<Sim> winningEntity, Entity<Sim> losingEntity)
		{
			var ev = Reserve();

			ev.WinningEntity = winningEntity;
			ev.LosingEntity = losingEntity;

			return ev;
		}

		protected override void OnEventReleased()
		{
			WinningEntity = Entity<Sim>.None;
			LosingEntity = Entity<Sim>.None;
		}
	}
}

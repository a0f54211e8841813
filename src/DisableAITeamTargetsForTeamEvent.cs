/*
 * Pooled synchronous event carrying one team entity, set by GetEvent and reset to None on release.
 * Unlike the external events, it defines no Clone and no pool size.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public class DisableAITeamTargetsForTeamEvent : SynchronousEvent<DisableAITeamTargetsForTeamEvent>
	{
		public Entity<Sim> Team { get; private set; }

		[System.Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
		public DisableAITeamTargetsForTeamEvent()
		{ }

		public static DisableAITeamTargetsForTeamEvent GetEvent(Entity<Sim> team)
		{
			var evt = Reserve();
			evt.Team = team;
			return evt;
		}

		protected override void OnEventReleased()
		{
			Team = Entity<Sim>.None;
		}
	}
}

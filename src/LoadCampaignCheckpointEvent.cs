/*
 * Pooled event that carries the player's commander entity and a collection of commander entities
 * for loading a campaign checkpoint. GetEvent fills a reserved instance, Clone copies it into a
 * second one, and OnEventReleased resets it when it goes back to the pool.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Collections;
using Carbon.Core.Events;

namespace Carbon.Simulation 
{
	public sealed class LoadCampaignCheckpointEvent : ExternalEvent<LoadCampaignCheckpointEvent>
	{
		public Entity<Sim> PlayerCommander { get; private set; }

		public Collection<Entity<Sim>> CommandersCollection { get; private set; }

		static LoadCampaignCheckpointEvent()
		{
			// Runs once, before the type is first used, and sets up the shared pool with a count
			// of 2.
			AsynchronousEvent<LoadCampaignCheckpointEvent>.InitializePool( 2 );
		}

		public override LoadCampaignCheckpointEvent Clone()
		{
			// The clone holds its own collection, so releasing one event leaves the other's intact.
			return GetEvent( PlayerCommander, new Collection<Entity<Sim>>( CommandersCollection ) );
		}

		/// <summary>
		/// The event keeps the passed collection itself, not a copy, so that collection is emptied
		/// when this event is released.
		/// </summary>
		public static LoadCampaignCheckpointEvent GetEvent( Entity<Sim> playerCommander, Collection<Entity<Sim>> commandersCollection )
		{
			LoadCampaignCheckpointEvent newEvent = Reserve();
			newEvent.PlayerCommander = playerCommander;
			newEvent.CommandersCollection = commandersCollection;
			return newEvent;
		}

		protected override void OnEventReleased()
		{
			PlayerCommander = Entity<Sim>.None;
			CommandersCollection.Clear();
		}
	}
}

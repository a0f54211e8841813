/*
 * Pooled event carrying campaign progress: a checkpoint name, the player's commander, a collection
 * of commanders and a string-to-string dictionary of extra data. GetEvent fills a reserved
 * instance, Clone gives the copy its own collection and dictionary, and OnEventReleased resets
 * every field and empties both containers.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Collections;
using Carbon.Core.Events;
using System.Collections.Generic;

namespace Carbon.Simulation
{
	public sealed class SetCampaignProgressEvent : ExternalEvent<SetCampaignProgressEvent>
	{
		public string					CheckpointName			{ get; private set; }
		public Entity<Sim>				PlayerCommander			{ get; private set; }
		public Collection<Entity<Sim>>	CommandersCollection	{ get; private set; }
		public Dictionary<string,string>	SpecialDataDic			{ get; private set; }

		static SetCampaignProgressEvent()
		{
			AsynchronousEvent<SetCampaignProgressEvent>.InitializePool( 2 );
		}

		public override SetCampaignProgressEvent Clone()
		{
			// The clone holds its own collection and dictionary, so releasing one event leaves the
			// other's data intact.
			return GetEvent( CheckpointName, PlayerCommander, new Collection<Entity<Sim>>( CommandersCollection ), new Dictionary<string,string>( SpecialDataDic ) );
		}

		/// <summary>
		/// The collection and dictionary are stored as given, not copied, so the caller's objects
		/// are cleared when this event is released; pass fresh ones if they are still needed
		/// afterwards. Neither may be null, since release calls Clear on both.
		/// </summary>
		public static SetCampaignProgressEvent GetEvent( string checkpoint, Entity<Sim> playerCommander, Collection<Entity<Sim>> commandersCollection, Dictionary<string,string> specialDataDic )
		{
			SetCampaignProgressEvent newEvent = Reserve();
			newEvent.CheckpointName = checkpoint;
			newEvent.PlayerCommander = playerCommander;
			newEvent.CommandersCollection = commandersCollection;
			newEvent.SpecialDataDic = specialDataDic;
			return newEvent;
		}

		protected override void OnEventReleased()
		{
			// Reset to an empty string rather than null, so a reused event never holds a null
			// name.
			CheckpointName = string.Empty;
			PlayerCommander = Entity<Sim>.None;
			CommandersCollection.Clear();
			SpecialDataDic.Clear();
		}
	}
}

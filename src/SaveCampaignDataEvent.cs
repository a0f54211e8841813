/*
 * Pooled event with no data that marks a request to save campaign data.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation 
{
	public sealed class SaveCampaignDataEvent : ExternalEvent<SaveCampaignDataEvent>
	{
		static SaveCampaignDataEvent()
		{
			AsynchronousEvent<SaveCampaignDataEvent>.InitializePool( 2 );
		}

		public override SaveCampaignDataEvent Clone()
		{
			return GetEvent();
		}

		public static SaveCampaignDataEvent GetEvent()
		{
			return Reserve();
		}

		/// <summary>
		/// There is no payload, so nothing needs resetting before the instance is reused.
		/// </summary>
		protected override void OnEventReleased()
		{
		}
	}
}

/*
 * Pooled event that switches one of three campaign UI modes on or off, with an optional duration.
 * GetEvent fills a reserved instance, Clone rebuilds one from its values, and OnEventReleased
 * resets the flag and duration.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using System;

namespace Carbon.Simulation
{
	public sealed class TriggerUICampaignModeEvent : ExternalEvent<TriggerUICampaignModeEvent>
	{
		public Type			ModeType			{ get; private set; }
		public bool			IsActivation		{ get; private set; }
		public float		Duration            { get; private set; }

		/// <summary>
		/// The modes that can be switched; ModeType holds one of these.
		/// </summary>
		public enum Type
		{
			FadeOut,
			Letterbox,
			BlackScreen
        }

		[Obsolete( "Parameterless constructor required for pooling; not intended for use from code." )]
		public TriggerUICampaignModeEvent() {  }

		static TriggerUICampaignModeEvent()
		{
			AsynchronousEvent<TriggerUICampaignModeEvent>.InitializePool( 10 );
		}

		/// <summary>
		/// Duration defaults to 0 when the caller leaves it out.
		/// </summary>
		public static TriggerUICampaignModeEvent GetEvent ( Type type, bool isActivation, float duration = 0.0f )
		{
			TriggerUICampaignModeEvent newEvent = Reserve();
			newEvent.ModeType = type;
			newEvent.IsActivation = isActivation;
			newEvent.Duration = duration;

			return newEvent;
		}

		public override TriggerUICampaignModeEvent Clone()
		{
			return GetEvent( ModeType, IsActivation, Duration );
		}

		/// <summary>
		/// ModeType is left as it is here; GetEvent sets it on every reservation, so a reused event
		/// never keeps the old mode.
		/// </summary>
		protected override void OnEventReleased()
		{
			IsActivation		= false;
			Duration            = 0.0f;
		}
	}
}

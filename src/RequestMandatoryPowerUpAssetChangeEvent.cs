/*
 * Pooled synchronous event that carries a request to change the mandatory power-up asset. GetEvent
 * reserves an instance and stores the request, and release clears the asset reference.
 */
using System;
using Carbon.Core;
using Carbon.Core.Events;

namespace Carbon.Simulation {
	public sealed class RequestMandatoryPowerUpAssetChangeEvent : SynchronousEvent<RequestMandatoryPowerUpAssetChangeEvent> {
		public MandatoryPowerUpAssetChangeRequest Request;

		/// <summary>Parameterless constructor required for pooling; not intended for use from code.</summary>
		[Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
		public RequestMandatoryPowerUpAssetChangeEvent () {}

		/// <summary>
		/// The request struct is copied into the reserved event, so later changes to the caller's
		/// copy don't reach it.
		/// </summary>
		public static RequestMandatoryPowerUpAssetChangeEvent GetEvent (MandatoryPowerUpAssetChangeRequest request) {
			RequestMandatoryPowerUpAssetChangeEvent reservedEvent = SynchronousEvent<RequestMandatoryPowerUpAssetChangeEvent>.Reserve();
			reservedEvent.Request = request;
			return reservedEvent;
		}

		protected override void OnEventReleased () {
			// Request is a struct field, so this sets the event's own copy in place and drops its
			// hold on the asset.
			Request.MandatoryPowerUpDataAsset = null;
		}
	}
}

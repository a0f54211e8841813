using System;

using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pipeline.Simulation;
using LitJson;

namespace Carbon.Simulation.Data
{
	/// <summary>
	/// An <see cref="ActionProviderBase"/> that waits for configured amount of seconds.
	/// </summary>
	[AttributeType]
	public class WaitActionProvider : ActionProviderBase
	{
		/// <summary>
		/// Stored in seconds. Zero is allowed and is the default.
		/// </summary>
		Real _waitTime = 0;

		/// <summary>
		/// The amount of seconds to wait.
		/// </summary>
		[ValueRange(MinValue = 0)]
		[PropertyMetadata(displayName: "WaitTime", displayGroupName: "Action Settings",
				tooltip: "The time in seconds for the action to wait before completing")]
		public Real WaitTime {
			get { return _waitTime; }
			set {
				if (value != _waitTime) {
					_waitTime = value;
					OnPropertyChanged("WaitTime");
				}
			}
		}

		/// <summary>
		/// Creates a new <see cref="LitJson.IJsonAction">JSON action</see> to send to the <see cref="Carbon.Attributes.IAttributeDatabase"/>.
		/// </summary>
		/// <returns>The initialized <see cref="IJsonAction"/> .</returns>
		protected override ActionBase CreateAction() {
			return new WaitAction(this);
		}

		/// <summary>
		/// Required for JsonMapper use
		/// </summary>
		public WaitActionProvider() {
		}
	}
}

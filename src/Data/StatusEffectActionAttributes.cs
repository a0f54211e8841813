using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Utility;
using LitJson;

namespace Carbon.Simulation.Data
{
	/// <summary>
	/// Which operation for the effect to preform
	/// </summary>
	public sealed partial class StatusEffectActionAttributes : ObjectBase, IPostProcessed
	{
		/// <summary>
		/// Declared apart from its property below; RemainActiveRequirement reads and writes this
		/// field.
		/// </summary>
		Reference<RequirementBase> _remainRequirements;

		/// <summary>
		/// Length of time for the Status Effect to stay in effect.
		/// </summary>
		[ValueRange(MinValue = 0)]
		[PropertyMetadata(displayName: "Duration", displayGroupName: "Action",
			tooltip: "Length of time for the Status Effect to stay in effect.")]
		public Real Duration {
			get { return _duration; }
			set {
				if (_duration != value) {
					_duration = value;

					OnPropertyChanged("Duration");
				}
			}
		}

		/// <summary>
		/// Zero by default; the range allows zero but no negative length.
		/// </summary>
		Real _duration = 0;

		/// <summary>
		/// Actions that are triggered by specific events in the status effects lifetime.
		/// </summary>
		[PropertyMetadata(displayName: "Event Triggers", displayGroupName: "Action",
				tooltip: "The actions to trigger in response to status effect trigger events")]
		public EventTriggerCollection<StatusEffectTriggerEventID, StatusEffectSimEventTrigger> EventTriggers {
			get { return _eventTriggers; }
			set {
				if (_eventTriggers != value) {
					_eventTriggers = value;

					OnPropertyChanged("EventTriggers");
				}
			}
		}

		EventTriggerCollection<StatusEffectTriggerEventID, StatusEffectSimEventTrigger> _eventTriggers;

		/// <summary>
		/// Requirement that must be true or the status effect will be aborted.
		/// </summary>
		[PropertyMetadata(displayName: "Remain Active Requirement", displayGroupName: "Action",
			tooltip: "Requirement that must be true or the status effect will be aborted")]
		public Reference<RequirementBase> RemainActiveRequirement {
			get { return _remainRequirements; }
			set {
				if (_remainRequirements != value) {
					_remainRequirements = value;

					OnPropertyChanged("RemainActiveRequirement");
				}
			}
		}

		/// <summary>
		/// Required method JsonMapper
		/// </summary>
		public void OnLoad(IAttributeDatabase attributeDB) {
			// Loading stops with MalformedAttributeException if the triggers fail
			// IsValidCollection, so a bad status effect never reaches the simulation.
			// EventTriggers must not be null here, since it is dereferenced directly.
			if (!EventTriggers.IsValidCollection()) {
				throw new MalformedAttributeException(AssetPath, "StatusEffectAttributes",
					$"Event Trigger collection is invalid.");
			}
		}
	}
}

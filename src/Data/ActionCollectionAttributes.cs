using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Utility;
using LitJson;

namespace Carbon.Simulation.Data
{
	/// <summary>
	/// A blueprint element listing actions given to an entity when it spawns, plus what happens
	/// once all of them complete.
	/// </summary>
	[AttributeType]
	public sealed class ActionCollectionAttributes : EntityBlueprintElement
	{
		/// <summary>
		/// May be null or hold null references; nothing here checks either case.
		/// </summary>
		Reference<ActionProviderBase>[] _startingActions;
		/// <summary>
		/// Starts as None, which the editor hides, so an unedited value is one no designer can
		/// pick.
		/// </summary>
		ActionCollectionCompletionEventType _eventType = ActionCollectionCompletionEventType.None;

		/// <summary>
		/// Required for JsonMapper use
		/// </summary>
		public ActionCollectionAttributes() {
		}

		/// <summary>
		/// The array of actions that are added to the entity on spawn
		/// </summary>
		[PropertyMetadata(displayName: "Starting Actions", displayGroupName: "Actions",
				tooltip: "The actions that are added to the entity on spawn.")]
		public Reference<ActionProviderBase>[] StartingActions {
			get { return _startingActions; }
			set {
				if (_startingActions != value) {
					_startingActions = value;

					OnPropertyChanged("StartingActions");
				}
			}
		}

		/// <summary>
		/// When all actions are complete, how to handle the entity.
		/// </summary>
		[RestrictedEnumView(RestrictedEnumViewAttribute.RestrictionType.Exclude, typeof(ActionCollectionCompletionEventType), ActionCollectionCompletionEventType.None)]
		[PropertyMetadata( displayName: "Completion Event Type", displayGroupName: "Flags",
				tooltip: "How the entity behaves when all actions in this collection are complete.")]
		public ActionCollectionCompletionEventType CompletionEventType {
			get { return _eventType; }
			set {
				if (_eventType != value) {
					_eventType = value;

					OnPropertyChanged("CompletionEventType");
				}
			}
		}
	}
}

using System;

using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Pipeline.Simulation;
using LitJson;

namespace Carbon.Simulation.Data
{
	/// <summary>
	/// The attrs for an <see cref="EntityCommanderAllianceActionProvider"/>.
	/// </summary>
	[AttributeType]
	public class EntityCommanderAllianceActionProvider : ActionProviderBase
	{
		/// <summary>
		/// Runs the nested action for every commander whose diplomacy state matches the filter.
		/// </summary>
		Reference<ActionProviderBase> _actionToExecute;

		/// <summary>
		/// The action to execute on all commanders matching the diplomacy filter.
		/// </summary>
		[PropertyMetadata(displayName: "Action To Execute", displayGroupName: "Action Settings",
				tooltip: "The Action to execute on all commanders that have the same diplomacy state as indicated in the Diplomacy Filter.")]
		[RequiredReference]
		public Reference<ActionProviderBase> ActionToExecute {
			get { return _actionToExecute; }
			set {
				if (_actionToExecute != value) {
					_actionToExecute = value;

					OnPropertyChanged("ActionToExecute");
				}
			}
		}

		/// <summary>
		/// With no value set, the filter is the enum's default, not a state chosen by a designer.
		/// </summary>
		DiplomacyState _diplomacyFilter;

		/// <summary>
		/// The diplomacy your action will execute on.
		/// </summary>
		[PropertyMetadata(displayName: "Diplomacy Filter", displayGroupName: "Action Settings",
				tooltip: "The diplomacy state that must match to execute the action.")]
		public DiplomacyState DiplomacyFilter {
			get { return _diplomacyFilter; }
			set {
				if (_diplomacyFilter != value) {
					_diplomacyFilter = value;

					OnPropertyChanged("DiplomacyFilter");
				}
			}
		}

		/// <summary>
		/// Creates a new <see cref="IJsonAction">JSON action</see> to send to the <see cref="IAttributeDatabase"/>.
		/// </summary>
		protected override ActionBase CreateAction() {
			return new EntityCommanderAllianceAction(this);
		}
	}
}

using System;

using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Pipeline.Simulation;

namespace Carbon.Simulation.Data
{
	/// <summary>
	/// Executes an action on the current <see cref="EntityAccessoryActionProviderBase.TargetEntity"/>.
	/// </summary>
	[AttributeType]
	public class EntityAccessoryActionProvider : EntityAccessoryActionProviderBase
	{
		/// <summary>
		/// The nested action runs on the current action target, which is supplied by
		/// EntityAccessoryActionProviderBase.
		/// </summary>
		Reference<ActionProviderBase> _actionToExecute;

		/// <summary>
		/// The action to execute on the current action target.
		/// </summary>
		[RequiredReference]
		[PropertyMetadata(displayName: "Action To Execute", displayGroupName: "Action Settings", tooltip: "The Action to execute on the current action target.")]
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
		/// Creates the action out of the attribute data.
		/// </summary>
		/// <returns>The initialized action</returns>
		protected override ActionBase CreateAction() {
			return new EntityAccessoryAction(this);
		}
	}
}

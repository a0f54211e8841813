using System;

using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Pipeline.Simulation;
using LitJson;

namespace Carbon.Simulation.Data
{
	/// <summary>
	/// The attrs for an <see cref="EntityCommanderOwnerActionProvider"/>.
	/// </summary>
	[AttributeType]
	public class EntityCommanderOwnerActionProvider : ActionProviderBase
	{
		/// <summary>
		/// Runs the nested action on the commander that owns the entity. Per the remarks, nothing
		/// happens if that commander is deactivated.
		/// </summary>
		Reference<ActionProviderBase> _actionToExecute;

		/// <summary>
		/// The action to execute on the commander attached to the entity.
		/// </summary>
		/// <remarks>
		/// If the commander is de-activated, no action will be taken.
		/// </remarks>
		[PropertyMetadata(displayName: "Action To Execute", displayGroupName: "Action Settings",
				tooltip: "The action to execute on the commander owner of an entity.")]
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
		/// Creates a new <see cref="IJsonAction">JSON action</see> to send to the <see cref="IAttributeDatabase"/>.
		/// </summary>
		protected override ActionBase CreateAction() {
			return new EntityCommanderOwnerAction(this);
		}
	}
}

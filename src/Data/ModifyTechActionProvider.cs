using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Pipeline.Simulation;
using Carbon.Core.Utility;
using LitJson;

namespace Carbon.Simulation.Data
{
	/// <summary>
	/// Editor definition that changes a tech through ModifyAction. The tech is passed as a path.
	/// </summary>
	[AttributeType]
	public class ModifyTechActionProvider : ActionProviderBase
	{
		/// <summary>
		/// The tech that will either: Add, Remove, or Update
		/// </summary>
		[RequiredReference]
		[PropertyMetadata(displayName: "Tech To Modify", displayGroupName: "Action Settings", tooltip: "The tech that gets added/removed/updated.")]
		public Reference<TechAttributes> TechToModify {
			get { return _techToModify; }
			set {
				if (_techToModify != value) {
					_techToModify = value;

					OnPropertyChanged("TechToModify");
				}
			}
		}

		Reference<TechAttributes> _techToModify;

		/// <summary>
		/// Action being performed on the <see cref="ModifyTechActionProvider.TechToModify"/>
		/// </summary>
		[PropertyMetadata(displayName: "Modify Action", displayGroupName: "Action Settings", tooltip: "How the research gets modified in relation to the tech tree(Eg, Add, Removed, begin researching).")]
		public ModificationOperation ModifyAction {
			get { return _modifyAction; }
			set {
				if (_modifyAction != value) {
					_modifyAction = value;

					OnPropertyChanged("ModifyAction");
				}
			}
		}

		/// <summary>
		/// Add is the default when a definition does not set ModifyAction.
		/// </summary>
		ModificationOperation _modifyAction = ModificationOperation.Add;

		/// <summary>
		/// A required parameter used by the <see cref="JsonMapper"/>
		/// </summary>
		public ModifyTechActionProvider() {
		}

		/// <summary>
		/// Creates a new <see cref="IJsonAction">JSON action</see> to send to the <see cref="IAttributeDatabase"/>.
		/// </summary>
		/// <returns>The initialized action</returns>
		protected override ActionBase CreateAction() {
			return new ModifyTechAction(this);
		}
	}
}

using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Pipeline.Simulation;
using Carbon.Core.Utility;
using LitJson;

namespace Carbon.Simulation.Data
{
	/// <summary>
	/// Editor definition for a construct action. Both blueprints are passed to the simulation as
	/// paths, not as resolved blueprints.
	/// </summary>
	[AttributeType]
	public class ConstructActionProvider : ActionProviderBase
	{
		/// <summary>
		/// A blueprint for the entity structure being constructed.
		/// </summary>
		[RequiredReference]
		[PropertyMetadata(displayName: "Blueprint To Construct", displayGroupName: "Entity Construction", tooltip: "The blueprint that will be construct")]
		public Reference<EntityBlueprint> BlueprintToConstruct {
			get { return _blueprintToConstruct; }
			set {
				// Raises a change notification only on a real change, so setting the same
				// reference again stays silent.
				if (value != _blueprintToConstruct) {
					_blueprintToConstruct = value;

					OnPropertyChanged("BlueprintToConstruct");
				}
			}
		}

		private Reference<EntityBlueprint> _blueprintToConstruct;

		/// <summary>
		/// The entity blueprint that you want to spawn upon production start.
		/// </summary>
		[PropertyMetadata(displayName: "Deploy blueprint",
				displayGroupName: "Entity Construction",
				tooltip: "A blueprint for an entity to be spawned immediately when construction begins")]
		public Reference<EntityBlueprint> DeployerBlueprint {
			get { return _deployerBlueprint; }
			set {
				if (value != _deployerBlueprint) {
					_deployerBlueprint = value;

					OnPropertyChanged("DeployerBlueprint");
				}
			}
		}

		private Reference<EntityBlueprint> _deployerBlueprint;

		/// <summary>
		/// Required for JsonMapper use
		/// </summary>
		public ConstructActionProvider() {
		}

		/// <summary>
		/// Creates a new <see cref="LitJson.IJsonAction">JSON action</see> to send to the simulation.
		/// </summary>
		/// <returns>The initialized action</returns>
		protected override ActionBase CreateAction() {
			return new ConstructAction(this);
		}
	}
}

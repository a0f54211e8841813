using Carbon.Attributes;
using Carbon.Core.Pipeline.Simulation;

namespace Carbon.Simulation.Data
{
	/// <summary>
	/// Has no settings. The action built here is a DisabledAttackAction.
	/// </summary>
	[AttributeType]
	public class AttackActionProvider : ActionProviderBase
	{
		/// <summary>
		/// Required for JsonMapper use
		/// </summary>
		public AttackActionProvider() {
		}

		/// <summary>
		/// Creates a new <see cref="LitJson.IJsonAction">JSON action</see> to send to the simulation.
		/// </summary>
		/// <returns>The initialized action</returns>
		protected override ActionBase CreateAction() {
			// A new instance is made on every call, so no two actions share state.
			return new AttackAction(this);
		}
	}
}

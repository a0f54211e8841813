using Carbon.Attributes;
using Carbon.Core.Pipeline.Simulation;

namespace Carbon.Simulation.Data
{
	/// <summary>
	/// Has no settings; where to move is not set here, and each call yields a fresh MoveAction.
	/// </summary>
	[AttributeType]
	public class MoveActionProvider : ActionProviderBase
	{
		/// <summary>
		/// Required for JsonMapper use
		/// </summary>
		public MoveActionProvider() {
		}

		/// <summary>
		/// Creates a new <see cref="LitJson.IJsonAction">JSON action</see> to send to the simulation.
		/// </summary>
		/// <returns>The initialized action</returns>
		protected override ActionBase CreateAction() {
			return new MoveAction(this);
		}
	}
}

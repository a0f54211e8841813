using Carbon.Attributes;
using Carbon.Core.Pipeline.Simulation;

namespace Carbon.Simulation.Data
{
	/// <summary>
	/// Has no settings of its own; each call yields a fresh GetInRangeAction.
	/// </summary>
	[AttributeType]
	public class GetInRangeActionProvider : ActionProviderBase
	{
		/// <summary>
		/// Creates a new <see cref="LitJson.IJsonAction">JSON action</see> to send to the simulation.
		/// </summary>
		/// <returns>The initialized action</returns>
		protected override ActionBase CreateAction() {
			return new GetInRangeAction(this);
		}
	}
}

using Carbon.Attributes;
using Carbon.Core.Pipeline.Simulation;

namespace Carbon.Simulation.Data
{
	/// <summary>
	/// Has no settings; each call yields a fresh RallyPointAction.
	/// </summary>
	[AttributeType]
	public class RallyPointActionProvider : ActionProviderBase
	{
		/// <summary>
		/// Creates a new <see cref="LitJson.IJsonAction">JSON action</see> to send to the simulation.
		/// </summary>
		/// <returns>The initialized action</returns>
		protected override ActionBase CreateAction() {
			return new RallyPointAction(this);
		}
	}
}

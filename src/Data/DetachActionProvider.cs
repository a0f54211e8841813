using Carbon.Attributes;
using Carbon.Simulation.Actions;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
  /// <summary>
  /// An action provider for an entity detachment action.
  /// </summary>
  [AttributeType]
  public sealed class DetachActionProvider : ActionProviderBase
  {
    /// <summary>
    /// Creates an entity detachment action.
    /// </summary>
    /// <returns>The entity detachment action.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override ActionBase CreateAction()
    {
      // Carries no settings; the detach behavior comes from the attach provider's DetachOption.
      DetachAction del = new DetachAction(this);

      return del;
    }
  }
}

using Carbon.Attributes;
using Carbon.Simulation.Actions;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
  /// <summary>
  /// An action provider for a hold entity action.
  /// </summary>
  [AttributeType]
  public sealed class HoldActionProvider : ActionProviderBase
  {
    /// <summary>
    /// Creates a hold entity action.
    /// </summary>
    /// <returns>The hold entity action.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override ActionBase CreateAction()
    {
      // Carries no settings of its own; each call returns a new hold action.
      HoldAction del = new HoldAction(this);

      return del;
    }
  }
}

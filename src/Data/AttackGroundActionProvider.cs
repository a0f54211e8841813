using Carbon.Attributes;
using Carbon.Simulation.Actions;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
  /// <summary>
  /// Represents a Lua scriptable attack action as a Data Class.
  /// </summary>
  [AttributeType]
  public class AttackGroundActionProvider : ActionProviderBase
  {
    /// <summary>
    /// Takes no settings; everything the action needs comes from the base provider.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public AttackGroundActionProvider()
    {
    }

    /// <summary>
    /// Each call returns a new attack action bound to this provider.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override ActionBase CreateAction()
    {
      AttackGroundAction attack = new AttackGroundAction(this);
      return attack;
    }
  }
}

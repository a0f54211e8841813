/*
 * A synchronous event pairing a script variable name with a simulation entity. GetEvent fills both
 * from its arguments on an instance taken through Get.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
  public sealed class RegisterScriptEntityEvent : SynchronousEvent<RegisterScriptEntityEvent>
  {
    #region Properties
    /// <summary>
    /// Filled from GetEvent's variableName argument.
    /// </summary>
    public string EntityName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

    public Entity<Sim> Entity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
    #endregion

    #region Events
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static RegisterScriptEntityEvent GetEvent(string variableName, Entity<Sim> registrationObject)
    {
      var ev = Get();
      ev.EntityName = variableName;
      ev.Entity = registrationObject;

      return ev;
    }
    #endregion

    #region PooledEvent<RegisterScriptEntityEvent>
    /// <summary>
    /// Release resets nothing, so both properties keep their values until refilled.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnEventReleased()
    {
    }
    #endregion
  }
}

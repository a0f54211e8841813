/*
 * An external event carrying one string of script output.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
  public sealed class ScriptOutputEvent : ExternalEvent<ScriptOutputEvent>
  {
    #region Properties
    public string Output { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
    #endregion

    #region ExternalEvent
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override ScriptOutputEvent Clone()
    {
      // Clone builds a separate event through GetEvent with the same output string.
      return GetEvent(Output);
    }
    #endregion

    #region Events
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static ScriptOutputEvent GetEvent(string output)
    {
      var ev = Get();
      ev.Output = output;

      return ev;
    }
    #endregion

    #region Finalization
    /// <summary>
    /// Release resets nothing; Output keeps its value until GetEvent sets it again.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnEventReleased()
    {
    }
    #endregion
  }
}

/*
 * A synchronous event carrying a script to run and the file it came from. GetEvent takes an
 * instance through Get and fills both strings.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
  public sealed class ExecuteScriptEvent : SynchronousEvent<ExecuteScriptEvent>
  {
    #region Properties
    /// <summary>
    /// Both strings are set only through GetEvent.
    /// </summary>
    public string ScriptToRun { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

    public string SourceFile { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
    #endregion

    #region Events
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static ExecuteScriptEvent GetEvent(string scriptToRun, string sourceFile)
    {
      var ev = Get();
      ev.ScriptToRun = scriptToRun;
      ev.SourceFile = sourceFile;

      return ev;
    }
    #endregion

    #region PooledEvent<ExecuteScriptEvent>
    /// <summary>
    /// Release resets nothing, so the strings stay until GetEvent overwrites them.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnEventReleased()
    {
    }
    #endregion
  }
}

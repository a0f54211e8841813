/*
 * Builds replay file names from the current local time and hands out new Replay objects that carry
 * the naming method.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Jobs.Services;
using Carbon.Core.Pipeline;
using Carbon.Core.Pipeline.Io;
using Carbon.Jobs;

namespace Carbon.Simulation
{
  public sealed partial class ReplayService
  {
    private const string kReplayConfigCategory = "Replay";
    private ConfigBoolVar mAutoCopy;

    private const string kReplayExt = ".rply";
    public const string kLastGame = "Last Game";
    private const string kDefaultReplayName = "{0}.rply";
    /// <summary>
    /// Example: for attempt 2 and timestamp T, ReplayNameGenerator gives T_2.rply and
    /// GetDefaultReplayName returns it as is; attempt 0 gives T, which GetDefaultReplayName wraps
    /// as T.rply.
    /// </summary>
    private const string kDuplicatedReplayName = "{0}_{1}.rply";
    public const string kDateTimeFormat = "yyyy-dd-M HH-mm-ss";

    private ReplayMode mReplayMode;
    private Replay mSimReplay;
    private readonly Path<HostPathSystem> mReplayDir;

    public ReplayMode ReplayMode { [MethodImpl(MethodImplOptions.NoInlining)] get => mReplayMode; [MethodImpl(MethodImplOptions.NoInlining)] set => mReplayMode = value; }

    public Replay SimReplay { [MethodImpl(MethodImplOptions.NoInlining)] get => mSimReplay; [MethodImpl(MethodImplOptions.NoInlining)] set => mSimReplay = value; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetDefaultReplayName(int attempt)
    {
      string name = ReplayNameGenerator(attempt);

      // Only attempt 0 needs the extension added here, because a nonzero attempt already comes
      // back formatted with it.
      return attempt != 0 ? name : String.Format(kDefaultReplayName, name);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private string ReplayNameGenerator(int attempt)
    {
      // DateTime.Now is read on every call, so two calls can give different timestamps.
      string name = DateTime.Now.ToString(kDateTimeFormat);
      if (attempt != 0)
      {
        name = String.Format(kDuplicatedReplayName,  name, attempt);
      }

      return name;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Replay GetNewReplay()
    {
      // Passes GetDefaultReplayName itself rather than a name, so each name is built with the time
      // at which it is asked for.
      return new Replay(GetDefaultReplayName);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Replay[] GetSavedReplays()
    {
      return Array.Empty<Replay>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void UploadReplay()
    { }
  }
}

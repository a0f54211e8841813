/*
 * Configures a repeating action from a referenced child action provider, an interval length
 * between runs, and either a duration or an indefinite run. CreateAction wraps these settings in
 * an IntervalAction that receives this provider. That action, not this class, runs the child.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Io;
using Carbon.Logging;
using Carbon.Simulation.Actions;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
  /// <summary>
  /// An action provider for an interval action that will execute child actions given an interval of time.
  /// </summary>
  [AttributeType]
  public class IntervalActionProvider : ActionProviderBase
  {
    private Reference<ActionProviderBase> mActionToExecute;
    private Real mDuration;
    private bool mIsIndefinite;
    private Real mIntervalLength;

    /// <summary>
    /// The interval action constructor.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public IntervalActionProvider()
    {
    }

    /// <summary>
    /// The child is referenced through ActionProviderBase, the same base type as this class.
    /// Another interval provider can therefore be its child, so intervals can nest.
    /// </summary>
    [PropertyMetadata(true, "Action To Execute", "Action Settings", "The action that gets executing on every interval of time."), RequiredReference]
    public Reference<ActionProviderBase> ActionToExecute { [MethodImpl(MethodImplOptions.NoInlining)] get => mActionToExecute; [MethodImpl(MethodImplOptions.NoInlining)] set => mActionToExecute = value; }

    /// <summary>
    /// Time in seconds that the action stays active, zero or more. IsIndefinite describes running
    /// until interrupted instead.
    /// </summary>
    [ValueRange(MinValue = 0), PropertyMetadata(true, "Action Duration", "Action Settings", "How long in seconds the action stays active.")]
    public Real Duration { [MethodImpl(MethodImplOptions.NoInlining)] get => mDuration; [MethodImpl(MethodImplOptions.NoInlining)] set => mDuration = value; }

    [PropertyMetadata(true, "Is Indefinite", "Action Settings", "If the action is indifinite, it'll keep executing until interrupted.")]
    public bool IsIndefinite { [MethodImpl(MethodImplOptions.NoInlining)] get => mIsIndefinite; [MethodImpl(MethodImplOptions.NoInlining)] set => mIsIndefinite = value; }

    /// <summary>
    /// The minimum of 0.0001 keeps this above zero, so there is always some time between runs. For
    /// example, 0.5 spaces the child's runs half a second apart.
    /// </summary>
    [ValueRange(MinValue = 0.0001), PropertyMetadata(true, "Interval Length", "Action Settings", "The delay in seconds between each execution of the child action.")]
    public Real IntervalLength { [MethodImpl(MethodImplOptions.NoInlining)] get => mIntervalLength; [MethodImpl(MethodImplOptions.NoInlining)] set => mIntervalLength = value; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override ActionBase CreateAction()
    {
      // A new IntervalAction is made on each call, and it reads all four settings from this
      // provider.
      IntervalAction del = new IntervalAction(this);

      return del;
    }
  }
}

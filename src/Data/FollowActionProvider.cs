/*
 * Holds the two distances that drive following and creates a FollowAction bound to this provider.
 * The maximum distance is how far the follow target may get before following begins. The target
 * distance is where following stops and the entity goes idle. Both are limited to zero or more by
 * their value ranges.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Actions;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
  /// <summary>
  /// An action provider for a Follow action.
  /// </summary>
  [AttributeType]
  public class FollowActionProvider : EntityAccessoryActionProviderBase
  {
    private Real mMaximumFollowDistance;
    private Real mTargetFollowDistance;

    /// <summary>
    /// With a target of 2 and a maximum of 6, following starts once the gap exceeds 6 and stops
    /// within 2. This class does not check which of the two values is smaller.
    /// </summary>
    [ValueRange(MinValue = 0), PropertyMetadata(
                 editable: true,
                 displayName: "Target Follow Distance",
                 category: "Follow",
                 description: "The distance to reach before stopping follow and entering idle")]
    public Real TargetFollowDistance { [MethodImpl(MethodImplOptions.NoInlining)] get => mTargetFollowDistance; [MethodImpl(MethodImplOptions.NoInlining)] set => mTargetFollowDistance = value; }

    [ValueRange(MinValue = 0), PropertyMetadata(
                 editable: true,
                 displayName: "Maximum Follow Distance",
                 category: "Follow",
                 description: "The distance away from the follow target before entering follow")]
    public Real MaximumFollowDistance { [MethodImpl(MethodImplOptions.NoInlining)] get => mMaximumFollowDistance; [MethodImpl(MethodImplOptions.NoInlining)] set => mMaximumFollowDistance = value; }

    /// <summary>
    /// Creates an action given this action provider.
    /// </summary>
    /// <returns>An action that uses this action provider as the attribute source.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override ActionBase CreateAction()
    {
      // A new action is made on each call, and it takes this provider as its attribute source.
      FollowAction result = new FollowAction(this);

      return result;
    }
  }
}

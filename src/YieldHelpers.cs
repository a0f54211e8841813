using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
  /// <summary>
  /// Decides which of two colliding units yields, so that two units never both yield at the same
  /// time.
  /// </summary>
  public static class YieldHelpers
  {
    public struct YieldPair
    {
      public static readonly YieldPair Symmetric = new YieldPair(YieldPriority.Symmetric, YieldPriority.Symmetric);

      public readonly YieldPriority First;
      public readonly YieldPriority Second;

      [MethodImpl(MethodImplOptions.NoInlining)]
      public YieldPair(YieldPriority first, YieldPriority second)
      {
        First = first;
        Second = second;
      }
    }

    /// <summary>
    /// Some processes rely on this to determine which of the two colliders should have a higher priority over the other.
    /// The reason symmetric processes like yielding needs this is because n-th entity might not be colliding with all units.
    /// So the first should have a negative collision response (yield), and the second one should not have any collision response.
    /// Without this symmetric pairs might yield to each other at the same time, which produces deadlocks.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static YieldPair ResolveYieldPriority(Entity<Sim> firstCollider, Entity<Sim> secondCollider, RTSCollision firstCollision, RTSCollision secondCollision)
    {
      var firstFinalDestination = firstCollider.FindFinalDestination();
      var secondFinalDestination = secondCollider.FindFinalDestination();
      bool firstHasDestination = firstFinalDestination != null;
      bool secondHasDestination = secondFinalDestination != null;
      
      // If neither unit has a destination, both are equal. Otherwise the moving unit is given the
      // first priority over the one that is not moving.
      if (!firstHasDestination && !secondHasDestination)
      {
        return YieldPair.Symmetric;
      }
      else if (firstHasDestination && !secondHasDestination) // only first is moving
      {
        return new YieldPair(YieldPriority.Second, YieldPriority.First);
      }
      else if (!firstHasDestination) // only second is moving
      {
        return new YieldPair(YieldPriority.First, YieldPriority.Second);
      }
      else // both moving
      {
        // Both have destinations, but a unit that is idle ranks below one that is not. Immobility,
        // then attacking, then awareness are checked in that order as tie-breakers.
        var firstIsIdle = firstCollider.MovementState == RTSEntityMovementState.Idle;
        var secondIsIdle = secondCollider.MovementState == RTSEntityMovementState.Idle;

        if (firstIsIdle && !secondIsIdle)
        {
          return new YieldPair(YieldPriority.Second, YieldPriority.First);
        }
        else if (secondIsIdle)
        {
          return new YieldPair(YieldPriority.First, YieldPriority.Second);
        }
        else
        {
          if (TryResolveImmobilityYieldPriority(firstCollision, secondCollision, out var immobilityYield))
          {
            return immobilityYield;
          }

          if (TryResolveAttackingYieldPriority(firstCollision, secondCollision, out var attackingYield))
          {
            return attackingYield;
          }

          return ResolveIdleFollowingYieldPriority(firstCollider, secondCollider, firstCollision, secondCollision);
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool EntityIsUnawareOfOthers(RTSPreCollisionState collisionPreState)
    {
      // True when this entity does not see the other.
      return collisionPreState == RTSPreCollisionState.NeitherIsAwareOfOther || collisionPreState == RTSPreCollisionState.OnlyOtherIsAwareOfMe;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool OthersAreAwareOfEntity(RTSPreCollisionState collisionPreState)
    {
      return !(collisionPreState == RTSPreCollisionState.NeitherIsAwareOfOther || collisionPreState == RTSPreCollisionState.OnlyIAmAwareOfOther);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool EntityPairIsUnaware(Entity<Sim> first, Entity<Sim> second)
    {
      bool isUnaware = false;

      var awareness = first.AwarenessContext;
      // True if either unit is unaware of the other.
      awareness.AwarenessLevel.CollisionRealtimePreState(first, second, out var preState);
      isUnaware |= EntityIsUnawareOfOthers(preState);

      awareness = second.AwarenessContext;
      awareness.AwarenessLevel.CollisionRealtimePreState(second, first, out preState);
      isUnaware |= EntityIsUnawareOfOthers(preState);

      return isUnaware;
    }

    /// <summary>
    /// Resolves an immobility based yield priority.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool TryResolveImmobilityYieldPriority(RTSCollision first, RTSCollision second, out YieldPair yieldPair)
    {
      // If both colliders are shifting with the dynamic map, no need to resolve and there's no danger of deadlocks
      if (first == RTSCollision.StaticDynamicDoNotYield && second == RTSCollision.StaticDynamicDoNotYield)
      {
        yieldPair = YieldPair.Symmetric;
        return true;
      }
      else if (first == RTSCollision.StaticDynamicDoNotYield)
      {
        yieldPair = new YieldPair(YieldPriority.Second, YieldPriority.First);
        return true;
      }
      else if (second == RTSCollision.StaticDynamicDoNotYield)
      {
        yieldPair = new YieldPair(YieldPriority.First, YieldPriority.Second);
        return true;
      }

      yieldPair = YieldPair.Symmetric;
      return false;
    }

    /// <summary>
    /// Resolves an attacking based yield priority.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool TryResolveAttackingYieldPriority(RTSCollision first, RTSCollision second, out YieldPair yieldPair)
    {
      // The same pattern applies for AttackingDoNotYield.
      if (first == RTSCollision.AttackingDoNotYield && second == RTSCollision.AttackingDoNotYield)
      {
        yieldPair = YieldPair.Symmetric;
        return true;
      }
      else if (first == RTSCollision.AttackingDoNotYield)
      {
        yieldPair = new YieldPair(YieldPriority.Second, YieldPriority.First);
        return true;
      }
      else if (second == RTSCollision.AttackingDoNotYield)
      {
        yieldPair = new YieldPair(YieldPriority.First, YieldPriority.Second);
        return true;
      }

      yieldPair = YieldPair.Symmetric;
      return false;
    }

    /// <summary>
    /// If one unit is rushing into another unit then the unit being rushed will either not be aware, or should not yield to the rusher, or both.
    /// If both units are jammed into one another, one or both of the two location symmetry breaking rules are used to resolve the priority.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static YieldPair ResolveIdleFollowingYieldPriority(Entity<Sim> first, Entity<Sim> second, RTSCollision firstCollision, RTSCollision secondCollision)
    {
      var firstAwareness = first.AwarenessContext;
      var secondAwareness = second.AwarenessContext;

      firstAwareness.AwarenessLevel.CollisionRealtimePreState(first, second, out var firstPreState);
      // Each query is made from its own unit's point of view.
      secondAwareness.AwarenessLevel.CollisionRealtimePreState(second, first, out var secondPreState);

      if (firstPreState == RTSPreCollisionState.NeitherIsAwareOfOther)
      {
        if (secondPreState == RTSPreCollisionState.NeitherIsAwareOfOther)
        {
          return YieldPair.Symmetric;
        }
        else if (secondPreState == RTSPreCollisionState.OnlyIAmAwareOfOther)
        {
          return new YieldPair(YieldPriority.Second, YieldPriority.First);
        }
        else // first unaware first can't yield, second can't see me
        {
          // Throws if this combination is ever reached.
          throw new CarbonException("Theoretically unreachable");
        }
      }
      else if (firstPreState == RTSPreCollisionState.OnlyOtherIsAwareOfMe)
      {
        if (secondPreState == RTSPreCollisionState.NeitherIsAwareOfOther)
        {
          return new YieldPair(YieldPriority.First, YieldPriority.Second);
        }
        else if (secondPreState == RTSPreCollisionState.OnlyIAmAwareOfOther)
        {
          return new YieldPair(YieldPriority.First, YieldPriority.Second);
        }
        else // first can see second second can see first
        {
          return YieldPair.Symmetric;
        }
      }
      else if (firstPreState == RTSPreCollisionState.OnlyIAmAwareOfOther)
      {
        if (secondPreState == RTSPreCollisionState.NeitherIsAwareOfOther)
        {
          return new YieldPair(YieldPriority.Second, YieldPriority.First);
        }
        else if (secondPreState == RTSPreCollisionState.OnlyIAmAwareOfOther)
        {
          return new YieldPair(YieldPriority.Second, YieldPriority.First);
        }
        else // first can see second second can see first
        {
          return YieldPair.Symmetric;
        }
      }
      else // first can see second second can see first
      {
        if (secondPreState == RTSPreCollisionState.NeitherIsAwareOfOther)
        {
          return new YieldPair(YieldPriority.First, YieldPriority.Second);
        }
        else if (secondPreState == RTSPreCollisionState.OnlyIAmAwareOfOther)
        {
          return new YieldPair(YieldPriority.Second, YieldPriority.First);
        }
        else // first can see second second can see first
        {
          // When both units are mutually aware, a location-based symmetry break picks the one that
          // yields.
          return SymmetryBreaking.SymmetryBreakStationary(first, second);
        }
      }
    }
  }
}

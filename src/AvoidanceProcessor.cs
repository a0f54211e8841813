/*
 * Steers moving entities around nearby entities and map walls once per tick. DoProcess snapshots
 * every entity with a movement state and makes two passes over it. DetectAvoidance decides whether
 * a mover's line to its destination is blocked and adds, refreshes or ends an AvoidanceComponent.
 * UpdateAvoidance then pushes movers holding one away from the nearest entity in their awareness
 * list, or along a blocking wall. Neighbours come from AwarenessComponent lists, which this
 * processor only prunes or clears when suspension, collision or movement state changes. Moves are
 * submitted as position deltas, and wall checks raycast the bound map's pathability grid.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pathfinding;
using Carbon.Core.Services;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
  public class AvoidanceProcessor : SimProcessorBase, IUse<GameAttributes>, IUse<RTSGameMap>
  {
    #region Fields
    private static readonly Name sAvoidanceVectorLabel = new Name("Avoidance");
    /// <summary>
    /// Empty list returned for entities with no AwarenessComponent, so callers can loop and index
    /// without a null check.
    /// </summary>
    private static readonly Collection<Entity<Sim>> sNoAwarenesses = new Collection<Entity<Sim>>(0);
    /// <summary>
    /// Seconds per tick, set in OnInitialize. For example, 20 ticks per second gives 0.05.
    /// </summary>
    private Real mDeltaTime;
    private Real mAwarenessRadius;
    /// <summary>
    /// Bound through IUse&lt;RTSGameMap&gt; and null when unbound; without it IsInCollision reports
    /// no hit, so every path looks clear.
    /// </summary>
    private RTSGameMap mGameMap;
    /// <summary>
    /// Refilled at the start of each tick, so both passes walk the same fixed list even though
    /// DetectAvoidance adds and removes components on its entries.
    /// </summary>
    private readonly Collection<Entity<Sim>> mMovers = new Collection<Entity<Sim>>();

    /// <summary>
    /// Both delegates are created once in the constructor rather than converting the method groups
    /// for every entity on every tick.
    /// </summary>
    private readonly Action<Entity<Sim>, IConsistencyRecord> mDetectAvoidanceDelegate;
    private readonly Action<Entity<Sim>, IConsistencyRecord> mUpdateAvoidanceDelegate;
    #endregion

    #region Processor
    #region Initialization and Shutdown
    [MethodImpl(MethodImplOptions.NoInlining)]
    public AvoidanceProcessor()
      : base(SimProfilerCategory.Movement, nameof(AvoidanceProcessor))
    {
      mDetectAvoidanceDelegate = DetectAvoidance;
      mUpdateAvoidanceDelegate = UpdateAvoidance;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
    {
      // The avoidance of a tick takes a tick's time.
      mDeltaTime = Real.One / ((Sim.Simulation)entityProcess).TicksPerSecond;

      // Both pooled component types get their IDs from this entity system before any handler that
      // looks them up is added.
      AvoidanceComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
      AwarenessComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);

      // Every AddHandler here needs a matching RemoveHandler in OnShutdown, or handlers will keep
      // firing after the processor has shut down.
      entityProcess.AddHandler<EntitySuspensionStateChangedEvent<Sim>>(EntitySuspensionStateChangedEventHandler);
      entityProcess.AddHandler<ModifyEntityCollisionEvent>(ModifyEntityCollisionEventHandler);
      entityProcess.AddHandler<MovementStateTransitionEvent>(OnMovementStateTransitionEvent);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
    {
      entityProcess.RemoveHandler<EntitySuspensionStateChangedEvent<Sim>>(EntitySuspensionStateChangedEventHandler);
      entityProcess.RemoveHandler<ModifyEntityCollisionEvent>(ModifyEntityCollisionEventHandler);
      entityProcess.RemoveHandler<MovementStateTransitionEvent>(OnMovementStateTransitionEvent);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void EntitySuspensionStateChangedEventHandler(EntitySuspensionStateChangedEvent<Sim> ev)
    {
      // Only unsuspending drops the awareness list; suspending leaves it as it was.
      if (ev.NewSuspensionState == SuspensionStateChange.Unsuspend)
      {
        UpdateEntityForAwareness(ev.SuspensionEntity);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ModifyEntityCollisionEventHandler(ModifyEntityCollisionEvent ev)
    {
      // A collision change makes the cached awareness stale, so it is dropped until the
      // awareness processor finds it again.
      UpdateEntityForAwareness(ev.ModifiedEntity);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnMovementStateTransitionEvent(MovementStateTransitionEvent ev)
    {
      // Any change of movement state also drops the cached neighbours.
      UpdateEntityForAwareness(ev.Entity);
    }

    /// <summary>
    /// The entity's awareness is dropped, so it is found afresh.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateEntityForAwareness(Entity<Sim> entity)
    {
      // Entities without an AwarenessComponent are left untouched.
      if (entity.TryGetComponent(out AwarenessComponent awareness))
      {
        awareness.Awarenesses.Clear();
      }
    }
    #endregion

    #region Simulation Processing
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
    {
      // The snapshot is rebuilt every tick from the query, so new movers join at once, and dead
      // ones are skipped later by the IsAlive checks.
      mMovers.Clear();
      foreach (var entity in entityProcess.EntitySystem.Query().HasAll<MovementStateComponent>())
      {
        mMovers.Add(entity);
      }

      // Every mover is detected before any is updated, so UpdateAvoidance sees the components that
      // the whole detection pass added or removed, including those on neighbours.
      for (int i = 0; i < mMovers.Count; ++i)
      {
        mDetectAvoidanceDelegate(mMovers[i], consistencyRecord);
      }
      for (int i = 0; i < mMovers.Count; ++i)
      {
        mUpdateAvoidanceDelegate(mMovers[i], consistencyRecord);
      }
    }

    /// <summary>
    /// Adds or removes an avoidance component from an entity if necessary.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DetectAvoidance(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
    {
      // Dead, idle or destination-less movers keep whatever avoidance they had, untouched and with
      // their timer not advanced.
      if (!entity.IsAlive || !IsMoving(entity) || !HasDestination(entity))
      {
        return;
      }

      var entityCircle = GetEntityCircle(entity);

      bool longEnough;
      // longEnough is false when the mover is within half a unit plus its radius of the
      // destination; nothing changes for it on that tick.
      var directionToDestination = GetDirectionToDestination(entity, entityCircle, out longEnough);

      if (!longEnough)
      {
        return;
      }

      // This interprets the arrival as not clear
      if (IsPathClear(entity, entityCircle, directionToDestination))
      {
        // A clear path leaves an existing component untouched and does not advance its timer.
        return;
      }

      var avoidance = entity.GetComponent<AvoidanceComponent>();

      if (avoidance != null)
      {
        // The timer advances one tick only while the path is blocked. At 20 ticks per second it
        // passes the one-second sMaxTimePostAvoiding after 21 blocked ticks without a reset.
        avoidance.TimeSinceAvoidanceStateChanged += mDeltaTime;
      }

      // Only an active avoidance is re-checked. A component that exists but is not yet Avoiding
      // gets a fresh result, and SetData restarts its timer.
      if (avoidance != null && avoidance.Avoiding)
      {
        UpdateOnGoingAvoidance(entity, entityCircle, directionToDestination, avoidance);
      }
      else
      {
        var entityVelocity = GetVelocity(entity);
        // A stationary mover has no heading to steer from, so no obstacle is looked for.
        if (entityVelocity == Vector2.Zero)
        {
          return;
        }

        // With a non-empty awareness list this always returns an entity, at worst the first
        // awareness, so None here means the list was empty.
        var obstacle = FindObstacleToAvoid(entity, entityCircle, entityVelocity);
        if (obstacle != Entity<Sim>.None)
        {
          // This is the obstacle's own velocity, read the same way as the mover's, not one taken
          // relative to the mover.
          var obstacleRelativeVelocity = GetVelocity(obstacle);

          // Side None makes CalculateHardAvoidance choose a side from where the obstacle lies
          // relative to the mover's heading.
          var data = CalculateAvoidance(entityCircle, GetEntityCircle(obstacle), entityVelocity, obstacleRelativeVelocity, AvoidanceComponent.Side.None);
          // An existing component is reused; otherwise one is reserved and attached before the
          // data is set.
          avoidance = avoidance ?? entity.AddComponent(AvoidanceComponent.Reserve());
          avoidance.SetData(data);
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateAvoidance(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
    {
      // Movers within one unit of the end of their path, and movers with no PathComponent (length
      // zero), are not pushed.
      if (!entity.IsAlive || (GetRemainingPathLength(entity) <= Real.One))
      {
        return;
      }

      var entityCircle = GetEntityCircle(entity);
      var entityShape = entityCircle;

      // Only movers holding an AvoidanceComponent are pushed, using the same awareness list that
      // detection used.
      if (entity.HasComponent<AvoidanceComponent>())
      {
        var awarenesses = GetAwarenesses(entity);

        var avoidance = entity.GetComponent<AvoidanceComponent>();
        var entityDestination = GetDestination(entity);

        var velocity = GetVelocity(entity);

        //push out of the way of our potential awarenesses
        // search for the nearest edge point

        var awarenessCount = awarenesses.Count;
        // Starting at MaxValue lets the first finite edge distance become the closest.
        var closestDistanceToPoint = Real.MaxValue;
        var closestDecelSpeed = Real.Zero;
        var closestFactor = Real.Zero;
        var relevantPushVectorCount = 0;
        var closestLocalPosition = Vector2.Zero;

        for (int i = 0; i < awarenessCount; ++i)
        {
          var itEntity = awarenesses[i];

          var itEntityCircle = GetEntityCircle(itEntity);
          var itEntityCircleShape = itEntityCircle;

          // A neighbour whose centre lies within the larger of the two radii is removed from the
          // awareness list. The index steps back so the element shifted into slot i is not
          // skipped. For example, with radii 1 and 0.5 the threshold is 1, so a neighbour 0.8 away
          // (0.64 squared) is removed.
          var itDistance = Q64Math.Max(entityCircle.Radius, itEntityCircle.Radius);
          var itDistance2 = itDistance * itDistance;

          var itPosition = itEntityCircle.Position;

          var itLocalPosition = itPosition - entityCircle.Position;

          var itDistance2Actual = Vector2.DistanceSquare(itLocalPosition);
          if (itDistance2Actual < itDistance2)
          {
            // not awareness anymore
            awarenesses.RemoveAt(i);
            --i;
            --awarenessCount;
            continue;
          }

          ++relevantPushVectorCount;

          // Threshold squared over actual distance squared; removed neighbours were the closer
          // ones, so kept ones give at most 1. For example, threshold 1 at distance 2 gives 1/4.
          var itFactor = itDistance2 /  itDistance2Actual;

          var distanceResult = ShapeDistance(entityShape, itEntityCircleShape);

          // The neighbour with the smallest edge-to-edge gap, which is negative when overlapping,
          // supplies the speed, factor and offset for the push.
          if (distanceResult.distance < closestDistanceToPoint)
          {
            closestDistanceToPoint = distanceResult.distance;
            closestDecelSpeed = GetVelocity(itEntity).Magnitude;
            closestFactor = itFactor;
            closestLocalPosition = itLocalPosition;
          }
        }

        // A push needs at least one kept neighbour and a positive factor, which is zero only when
        // both radii are zero.
        if (relevantPushVectorCount > 0 && closestFactor > Real.Zero && closestDistanceToPoint < Real.Infinity)
        {
          // One tick of the closest neighbour's speed, scaled by its factor. For example, speed 4,
          // 0.05 s per tick and factor 0.25 give 0.05.
          var stepMaxLength = this.mDeltaTime * closestDecelSpeed * Q64Math.Clamp(closestFactor, -Real.One, Real.One);

          var toGoalVector = entityDestination - entityCircle.Position;

          var toGoalLength = toGoalVector.Length;
          // Scaled by the square root of the radius capped at one: radius 0.25 halves the step,
          // and radii of one or more keep it whole.
          var translationLength = stepMaxLength * Q64Math.Pow(Q64Math.Min(entityCircle.Radius, Real.One), Real.Half);
          // The distance left to the goal after this step; the entity push runs only when the step
          // does not reach past the goal.
          var interpolation = toGoalLength - translationLength;

          // Gaps under one unit get the neighbour push, and larger gaps are only checked against
          // walls ahead.
          if (closestDistanceToPoint < Real.One)
          {
            if (interpolation >= Real.Zero)
            {
              var toGoalUnorm = toGoalVector / toGoalLength;
              // This yields a weight. With radius 1, a gap of -0.25 gives 1 - 0.25 = 0.75, a
              // full-radius overlap gives 0, a gap of 0 gives 0 through Sign, and any positive gap
              // gives -1.
              var closestDistanceAbs = Q64Math.Clamp(-closestDistanceToPoint, Real.Zero, entityCircle.Radius + Q64Math.Max(closestDistanceToPoint, Real.Zero));
              closestDistanceAbs =
                Q64Math.Clamp(Real.One - (closestDistanceAbs / (entityCircle.Radius + Q64Math.Max(closestDistanceToPoint, Real.Zero))), Real.Zero, Real.One);

              closestDistanceAbs *= Q64Math.Sign(-closestDistanceToPoint);

              closestLocalPosition = closestLocalPosition.Unorm;

              // The weight times the step, applied away from the neighbour and towards the goal in
              // equal parts. For example, weight 0.75 and step 0.1 give 0.075 along each unit
              // direction.
              var submitVec = (-closestLocalPosition * closestDistanceAbs) * translationLength;

              submitVec += closestDistanceAbs * toGoalUnorm * translationLength;

              SubmitMove(entity, entityCircle.Position + submitVec);

              // UpdatePostAvoidance then accumulates a second delta on top of this one, or ends
              // the avoidance once its timer is past the limit.
              UpdatePostAvoidance(entity, entityCircle, submitVec.Unorm, avoidance);
            }
          }
          else if (HitMapObstacle(entity, ref closestLocalPosition))
          {
            // HitMapObstacle replaced closestLocalPosition with the reversed heading, which serves
            // as the wall normal, so the step slides along the wall towards the goal.
            var newDir = InferWallPseudoNormal(toGoalVector, closestLocalPosition);
            SubmitMove(entity, entityCircle.Position + newDir * translationLength);

            UpdatePostAvoidance(entity, entityCircle, newDir, avoidance);
          }
        }
      }
    }

    /// <summary>
    /// Checks if the entity should continue avoiding the same obstacle.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateOnGoingAvoidance(Entity<Sim> entity, Circle entityCircle, Vector2 directionToDestination,
      AvoidanceComponent avoidanceComponent)
    {
      // The obstacle is looked up afresh from the current velocity on every call.
      var obstacle = FindObstacleToAvoid(entity, entityCircle, GetVelocity(entity));

      // Check if we can stop avoiding it
      if (avoidanceComponent.MinTimeAvoiding > Real.Zero)
      {
        // While a minimum avoiding time is set, the mover only takes the post-avoidance step along
        // its destination direction, and the checks below are skipped.
        UpdatePostAvoidance(entity, entityCircle, directionToDestination, avoidanceComponent);
      }
      else if (obstacle == Entity<Sim>.None || IsObstacleOnDestination(entity, entityCircle, GetEntityCircle(obstacle)))
      {
        // With no obstacle, or with an obstacle overlapping the mover's footprint at its
        // destination, the avoidance ends.
        EndAvoidance(entity);
      }
      else if (IsPathClear(entity, entityCircle, directionToDestination))
      {
        // A clear path to the destination ends it too.
        EndAvoidance(entity);
      }
      else if (avoidanceComponent.TimeSinceAvoidanceStateChanged >
               AvoidanceComponent.sMaxTimePostAvoiding)
      {
        // The stuck check runs only once the state has lasted past sMaxTimePostAvoiding.
        var obstacleCircle = GetEntityCircle(obstacle);

        // Check if we are still near the obstacle as some units like MULE push each other constantly making them believe they are stuck on something when they are not.
        if (avoidanceComponent.Avoiding && Real.Clamp01(Vector2.Distance(entityCircle.Position, obstacleCircle.Position) / (entityCircle.Radius + obstacleCircle.Radius)) < Q64Math.Epsilon1)
        {
          // The ratio is the centre distance over the summed radii, clamped to [0,1]. For example,
          // radii 1 and 1 with centres 0.5 apart give 0.25. Only nearly coincident centres fall
          // under Epsilon1.
          EndAvoidance(entity);
        }
        else
        {
          // Otherwise the mover is marked as actively avoiding.
          avoidanceComponent.Avoiding = true;
        }
      }
    }

    /// <summary>
    /// Ends the post avoidance movement.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdatePostAvoidance(Entity<Sim> entity, Circle entityCircle, Vector2 directionToDestination,
      AvoidanceComponent avoidanceComponent)
    {
      // Within the one-second limit the mover keeps stepping; past it the avoidance ends.
      if (avoidanceComponent.TimeSinceAvoidanceStateChanged <=
          AvoidanceComponent.sMaxTimePostAvoiding)
      {
        // Check if someone is avoiding me!
        var entitiesAwareThatISeeFrom = GetAwarenesses(entity);
        // Gathers awareness neighbours that carry an AvoidanceComponent; only whether there are
        // any is used.
        var entitiesToSlowDown = Collection<Entity<Sim>>.Create();

        foreach (var entitySeeingMe in entitiesAwareThatISeeFrom)
        {
          if (entitySeeingMe.HasComponent<AvoidanceComponent>())
          {
            entitiesToSlowDown.Add(entitySeeingMe);
          }
        }

        if (entitiesToSlowDown.Count > 0)
        {
          // Submitting its own position is a zero delta, so the mover adds no extra step while a
          // neighbour is avoiding.
          SubmitMove(entity, entityCircle.Position);
        }
        else
        {
          // Otherwise it adds half a tick of maximum speed along the given direction. For example,
          // speed 4 at 0.05 s per tick gives 0.1.
          SubmitMove(entity, entityCircle.Position + directionToDestination * GetSpeed(entity) * mDeltaTime * Real.Half);
        }
      }
      else
      {
        EndAvoidance(entity);
      }
    }
   
    /// <summary>
    /// Checks the obstacle against the end of the cached path.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool IsObstacleOnDestination(Entity<Sim> entity, Circle entityCircle, Circle obstacleCircle)
    {
      // The end of the path is the mover at its destination.
      var endDistance = Circle.Distance(obstacleCircle, new Circle(GetDestination(entity), entityCircle.Radius));

      // We can try to find another way.
      return endDistance <= Real.Zero;
    }

    /// <summary>
    /// Gets the the direction to destination.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private Vector2 GetDirectionToDestination(Entity<Sim> entity, Circle entityCircle, out bool longEnough)
    {
      // Without a destination there is no direction, and longEnough is false.
      if (!HasDestination(entity))
      {
        longEnough = false;
        return Vector2.Zero;
      }

      var entityDestination = GetDestination(entity);

      var toDestination = entityDestination - entityCircle.Position;
      var destLength = toDestination.Length;

      // If for some reason we are too close, simply sidestep and try again
      if (destLength < (Real.Half + entityCircle.Radius))
      {
        // Too close means under half a unit plus the radius, for example 1.2 away with radius 1.
        // The result is then the destination direction turned a quarter clockwise.
        longEnough = false;
        // At zero length there is no direction to sidestep from.
        if (destLength == Real.Zero)
        {
          return Vector2.Zero;
        }
        return new Vector2(toDestination.y / destLength, -toDestination.x / destLength);
      }

      // Normal case: the unit vector towards the destination.
      longEnough = true;
      return toDestination / destLength;
    }



    /// <summary>
    /// Checks if the path is clear until the destination - with a bit of forward.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool IsPathClear(Entity<Sim> entity, Circle entityCircle, Vector2 directionToDestination)
    {
      // The rays start this many radii ahead of the mover along the destination direction.
      const int kCheckWindowSize = 2;

      var entityDestination = GetDestination(entity);

      // forward is the direction turned a quarter counter-clockwise; it offsets the two side rays.
      var forward = new Vector2(-directionToDestination.y, directionToDestination.x);
      // Each ray runs from one flank of the start point, one radius out, to the matching flank of
      // the destination. The path is clear only when neither ray crosses a blocking cell.
      var destinationMinus = entityDestination.translate(-forward * entityCircle.Radius);
      var destinationPlus = entityDestination.translate(forward * entityCircle.Radius);

      // For example, radius 0.5 heading along +x puts the start point 1 unit ahead of the centre.
      var position = entityCircle.Position.translate(kCheckWindowSize * entityCircle.Radius * directionToDestination);
      var radius = entityCircle.Radius;
      bool hitObstacle;

      IsInCollision(
        entity,
        position - forward * radius,
        destinationMinus,
        out hitObstacle);

      // The second ray is not cast once the first has hit.
      if (hitObstacle)
      {
        return false;
      }

      IsInCollision(
        entity,
        position + forward * radius,
        destinationPlus,
        out hitObstacle);

      return !hitObstacle;
    }

    /// <summary>
    /// Finds the obstacle to avoid
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private Entity<Sim> FindObstacleToAvoid(Entity<Sim> entity, Circle entityCircle, Vector2 entityVelocity)
    {
      var awarenesses = GetAwarenesses(entity);
      // An empty list gives None, which DetectAvoidance treats as nothing to avoid.
      if(awarenesses.Count == 0)
      {
        return Entity<Sim>.None;
      }

      var entityRadius = entityCircle.Radius;
      var entityShape = entityCircle;
      var entityPosition = entityCircle.Position;

      // The first awareness is the default answer and fixes the reference side. It is Right when
      // its projection on the heading's right is zero or more, Left otherwise.
      var sentryEntity = awarenesses[0];
      var sentryPosition = GetEntityCircle(sentryEntity).Position;

      // The heading turned a quarter clockwise and normalised; its dot product with an offset is
      // positive for points to the right.
      var entityRight = new Vector2(entityVelocity.y, -entityVelocity.x).Unorm;
      var sentryDir = sentryPosition - entityPosition;
      var sentryProj = Vector2.Dot(entityRight, sentryDir);
      var sentryEntityStatus = sentryProj < Real.Zero ? AvoidanceComponent.Side.Left : AvoidanceComponent.Side.Right;
      var closestEntity = sentryEntity;
      // The default starts with its centre distance. Later candidates replace it either by centre
      // distance or by edge gap.
      var closestDistance = Vector2.Distance(sentryPosition, entityPosition);

      for (int i = 1; i < awarenesses.Count; ++i)
      {
        var wantedEntity = awarenesses[i];
        var otherPosition = GetEntityCircle(wantedEntity).Position;
        var otherShape = GetEntityCircle(wantedEntity);
        var distance = Vector2.Distance(otherPosition, entityPosition);

        var distanceResult = ShapeDistance(entityShape, otherShape);

        // An infinite edge gap falls back to comparing centre distances and skips the side filter.
        if(Q64Math.Infinity <= distanceResult.distance)
        {
          if (distance < closestDistance)
          {
            closestDistance = distance;
            closestEntity = wantedEntity;
          }

          continue;
        }

        var otherDir = otherPosition - entityPosition;
        var otherProj = Vector2.Dot(entityRight, otherDir);
        var otherEntityStatus = otherProj < Real.Zero ? AvoidanceComponent.Side.Left : AvoidanceComponent.Side.Right;

        // ignore if this entity is on the other side and we are too far away to prevent collision.
        if (distance > (entityRadius + GetEntityCircle(wantedEntity).Radius + entityRadius) && otherEntityStatus != sentryEntityStatus)
        {
          // For example, radii 1 and 0.5 give a cutoff of 2.5, so a neighbour 3 away on the other
          // side from the first awareness is ignored.
          continue;
        }

        // Otherwise the smallest edge gap wins, and an overlapping neighbour's negative gap beats
        // any non-overlapping one.
        if (distanceResult.distance < closestDistance)
        {
          closestDistance = distanceResult.distance;
          closestEntity = wantedEntity;
        }
      }

      return closestEntity;
    }

    /// <summary>
    /// Calculates the avoidance.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private AvoidanceComponent.Data CalculateAvoidance(Circle entityCircle, Circle obstacleCircle, Vector2 entityVelocity,
      Vector2 obstacleVelocity, AvoidanceComponent.Side currentSide)
    {
      return CalculateHardAvoidance(entityCircle, obstacleCircle, entityVelocity, obstacleVelocity, currentSide);
    }

    /// <summary>
    /// Calculates the hard avoidance type.
    /// It calculates a new direction that makes both agents steer to opposite directions.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private AvoidanceComponent.Data CalculateHardAvoidance(Circle entityCircle, Circle obstacleCircle,
      Vector2 entityVelocity, Vector2 obstacleVelocity, AvoidanceComponent.Side currentSide)
    {
      var entityPosition = entityCircle.Position;
      var obstaclePosition = obstacleCircle.Position;

      var data = new AvoidanceComponent.Data();

      // proj is positive when the obstacle lies to the right of the heading and negative when it
      // lies to the left.
      var entityRight = new Vector2(entityVelocity.y, -entityVelocity.x).Unorm;
      
      var entityToObstacle = obstaclePosition - entityPosition;
      var proj = Vector2.Dot(entityRight, entityToObstacle);

      var orthogonal = new Vector2(entityVelocity.y, -entityVelocity.x).Unorm;
      // This is the obstacle velocity's component across the mover's heading; near zero means it
      // moves along the heading's line or stands still.
      var dotProduct = Vector2.Dot(orthogonal, obstacleVelocity);
      // With Side None no switch is needed. With a side chosen, a switch is needed when the
      // obstacle lies on the recorded side (Left with proj < 0, Right with proj > 0) or barely
      // crosses the heading.
      var needToSwitch = currentSide != AvoidanceComponent.Side.None &&
                         (currentSide == AvoidanceComponent.Side.Left && proj < Real.Zero ||
                          currentSide == AvoidanceComponent.Side.Right && proj > Real.Zero ||
                          Real.Abs(dotProduct) < Q64Math.Epsilon1);

      var direction = Vector2.Zero;

      if (!needToSwitch)
      {
        if (currentSide == AvoidanceComponent.Side.None)
        {
          // The decision to avoid is positive.
          if (entityVelocity == Vector2.Zero)
          {
            // A zero heading gives a zero direction here; the collision check below may still
            // replace it.
            direction = entityVelocity * 2;
          }
          else if (proj < Real.Zero)
          {
            // Go to the opposite direction of the entity.
            direction = new Vector2(obstacleVelocity.y, -obstacleVelocity.x).Unorm;
            // Obstacle on the left: steer along the obstacle's velocity turned a quarter
            // clockwise, and record Left.
            data.Side = AvoidanceComponent.Side.Left;
          }
          else
          {
            // Go to the opposite direction of the entity.
            direction = new Vector2(-obstacleVelocity.y, obstacleVelocity.x).Unorm;
            // Obstacle on the right or dead ahead: steer along the counter-clockwise turn, and
            // record Right.
            data.Side = AvoidanceComponent.Side.Right;
          }
        }
        else
        {
          // A kept side reuses the turn that side was given.
          direction = currentSide == AvoidanceComponent.Side.Left
            ? new Vector2(obstacleVelocity.y, -obstacleVelocity.x).Unorm
            : new Vector2(-obstacleVelocity.y, obstacleVelocity.x).Unorm;
        }
        data.SwitchSide = false;
      }
      else
      {
        // SetData flips the stored side and then applies Side, which is set to the opposite of
        // currentSide below. The stored side therefore ends as data.Side.
        data.SwitchSide = true;

        // Taken when the obstacle velocity's component along entityRight is almost exactly one.
        if (Q64Math.AlmostEqual(Real.One, dotProduct))
        {
          // Both entities are moving parallel to each other but one is quicker than the other
          // Use a perpendicular direction between the entity and obstacle movements
          var currentEntityVelocitySqrMagnitude = Vector2.SquareMagnitude(entityVelocity);
          var currentObstacleVelocitySqrMagnitude = Vector2.SquareMagnitude(obstacleVelocity);
          var entityVelocityNormalized = Vector2.Zero;

          if (currentEntityVelocitySqrMagnitude > Q64Math.Epsilon1)
          {
            // Each velocity is divided by its squared magnitude, keeping its heading. Only the
            // sign of the sum's right component is used, so the result is entityRight or its
            // opposite.
            entityVelocityNormalized = entityVelocity / currentEntityVelocitySqrMagnitude;
          }

          var obstacleVelocityNormalized = Vector2.Zero;

          if (currentObstacleVelocitySqrMagnitude > Q64Math.Epsilon1)
          {
            obstacleVelocityNormalized = obstacleVelocity / currentObstacleVelocitySqrMagnitude;
          }

          direction = Vector2.Dot((obstacleVelocityNormalized + entityVelocityNormalized), entityRight) > Real.Zero ? entityRight : -entityRight;
        }
        else
        {
          // SwitchSide is always true here, so the crossing test alone decides. Since orthogonal
          // is perpendicular to the heading, their dot product is zero up to rounding, and the
          // heading comes back unchanged.
          if (data.SwitchSide && dotProduct < Q64Math.Epsilon1 && dotProduct > -Q64Math.Epsilon1)
          {
            direction = entityVelocity -
                        2 * Vector2.Dot(entityVelocity, orthogonal) * orthogonal;
          }
          else if (dotProduct > Real.Zero)
          {
            // A positive crossing component turns the obstacle velocity a quarter
            // counter-clockwise; otherwise it is turned clockwise.
            direction = new Vector2(-obstacleVelocity.y, obstacleVelocity.x).Unorm;
          }
          else
          {
            direction = new Vector2(obstacleVelocity.y, -obstacleVelocity.x).Unorm;
          }
        }

        // The recorded side flips: Left becomes Right, and anything else becomes Left.
        data.Side = currentSide == AvoidanceComponent.Side.Left
          ? AvoidanceComponent.Side.Right
          : AvoidanceComponent.Side.Left;
        dotProduct = Vector2.Dot(direction, entityVelocity);

        // A direction almost perpendicular to the heading is turned a further quarter
        // counter-clockwise.
        if (Real.Abs(dotProduct) < Q64Math.Epsilon1)
        {
          direction = new Vector2(-direction.y, direction.x);
        }
      }

      // Check if it's a collision
      var entityShape = entityCircle;
      var distanceResult = ShapeDistance(entityShape, obstacleCircle);

      // This is zero when the two move alike or are separating, and the check below treats that as
      // an immediate collision.
      var time = CalculateTimeToClosestApproach(entityPosition, obstaclePosition, entityVelocity, obstacleVelocity);

      // When the two already overlap, or their closest approach is now, the mover steers straight
      // away from the obstacle.
      if (distanceResult.distance <= 0 || time <= Real.Zero)
      {
        direction = (entityPosition - obstaclePosition).Unorm;
      }

      var towardsTime = Real.One;

      var normDirection = direction.Unorm;

      // With closest approach under one second, the heading speed is dropped from the step.
      if (time < AvoidanceComponent.sMaxTimeToCollision)
      {
        towardsTime = Real.Zero;
      }

      // The length is towardsTime times speed, plus 1 over sMaxTimeToCollision. For example, speed
      // 3 with closest approach 2 s away gives 4, and under 1 s it gives just 1.
      var entityPositionFuture = entityPosition + normDirection * (towardsTime * entityVelocity.Length + Q64Math.One /
                                                                                                 AvoidanceComponent.sMaxTimeToCollision);

      // SetData normalises this, so only its direction is kept.
      data.Direction = entityPositionFuture - entityPosition;

      return data;
    }

    /// <summary>
    /// Calculates the soft avoidance type.
    /// It just changes the speed and the heading.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private AvoidanceComponent.Data CalculateSoftAvoidance(Circle entityCircle, Circle obstacleCircle,
      Vector2 entityVelocity, Vector2 obstacleVelocity)
    {
      var entityRadius = entityCircle.Radius;
      var entityPosition = entityCircle.Position;
      var starget = obstacleCircle;
      var otherVelocity = obstacleVelocity;

      var data = new AvoidanceComponent.Data();

      var otherPosition = starget.Position;
      var toPoint = otherPosition - entityPosition;
      var chordLenSqr = Vector2.SquareMagnitude(toPoint);
      var invChordLenSqr = Q64Math.One / chordLenSqr;

      // The obstacle's velocity relative to the mover.
      var relativeVelocity = otherVelocity - entityVelocity;

      var collisionSum = (entityRadius + starget.Radius);
      var collisionSumSqr = collisionSum * collisionSum;
      // Squared centre distance minus squared summed radii, that is, the squared tangent length;
      // it is negative when the circles overlap.
      var perpSqr = chordLenSqr - collisionSumSqr;

      var toPointDotRelVel = Vector2.Dot(toPoint, relativeVelocity);

      var projection = entityVelocity.Project(toPoint);

      // When the dot product of the offset and the relative velocity is negative, the direction is
      // the mover's velocity projected onto the offset.
      if (toPointDotRelVel < Q64Math.Zero)
      {
        data.Direction = projection;
      }
      else
      {
        var invPerpSqr = Q64Math.One / perpSqr;
        var projectionDividend = (perpSqr * collisionSumSqr);
        // This reduces to R² times the square root of perpSqr, divided by d, where R is the summed
        // radii and d is the centre distance.
        var projectionQuotient = projectionDividend * Q64Math.Sqrt(invPerpSqr * invChordLenSqr);

        // The projection is blended with the offset's clockwise perpendicular, and both are
        // divided by the squared distance.
        data.Direction = (projection * perpSqr + new Vector2(toPoint.y, -toPoint.x) * projectionQuotient) * invChordLenSqr;
      }

      return data;
    }

    /// <summary>
    /// Gets the time to closest approach.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private Real CalculateTimeToClosestApproach(Vector2 entityPosition, Vector2 obstaclePosition, Vector2 entityVelocity,
      Vector2 obstacleVelocity)
    {
      var relativeVelocity = entityVelocity - obstacleVelocity;
      var relativeVelocitySummedSquare = Vector2.SquareMagnitude(relativeVelocity);

      // Equal velocities have no closest time; zero is returned.
      if (relativeVelocitySummedSquare == Real.Zero)
      {
        return Real.Zero;
      }

      // For example, a mover at the origin moving (2,0) and an obstacle standing at (4,0) give 8 /
      // 4 = 2 seconds.
      return Q64Math.Max(Real.Zero, Vector2.Dot(obstaclePosition - entityPosition, relativeVelocity) / relativeVelocitySummedSquare);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool HitMapObstacle(Entity<Sim> entity, ref Vector2 normal)
    {
      // A blocked cell within one radius ahead along the velocity is an obstacle; its normal
      // points back from it.
      var entityCircle = GetEntityCircle(entity);
      var ahead = GetVelocity(entity).Unorm;
      bool hitObstacle;
      // The ray reaches one unit past the edge; for example, radius 0.5 checks 1.5 ahead of the
      // centre.
      IsInCollision(entity, entityCircle.Position, entityCircle.Position + ahead * (entityCircle.Radius + Real.One), out hitObstacle);
      if (hitObstacle)
      {
        // On a hit the normal becomes the reversed heading; otherwise the caller's value is left
        // as it was.
        normal = -ahead;
      }

      return hitObstacle;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool AlmostArrived(Entity<Sim> entity, Circle entityCircle)
    {
      // Needs a MoveDestination, since GetDestination reads it without a null check.
      var entityDestination = GetDestination(entity);
      var distanceToGoal = Vector2.Distance(entityCircle.Position, entityDestination);

      return Q64Math.AlmostEqual(distanceToGoal, Real.Zero);
    }

    /// <summary>
    /// Ends the avoidance on the entity by making it go to its destination.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void EndAvoidance(Entity<Sim> entity)
    {
      var avoidance = entity.GetComponent<AvoidanceComponent>();
      if (avoidance != null)
      {
        // The component is detached before release, so the entity never holds a released instance.
        entity.RemoveComponent<AvoidanceComponent>();
        avoidance.Release();
      }
    }
    #endregion

    #region Entity state
    /// <summary>
    /// The distance between two shapes' edges: negative when they overlap.
    /// </summary>
    private struct DistanceResult
    {
      public Real distance;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static DistanceResult ShapeDistance(Circle first, Circle second)
    {
      return new DistanceResult { distance = Circle.Distance(first, second) };
    }

    /// <summary>
    /// Where the entity stands, as wide as its shape.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static Circle GetEntityCircle(Entity<Sim> entity)
    {
      return new Circle(PositionComponent.GetPosition2(entity), MoverHelper.GetRadius(entity));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsMoving(Entity<Sim> entity)
    {
      var movementSM = entity.GetComponent<MovementStateComponent>();
      // Without a MovementStateComponent the entity counts as not moving.
      return movementSM != null && !(movementSM.CurrentState is IdleMovementState);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool HasDestination(Entity<Sim> entity)
    {
      return entity.HasComponent<MoveDestination>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static Vector2 GetDestination(Entity<Sim> entity)
    {
      return entity.GetComponent<MoveDestination>().TerminalPosition2;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static Vector2 GetVelocity(Entity<Sim> entity)
    {
      var movementSM = entity.GetComponent<MovementStateComponent>();
      // The X and Z of the 3D velocity form the 2D ground velocity; it is zero without a movement
      // state.
      return movementSM != null ? movementSM.Velocity.XZ : Vector2.Zero;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static Real GetSpeed(Entity<Sim> entity)
    {
      var movementSM = entity.GetComponent<MovementStateComponent>();
      // This is maximum speed from the attributes, not current speed; it is zero when either the
      // state or the attributes are missing.
      return movementSM != null && movementSM.Attributes != null ? movementSM.Attributes.MaximumSpeed : Real.Zero;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static Collection<Entity<Sim>> GetAwarenesses(Entity<Sim> entity)
    {
      var awareness = entity.GetComponent<AwarenessComponent>();
      // This is the component's own list, so removals by callers change the component.
      return awareness != null ? awareness.Awarenesses : sNoAwarenesses;
    }

    /// <summary>
    /// The length of the mover's path still to go; zero without a path.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static Real GetRemainingPathLength(Entity<Sim> entity)
    {
      var pathComponent = entity.GetComponent<PathComponent>();
      if (pathComponent == null)
      {
        return Real.Zero;
      }

      var length = Real.Zero;
      var from = PositionComponent.GetPosition2(entity);
      // The walk starts at the last element, measured from the mover's position. For example, a
      // mover at (0,0) with waypoints (3,4) last and (3,10) before it gives 5 + 6 = 11.
      for (int i = pathComponent.ReversedPath.Count - 1; i >= 0; --i)
      {
        var to = pathComponent.ReversedPath[i].Position;
        length += Vector2.Distance(from, to);
        from = to;
      }

      return length;
    }

    /// <summary>
    /// The mover moves towards the position this tick, on top of what its state moved it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void SubmitMove(Entity<Sim> entity, Vector2 position)
    {
      // The target becomes a delta from the current position; a target equal to the position gives
      // a zero delta.
      MovementDelta.AccumulateMovementDelta(entity, position - PositionComponent.GetPosition2(entity));
    }

    /// <summary>
    /// Whether the segment crosses a cell that blocks the entity's kind of mover.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void IsInCollision(Entity<Sim> entity, Vector2 start, Vector2 end, out bool hitObstacle)
    {
      hitObstacle = false;
      // Without a bound map or its pathability data, every segment counts as unblocked.
      if (mGameMap?.Pathability == null)
      {
        return;
      }

      var raycaster = new PathfindRaycaster(PathfindingSimHelper.GetPathfindingGridLayer(entity, mGameMap));
      raycaster.Cast(start, end);
      hitObstacle = raycaster.NonPassableGrid;
    }

    /// <summary>
    /// The way along a wall: the goal direction without its part into the wall, or the wall's
    /// side when the goal lies straight into it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static Vector2 InferWallPseudoNormal(Vector2 toGoal, Vector2 wallNormal)
    {
      var normal = wallNormal.Unorm;
      // Removes the goal's component along the normal. For example, goal (3,4) with normal (0,-1)
      // leaves (3,0), which normalises to (1,0).
      var along = toGoal - normal * Vector2.Dot(toGoal, normal);
      if (along.SqrMagnitude == Real.Zero)
      {
        // A goal straight along the normal leaves nothing, so the normal turned a quarter
        // counter-clockwise is used instead.
        along = new Vector2(-normal.y, normal.x);
      }

      return along.Unorm;
    }
    #endregion

    [MethodImpl(MethodImplOptions.NoInlining)]
    void IUse<GameAttributes>.Bind(GameAttributes service)
    {
      // Reset first, so missing movement attributes leave the radius at zero.
      mAwarenessRadius = Real.Zero;

      // The avoidance awareness is as wide as the game's movement settings make it.
      var movementAttributes = service.GlobalMovementAttributes?.Value;
      if (movementAttributes != null)
      {
        mAwarenessRadius = movementAttributes.AvoidanceAwarenessRadius;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void IUse<GameAttributes>.Unbind(GameAttributes service)
    {
      // Unbinding returns the radius to zero.
      mAwarenessRadius = Real.Zero;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void IUse<RTSGameMap>.Bind(RTSGameMap service)
    {
      mGameMap = service;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void IUse<RTSGameMap>.Unbind(RTSGameMap service)
    {
      mGameMap = null;
    }
    #endregion
  }
}

namespace Carbon.Simulation
{
   using Carbon.Core;
   using Carbon.Core.Collections;
   using Carbon.Core.Entities;
   using Carbon.Core.Events;
   using Carbon.Core.Numerics.Q64;
   using System.Runtime.CompilerServices;

   /// <summary>
   /// Applies each mover's accumulated movement delta once per tick: the position moves by it,
   /// the mover turns towards where it goes at its turning speed, and the velocity the mover had
   /// is recorded. The deltas start the next tick empty.
   /// </summary>
   public partial class MovementDeltaProcessor : SimProcessorBase
   {
      private static readonly Name
         sCurrentPositionLabel = new Name(nameof(MovementDeltaProcessor) + "." + nameof(PositionComponent) + ".Move.Pre"),
         sMovementDeltaLabel = new Name(nameof(MovementDeltaProcessor) + "." + nameof(MovementDelta) + ".Move");

      /// <summary>
      /// A horizontal delta this small (squared) counts as standing still.
      /// </summary>
      private static readonly Real kMoveEpsilon = Real.One / 1000000;

      private readonly Collection<Entity<Sim>> mUpdatedEntities = new Collection<Entity<Sim>>();
      private readonly Collection<MovementStateComponent> mMovementStates = new Collection<MovementStateComponent>();
      private readonly Collection<Entity<Sim>> mMovedEntities = new Collection<Entity<Sim>>();
      private Real mOneOverDeltaTime = Real.One;
      private Real mDeltaTime = Real.One;
      private IEventBroadcaster mEventBroadcaster;
      private readonly System.Action<Entity<Sim>, EntityProcess<Sim, SimCreationPayload>, IConsistencyRecord> mProcessMoveDeltaDelegate;

      public MovementDeltaProcessor()
         : base(SimProfilerCategory.Movement, nameof(MovementDeltaProcessor)) =>
         this.mProcessMoveDeltaDelegate = this.ProcessMovementDelta;

      [MethodImpl(MethodImplOptions.NoInlining)]
      protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
      {
         this.ProcessTeleports(entityProcess);

         this.mMovementStates.Clear();

         this.mUpdatedEntities.Clear();

         this.mMovedEntities.Clear();

         // Computed once per tick. It turns a per-tick delta into a per-second velocity, for
         // example a delta of 0.5 at DeltaTime 0.1 gives a velocity of 5.
         this.mOneOverDeltaTime = Real.One / this.mDeltaTime;

         foreach (var mover in entityProcess.EntitySystem.Query().HasAll<MovementDelta>())
         {
            this.mUpdatedEntities.Add(mover);
         }

         consistencyRecord.BeginSection(sMovementDeltaLabel);

         for (int i = 0, count = this.mUpdatedEntities.Count; i < count; ++i)
         {
            var mover = this.mUpdatedEntities[i];

            var movementState = mover.GetComponent<MovementStateComponent>();
            if (movementState != null && mover.GetComponent<MovementDelta>().Delta3 != Vector3.kZero)
            {
               this.mMovementStates.Add(movementState);
               this.mMovedEntities.Add(mover);
            }

            this.mProcessMoveDeltaDelegate(mover, entityProcess, consistencyRecord);
         }

         for (int i = 0, ecount = this.mUpdatedEntities.Count; i < ecount; ++i)
         {
            var mover = this.mUpdatedEntities[i];
            var movementDelta = mover.GetComponent<MovementDelta>();

            var delta = movementDelta.Delta3;
            var movementState = mover.GetComponent<MovementStateComponent>();

            // A zero delta leaves Velocity unchanged, so a mover with no movement this tick
            // keeps its previous velocity.
            if (movementState != null && delta != Vector3.kZero)
            {
               movementState.Velocity = delta * this.mOneOverDeltaTime;
            }

            var velocity = mover.GetComponent<VelocityComponent>();
            if (velocity != null && movementState != null)
            {
               velocity.Velocity3 = movementState.Velocity;
            }

            // The delta is used up: next tick's movement accumulates from zero.
            movementDelta.WasIdle = delta.XZ.SqrMagnitude <= kMoveEpsilon;
            movementDelta.ClearDelta();
         }

         consistencyRecord.EndSection(sMovementDeltaLabel);

         // The movers' states after this tick's moves, in one event.
         if (this.mMovedEntities.Count > 0)
            this.mEventBroadcaster.BroadcastEvent(MoveStateUpdateEvent.GetEvent(this.mMovedEntities, this.mMovementStates));
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
      {
         base.OnInitialize(entityProcess);

         MovementDelta.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
         TeleportDestination.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
         entityProcess.AddHandler<TeleportEntityRequestEvent>(this.TeleportEntityRequestEventHandler);
         this.mEventBroadcaster = entityProcess;
         this.mDeltaTime = Real.One / ((Sim.Simulation)entityProcess).TicksPerSecond;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
      {
         base.OnShutdown(entityProcess);

         entityProcess.RemoveHandler<TeleportEntityRequestEvent>(this.TeleportEntityRequestEventHandler);
         this.mMovementStates.Clear();
         this.mEventBroadcaster = null;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public void ProcessMovementDelta(Entity<Sim> mover, EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
      {
         var transform = mover.GetComponent<PositionComponent>();
         if (transform == null)
            return;

         var entityPosition = transform.Position3;
         var delta3 = mover.GetComponent<MovementDelta>().Delta3;
         // The idle test uses only horizontal movement, so a purely vertical delta still counts as
         // idle.
         bool isIdle = delta3.XZ.SqrMagnitude <= kMoveEpsilon;

         consistencyRecord.AddElement(sCurrentPositionLabel, entityPosition.GetChecksum());

         // When there is nothing to face and the mover is idle, it only takes the vertical part
         // of the delta and returns before any turning. A moving mover with no target still goes
         // on to the rotation step.
         if (!HasTargetToFace(mover, entityPosition, delta3, isIdle, out var vectorToDesiredFacing))
         {
            if (isIdle)
            {
               if (delta3.Y != Real.Zero)
               {
                  transform.PreviousPosition3 = entityPosition;
                  transform.Position3 = entityPosition + new Vector3(Real.Zero, delta3.Y, Real.Zero);
                  this.mEventBroadcaster.BroadcastEvent(PositionChangedEvent.GetEvent(mover, transform.Position3));
               }

               return;
            }
         }

         if (!isIdle || delta3.Y != Real.Zero)
         {
            transform.PreviousPosition3 = entityPosition;
            transform.Position3 = entityPosition + delta3;
            this.mEventBroadcaster.BroadcastEvent(PositionChangedEvent.GetEvent(mover, transform.Position3));
         }

         var orientation = mover.GetComponent<OrientationComponent>();
         if (orientation == null || vectorToDesiredFacing.SqrMagnitude == Real.Zero)
            return;

         Real angularSpeed = GetAngularSpeed(mover) * this.mDeltaTime;

         Real angle = Real.Atan2(vectorToDesiredFacing.Y, vectorToDesiredFacing.X);
         Real simRotation = orientation.Orientation2.Angle;
         // The difference is brought into a signed range around zero, so the mover turns the
         // short way round.
         Real angleDif = WrapHalf(angle - simRotation);

         // Clamps the turn to the angular speed in both directions, so one tick never rotates past
         // that limit.
         if (angleDif > angularSpeed)
            angleDif = angularSpeed;
         else if (angleDif < -angularSpeed)
            angleDif = -angularSpeed;

         orientation.Orientation2 = new Orientation2(WrapHalf(simRotation + angleDif));
      }

      /// <summary>
      /// A mover that faces its target in 2D while moving faces the target of its range data;
      /// otherwise it faces the way it moves.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private static bool TryGetTargetToFace(Entity<Sim> entity, out Target<Sim> target)
      {
         var movementState = entity.GetComponent<MovementStateComponent>();
         var rangeData = entity.GetComponent<RangeData>();
         target = rangeData != null ? rangeData.Target : Target<Sim>.None;
         return
            movementState != null && movementState.Attributes != null && movementState.Attributes.FaceTargetIn2DWhenMoving &&
            movementState.CurrentState is GetInRangeToTargetMovementState && target.TargetIsValid;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private static bool HasTargetToFace(
         Entity<Sim> entity, Vector3 entityPosition, Vector3 delta3, bool isIdle, out Vector2 vectorToTargetToFace)
      {
         // A target is faced only while moving, so an idle unit does not keep turning toward a
         // point it is not moving to.
         if
         (
            TryGetTargetToFace(entity, out var target) &&
            !isIdle &&
            target.TryGetValidTargetPosition2(out var targetPosition)
         )
         {
            vectorToTargetToFace = targetPosition - entityPosition.XZ;
            return true;
         }

         vectorToTargetToFace = delta3.XZ;
         return !isIdle;
      }

      /// <summary>
      /// Radians per second: half a turn in the mover's u-turn time; a mover without a turning
      /// time turns at once.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private static Real GetAngularSpeed(Entity<Sim> entity)
      {
         var movementState = entity.GetComponent<MovementStateComponent>();

         if (movementState == null || movementState.Attributes == null || !movementState.Attributes.HasTurningTime)
            return Real.MaxValue / 1000;

         return Real.Pi / movementState.Attributes.TurningTime;
      }

      /// <summary>
      /// A teleport request keeps the entity's destination until this tick's moves are applied;
      /// a later request of the same tick replaces it.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void TeleportEntityRequestEventHandler(TeleportEntityRequestEvent ev)
      {
         var entity = ev.TeleportedEntity;
         if (!entity.IsAlive || !entity.HasComponent<PositionComponent>())
            return;

         var destination = entity.GetComponent<TeleportDestination>();
         if (destination == null)
            destination = entity.AddComponent(TeleportDestination.Reserve());
         destination.DestinationPosition = ev.NewPosition;
      }

      /// <summary>
      /// Teleported entities are put at their destinations before the movers' deltas apply: a
      /// mover stops where it was going, and the entity stands at the destination from this tick.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void ProcessTeleports(EntityProcess<Sim, SimCreationPayload> entityProcess)
      {
         this.mUpdatedEntities.Clear();
         foreach (var entity in entityProcess.EntitySystem.Query().HasAll<TeleportDestination>())
         {
            this.mUpdatedEntities.Add(entity);
         }

         for (int i = 0; i < this.mUpdatedEntities.Count; ++i)
         {
            var entity = this.mUpdatedEntities[i];
            var destination = entity.GetComponent<TeleportDestination>();
            var transform = entity.GetComponent<PositionComponent>();
            if (transform != null)
            {
               if (entity.HasComponent<MovementStateComponent>())
                  MovementStateComponent.SetToIdleWithZeroVelocity(entity, entityProcess);
               // What the mover had gathered to move this tick is dropped with its move.
               entity.GetComponent<MovementDelta>()?.ClearDelta();

               var position = new Vector3(destination.DestinationPosition.X, transform.Position3.Y, destination.DestinationPosition.Y);
               transform.PreviousPosition3 = position;
               transform.Position3 = position;
               this.mEventBroadcaster.BroadcastEvent(PositionChangedEvent.GetEvent(entity, position));
            }

            entity.RemoveComponent<TeleportDestination>();
            destination.Release();
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private static Real WrapHalf(Real angle)
      {
         while (angle > Real.Pi)
            angle -= Real.TwoPi;
         while (angle <= -Real.Pi)
            angle += Real.TwoPi;
         return angle;
      }
   }
}

namespace Carbon.Simulation
{
   using Carbon.Core;
   using Carbon.Core.Collections;
   using Carbon.Core.Entities;
   using Carbon.Core.Numerics.Q64;
   using System.Runtime.CompilerServices;

   public partial class MovementDeltaProcessor : SimProcessorBase
   {
      private static readonly Name
         sCurrentPositionLabel = new Name(nameof(MovementDeltaProcessor) + "." + nameof(EntityTransform2) + ".Move.Pre"),
         sMovementDeltaLabel = new Name(nameof(MovementDeltaProcessor) + "." + nameof(MovementDelta) + ".Move");

      private readonly Collection<Entity<Sim>> mUpdatedEntities = new Collection<Entity<Sim>>();
      private readonly Collection<MovementState> mMovementStates = new Collection<MovementState>();
      private Real mOneOverDeltaTime = Real.kOne;
      private readonly System.Action<Entity<Sim>, EntityProcess<Sim, SimCreationPayload>, IConsistencyRecord> mProcessMoveDeltaDelegate;

      public MovementDeltaProcessor() =>
         this.mProcessMoveDeltaDelegate = this.ProcessMovementDelta;

      [MethodImpl(MethodImplOptions.NoInlining)]
      protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
      {
         this.mMovementStates.Clear();

         this.mUpdatedEntities.Clear();

         // Computed once per tick. It turns a per-tick delta into a per-second velocity, for
         // example a delta of 0.5 at DeltaTime 0.1 gives a velocity of 5.
         this.mOneOverDeltaTime = Real.kOne / this.GameSim.DeltaTime;

         this.mUpdatedEntities.ExpandNonAlloc(entityProcess.ValidEntities);

         var cacheTicket1 = consistencyRecord.GetConsistencyCheckEntityProcessCacheTicket(entityProcess);

         bool isUnordered = this.IsUnordered;
         for (int i = 0, count = this.mUpdatedEntities.Count; i < count; ++i)
         {
            var mover = this.mUpdatedEntities[i];
            consistencyRecord.PushConsistencyCheckEntityContextElement(mover);

            // Grows the scratch list to at least this mover's component count, so the adds below
            // have room without reallocating mid-loop.
            if (this.mMovementStates.Count < mover.ComponentCount)
               this.mMovementStates.ExpandUninitialized(mover.ComponentCount - this.mMovementStates.Count);

            for (int j = 0, mcount = mover.ComponentCount; j < mcount; ++j)
            {
               var component = mover.ComponentAt(j);

               if (!(component is MovementState movementState))
                  continue;

               this.mMovementStates.Add(movementState);
            }

            // In unordered mode, movers are queued on the ".Move" process group instead of being
            // handled inline. The velocity pass below then reads whatever the scheduled work has
            // produced.
            if (isUnordered)
               this.GameSim.Scheduler.GetProcessGroup(this.GetType().Name + ".Move").Schedule(this.mProcessMoveDeltaDelegate, mover, entityProcess, consistencyRecord);
            else
               this.ProcessMovementDelta(mover, entityProcess, consistencyRecord);
            
            consistencyRecord.PopConsistencyCheckEntityContextElement();
         }

         // Leaves only this process's cache ticket, so the velocity pass is recorded against it
         // alone.
         consistencyRecord.ConsistencyCheckEntityProcessCacheTickets.Clear();
         consistencyRecord.ConsistencyCheckEntityProcessCacheTickets.Add(cacheTicket1);

         for (int i = 0, ecount = this.mUpdatedEntities.Count; i < ecount; ++i)
         {
            var mover = this.mUpdatedEntities[i];
            consistencyRecord.PushConsistencyCheckEntityContextElement(mover);

            for (int j = 0, mcount = mover.ComponentCount; j < mcount; ++j)
            {
               var component = mover.ComponentAt(j);

               if (!(component is MovementState movementState))
                  continue;

               var delta = movementState.MovementDelta;

               // A zero delta leaves Velocity unchanged, so a mover with no movement this tick
               // keeps its previous velocity.
               if (delta.Delta3 != Vector3.kZero)
               {
                  movementState.Velocity = delta.Delta3 * this.mOneOverDeltaTime;
               }
            }

            consistencyRecord.PopConsistencyCheckEntityContextElement();
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
      {
         base.OnInitialize(entityProcess);

         this.CreatesProcessGroup<Simulation.MovementDeltaProcessor.MeshHierarchySyncer>();
         this.UsesProcessGroup<EntityTransformProcessGroup>(sCurrentPositionLabel);
         this.UsesProcessGroup<Simulation.MovementDeltaProcessor.MeshHierarchySyncer>(sMovementDeltaLabel);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
      {
         base.OnShutdown(entityProcess);

         this.mMovementStates.Clear();
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void ProcessMovementDelta(Entity<Sim> mover, EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
      {
         mover.GetComponent<EntityTransform2>(out var transform);
         
         var entityPosition = transform.SimPosition;
         var delta3 = mover.GetComponentData<MovementDelta>().Delta3;
         // The idle test uses only horizontal movement, so a purely vertical delta still counts as
         // idle.
         bool isIdle = delta3.XZ.LengthSq <= Constants.kMoveEpsilon;

         MovementState.DebugCheckMover(entityPosition.XZ, delta3.XZ, transform.SimRotation);

         MovementState movementState = MovementState.Debug_CreateFromPositionAndNextPosition(
                                                      entityPosition.XZ,
                                                      entityPosition.XZ + delta3.XZ,
                                                      transform.SimRotation / Constants.kToDegrees,
                                                      Constants.DebugDrawRedMultiplier);

         TransformModifier2.ModifyMap(mover, movementState);

         // When there is nothing to face and the mover is idle, it only blends toward the snapped
         // ground height and returns before any turning. A moving mover with no target still goes
         // on to the rotation step.
         if (!HasTargetToFace(mover, entityPosition, isIdle, out var vectorToDesiredFacing))
         {
            if (isIdle)
            {
               // GroundSnapAmount is inverted here, so a snap amount of 0 moves fully to the new
               // ground position and 1 keeps the current one.
               transform.SimPosition = Vector3.LerpYCoordClamped(
                  entityPosition,
                  new Vector3(movementState.NewPosition, movementState.NewYCoord),
                  Real.kOne - movementState.GroundSnapAmount);

               return;
            }
         }

         Real angularSpeed = GetAngularSpeed(mover);

         Real angle = vectorToDesiredFacing.Atan2;
         Real simRotation = transform.SimRotation;
         simRotation = simRotation.WrapHalf();
         // Adding kHalf before the floored mod and wrapping afterwards brings the difference into
         // a signed range around zero.
         Real angleDif = Real.FlooredMod(angle - simRotation + Real.kHalf, Real.kOneHalfPi);
         angleDif = angleDif.WrapHalf();

         // A second candidate heading offset by kOneHalfPi is also tried, and the one with the
         // smaller absolute difference wins.
         Real angleTwo = angle + Real.kOneHalfPi;
         Real angleDifTwo = Real.FlooredMod(angleTwo - simRotation + Real.kHalf, Real.kOneHalfPi);
         angleDifTwo = angleDifTwo.WrapHalf();

         angleDif = angleDif.Abs() < angleDifTwo.Abs() ? angleDif : angleDifTwo;

         // Clamps the turn to the angular speed in both directions, so one tick never rotates past
         // that limit.
         if (angleDif > angularSpeed)
            angleDif = angularSpeed;
         else if (angleDif < -angularSpeed)
            angleDif = -angularSpeed;

         movementState.NewRotation = simRotation + angleDif;}

      [MethodImpl(MethodImplOptions.NoInlining)]
      private static bool TryGetTargetToFace(Entity<Sim> entity, out Target<Sim> target)
      {
         return
            TargetComponent.TryGetFacingTarget(entity, out target) ||
            TargetComponent.TryGetPrimaryTarget(entity, out target);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private static bool HasTargetToFace(
         Entity<Sim> entity, Vector3 entityPosition, bool isIdle, out Vector3 vectorToTargetToFace)
      {
         // A location target is ignored while idle, so an idle unit does not keep turning toward a
         // point it is not moving to.
         if
         (
            TryGetTargetToFace(entity, out var target) &&
            !(isIdle && target.IsLocation)
         )
            return target.GetVectorTo(entityPosition, out vectorToTargetToFace);

         vectorToTargetToFace = default;
         return false;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private static Real GetAngularSpeed(Entity<Sim> entity)
      {
         var angularSpeed = entity.GetComponent<RTSAngularSpeed>().Speed;

         if (EntityMeshHierarchy.AncestorMeshHierarchyHasAngularSpeed(entity, out var hierarchyAngularSpeed))
            angularSpeed = hierarchyAngularSpeed;

         // An ancestor mesh hierarchy's angular speed overrides the entity's own before the
         // maximum is applied and the value is converted to radians.
         return angularSpeed.Retrigger(Constants.kMaxAngularSpeed) / Constants.kToDegrees;
      }
   }
}

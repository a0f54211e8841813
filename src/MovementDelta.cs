/*
 * Pooled per-entity component that gathers the movement asked for during one tick. Callers add 2D
 * or 3D deltas through AccumulateMovementDelta, which attaches the component on first use. The sum
 * stays in Delta3 until it is cleared.
 */
namespace Carbon.Simulation
{
   using System.Runtime.CompilerServices;
   using Carbon.Core;
   using Carbon.Core.Entities;
   using Carbon.Core.Numerics.Q64;
   
   public sealed class MovementDelta :
      PooledComponentBase<Sim, MovementDelta>
   {
      public Vector3 Delta3;
      /// <summary>
      /// ClearDelta and pool release reset only Delta3, so WasIdle and GroundNormal keep their last
      /// values.
      /// </summary>
      public bool WasIdle;
      public Vector3 GroundNormal = Vector3.kUp;

      public Vector2 Delta2
      {
         // The getter reads XZ; the setter rebuilds Delta3 from the value and keeps the current Y.
         [MethodImpl(MethodImplOptions.NoInlining)] get => this.Delta3.XZ;
         [MethodImpl(MethodImplOptions.NoInlining)] set => this.Delta3 = new Vector3(value, this.Delta3.Y);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      protected override void OnPoolObjectReleased()
      {
         this.ClearDelta();
         base.OnPoolObjectReleased();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public void ClearDelta() =>
         this.Delta3 = Vector3.kZero;

      /// <summary>
      /// The 2D overload adds a delta with a zero vertical part.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public static void AccumulateMovementDelta(
         Entity<Sim> mover, Vector2 delta) =>
            MovementDelta.AccumulateMovementDelta(mover, new Vector3(delta, Real.kZero));

      [MethodImpl(MethodImplOptions.NoInlining)]
      public static void AccumulateMovementDelta(
         Entity<Sim> mover, Vector3 delta) =>
            MovementDelta.GetOrAttachMovementDeltaComponent(mover).Delta3 += delta;

      /// <summary>
      /// Reuses an attached component, or else reserves one from the pool and attaches it.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public static MovementDelta GetOrAttachMovementDeltaComponent(
         Entity<Sim> mover)
      {
         return
            mover.TryGetComponent<MovementDelta>(out var component) ?
            component :
            mover.AttachComponent(
               MovementDelta.Reserve());
      }

      /// <summary>
      /// Both getters read the attached component without attaching one.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public static Vector2 GetDelta2(Entity<Sim> entity) =>
         entity.GetComponent<MovementDelta>().Delta2;
      
      [MethodImpl(MethodImplOptions.NoInlining)]
      public static Vector3 GetDelta3(Entity<Sim> entity) =>
         entity.GetComponent<MovementDelta>().Delta3;
   }
}

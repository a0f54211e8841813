/*
 * Pooled component holding an entity's collision attributes, its active collision layer and a
 * pre-collision state.
 */
namespace Carbon.Simulation
{
   using System.Runtime.CompilerServices;
   using Data;

   public sealed class RTSCollision :
      PooledComponentBase<Sim, RTSCollision>
   {
      public RTSCollisionAttributes Attributes;
      public RTSCollisionLayer ActiveCollisionLayer;
      public RTSPreCollisionState PreCollisionState;

      [MethodImpl(MethodImplOptions.NoInlining)]
      public static RTSCollision Reserve(
         RTSCollisionAttributes attributes)
      {
         
         var result = Reserve();
         result.Attributes = attributes;
         // Every reservation gets a fresh pre-collision state.
         result.PreCollisionState = new RTSPreCollisionState();
         
         return result;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      protected override void OnPoolObjectReleased()
      {
         this.ActiveCollisionLayer = RTSCollisionLayer.None;
         // Release resets the layer to None and renews the state, but leaves Attributes for the
         // next Reserve to overwrite.
         this.PreCollisionState = new RTSPreCollisionState();

         base.OnPoolObjectReleased();
      }
   }
}

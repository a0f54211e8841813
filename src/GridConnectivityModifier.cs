namespace Carbon.Simulation
{
   using System.Runtime.CompilerServices;
   using Carbon.Core.Grid;
   using Carbon.Core.Numerics.Q64;
   using Data;

   public sealed class GridConnectivityModifier :
      PooledComponentBase<Sim, GridConnectivityModifier>
   {
      public GridConnectivityModifierPayload Connectivity;
      public GridSightModifierPayload Sight;

      /// <summary>
      /// Builds the payload with zero yaw. The initializer then replaces Connectivity with a
      /// payload that uses the entity's actual rotation.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public static GridConnectivityModifier Reserve(
         GridConnectivityModifierAttributes connectivityAttributes,
         GridSightModifierAttributes sightAttributes, GridCellID anchor, ConstructionLayer layer)
      {
         var size =
            GridConnectivityModifierPayload.GetSizeIn90DegreeIncrements(
               connectivityAttributes.Size, Real.kZero);
   
         // Draws the instance from the pool, so every field that matters has to be set here or it
         // keeps values from its last use.
         var component = kFactory.Create();
         component.Connectivity = 
            new GridConnectivityModifierPayload(
               layer,
               size,
               Real.kZero,
               false,
               false,
               anchor,
               connectivityAttributes.ObstMod);
         
         component.Sight =
            new GridSightModifierPayload(sightAttributes.HeightClass, anchor);

         return component;
      }
      /// <summary>
      /// Resets both payloads to default before pooling, so a reused modifier never carries a
      /// previous building's map data.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      protected override void OnPoolObjectReleased()
      {
         this.Connectivity = default;
         this.Sight = default;

         base.OnPoolObjectReleased();
      }

      
      [MethodImpl(MethodImplOptions.NoInlining)]
      public int GetChecksum()
      {
         // The combined checksum covers both connectivity and sight state. A change in either one
         // shows up in the total.
         return this.Connectivity.Checksum + this.Sight.Checksum;
      }
   }
}

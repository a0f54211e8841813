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
      /// Builds the payloads at the given anchor. The processor replaces them with payloads at
      /// the cell the entity stands on when it applies the modifier.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public static GridConnectivityModifier Reserve(
         GridConnectivityModifierAttributes connectivityAttributes,
         GridSightModifierAttributes sightAttributes, GridCellID anchor, ConstructionLayer layer)
      {
         // Draws the instance from the pool, so every field that matters has to be set here or it
         // keeps values from its last use.
         var component = Reserve();
         component.Attributes = connectivityAttributes;
         component.SightAttributes = sightAttributes;
         component.Connectivity = 
            new GridConnectivityModifierPayload(
               connectivityAttributes,
               anchor,
               layer);
         
         component.Sight =
            sightAttributes != null ? new GridSightModifierPayload(sightAttributes, anchor) : default;
         component.IsApplied = false;

         return component;
      }

      /// <summary>
      /// The attributes the payloads are built from; the processor rebuilds them at the cell the
      /// entity stands on when it applies the modifier.
      /// </summary>
      public GridConnectivityModifierAttributes Attributes;
      public GridSightModifierAttributes SightAttributes;

      /// <summary>
      /// True while the modifier's cells are blocked on the map.
      /// </summary>
      public bool IsApplied;

      /// <summary>
      /// Resets both payloads to default before pooling, so a reused modifier never carries a
      /// previous building's map data.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      protected override void OnPoolObjectReleased()
      {
         this.Connectivity = default;
         this.Sight = default;
         this.Attributes = null;
         this.SightAttributes = null;
         this.IsApplied = false;

         base.OnPoolObjectReleased();
      }

      
      [MethodImpl(MethodImplOptions.NoInlining)]
      public int GetChecksum()
      {
         // The combined checksum covers both connectivity and sight state. A change in either one
         // shows up in the total.
         return this.Connectivity.GetChecksum() + this.Sight.GetChecksum();
      }
   }
}

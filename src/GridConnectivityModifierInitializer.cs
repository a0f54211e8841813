namespace Carbon.Simulation
{
   using Core;
   using Core.Entities;
   using Core.Grid;
   using Core.Map;
   using Core.Numerics.Q64;
   using System.Runtime.CompilerServices;
   using Data;

   public static class GridConnectivityModifierInitializer
   {
      [MethodImpl(MethodImplOptions.NoInlining)]
      public static EntityInitializer<Sim> CreateInitializer(
         EntityProcess<Sim, SimCreationPayload> entityProcess) =>
            (entity, attributes, entityBlueprint) =>
               Initializer(entity, attributes, entityBlueprint, entityProcess);

      /// <summary>
      /// Attaches the modifier and asks the processor to apply it; the processor blocks the cells
      /// under the entity at the start of its next pass, when the entity has been placed.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private static void Initializer(
         Entity<Sim> entity,
         EntityBlueprintElement attributes,
         EntityBlueprint entityBlueprint,
         EntityProcess<Sim, SimCreationPayload> entityProcess)
      {
         if (!(attributes is GridConnectivityModifierAttributes gridConnectivityAttributes))
         {
            return;
         }

         var sightAttributes =
            entityBlueprint.FindElement<GridSightModifierAttributes>();

         var modifier =
            GridConnectivityModifier.Reserve(
               gridConnectivityAttributes, sightAttributes, GridCellID.None, ConstructionLayer.Ground);

         entity.AddComponent(modifier);

         var modifyMapEvent = ModifyMapEvent.GetEvent(entity);
         entityProcess.Post(modifyMapEvent);
      }
   }
}

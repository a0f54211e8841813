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
         GridRect gridRect, EntityProcess<Sim, SimCreationPayload> entityProcess) =>
            (entity, attributes, entityBlueprint) =>
               Initializer(entity, attributes, entityBlueprint, gridRect, entityProcess);

      [MethodImpl(MethodImplOptions.NoInlining)]
      private static void Initializer(
         Entity<Sim> entity,
         EntityBlueprintElement attributes,
         EntityBlueprint entityBlueprint,
         GridRect gridToSnapTo,
         EntityProcess<Sim, SimCreationPayload> entityProcess)
      {
#if DEBUG_SIMULATION_BUILD
         if (!entity.GetComponent<Blueprint<Sim>>(out var blueprintComponent))
            blueprintComponent = entity.AttachComponentImmediate(Blueprint<Sim>.kFactory.Create(entity.Simulation));

         blueprintComponent.AddBlueprintElement(entityBlueprint, attributes);
#endif

         if (!(attributes is GridConnectivityModifierAttributes gridConnectivityAttributes))
         {
            attributes.LogInvalidAttributes<GridConnectivityModifierAttributes>(entity);
            return;
         }

         var entityRotation = entity.GetComponent<EntityRotation>();

         var size =
            GridConnectivityModifierPayload.GetSizeIn90DegreeIncrements(
               gridConnectivityAttributes.Size, entityRotation.Yaw);

         var cell =
            GridConnectivityModifierPayload.GetCellIDAtCenter(
               gridToSnapTo, entity.GetComponent<EntityPosition>().Position, size);

         var modifierPayload =
            new GridConnectivityModifierPayload
            (
               gridConnectivityAttributes.ConstructionLayer,
               size,
               entityRotation.Yaw,
               false,
               false,
               cell
            );

         var sightAttributes =
            entity.AttributeMap.TryGetValue<GridSightModifierAttributes>(attributes.AttributeMapIndex);

         var sightPayload =
            new GridSightModifierPayload(sightAttributes.HeightClass, cell);

         var blockingLayersAttribute =
            entity.AttributeMap.TryGetValue<BlockingLayersAttribute>(attributes.AttributeMapIndex);

         if (blockingLayersAttribute is object)
         {
            modifierPayload.BlockingLayers = blockingLayersAttribute.ToBlockingLayers();
            modifierPayload.BlocksAnyLayer = blockingLayersAttribute.BlocksAny();
         }

         var modifier =
            GridConnectivityModifier.Reserve(
               gridConnectivityAttributes, sightAttributes, cell, gridConnectivityAttributes.ConstructionLayer);

         modifier.Connectivity = modifierPayload;
         modifier.Sight = sightPayload;
         entity.AttachComponentImmediate(modifier);

         entity.AttachOnExitSimulationAction(
            e => e.GetComponentData<GridConnectivityModifier>().Release());

         entityProcess.TryExecuteAfterInitialization(entity, () =>
         {
            var pos = entity.GetComponentData<EntityPosition>();
            var entityMapping = entity.GetComponent<RTSEntityMapping>();
            var initialEntityPosition = pos.Position;

            var playerHasVision =
               entity.GetComponentData<FactionHandle>().Has(PlayersAtStart.kLocalHandle);

            entity.AttachOrReplaceComponent<MapModificationTracker2>(new MapModificationTracker2())
               .SetFields(initialEntityPosition, cell, entityRotation.Yaw, playerHasVision);

            var mapModification =
               new MapModification(
                  entityMapping.GameMap,
                  entityMapping.GameMap.GridRect,
                  cell,
                  gridConnectivityAttributes.ConstructionLayer,
                  size,
                  entityRotation.Yaw,
                  entity,
                  (gridConnectivityAttributes.ObstMod == 0)
                     ? ObstacleModifier.No
                     : ObstacleModifier.Yes,
                  0,
                  null);
                                  
            var modifyMapEvent = new ModifyMapEvent();
            modifyMapEvent.Blueprint = entityBlueprint;
            modifyMapEvent.AttributeMapIndex = attributes.AttributeMapIndex;
            modifyMapEvent.MapModification = mapModification;
            modifyMapEvent.SimCreationPayload = entityProcess.CreationPayload;

            entity.Simulation.EventSimulationSystem.PostEvent(modifyMapEvent);
         });
      }
   }
}

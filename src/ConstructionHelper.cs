namespace Carbon.Simulation
{
    using System;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using Carbon.Core;
    using Carbon.Core.Collections;
    using Carbon.Core.Entities;
    using Carbon.Core.Grid;
    using Carbon.Core.Map;
    using Carbon.Core.Numerics.Q64;
    using Carbon.Logging;
    using Carbon.Simulation.Data;

    /// <summary>
    /// Helper class for construction.
    /// </summary>
    public static partial class ConstructionHelper
    {
        /// <summary>
        /// Entities created in the ghost stage are those that can be thrown away without having any effect on the simulation.
        /// These may be created for, say, calculating whether a potential structure builds.
        /// </summary>
        public const EntityLifetimeStage kGhostStage = EntityLifetimeStage.Instantiation;

        /// <summary>
        /// The expected number of constructors per tick.
        /// </summary>
        public const int kExpectedConstructorsPerTick = 50;

        /// <summary>
        /// Generates unique identifiers for ongoing asset constructions.
        /// </summary>
        public static IDGenerator ConstructionIDGenerator;

        /// <summary>
        /// Value representing an invalid construction ID.
        /// </summary>
        public const uint kInvalidConstructionID = 0u;

        /// <summary>
        /// Initializes the construction helper utility.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initialize()
        {
            // IDs are drawn from Int32.MinValue + 1 up to Int32.MaxValue minus a quarter of the
            // full int range. The range is 4294967295 / 4 = 1073741823, giving an upper bound of
            // 1073741824.
            var generator = new UniqueRangedIDGenerator();
            // The lower bound starts above Int32.MinValue, and the long cast keeps the range
            // subtraction from overflowing int.
            generator.Initialize(Int32.MinValue + 1, (int) (Int32.MaxValue - ((long) Int32.MaxValue - Int32.MinValue) / 4));
            ConstructionIDGenerator = generator;
        }

        /// <summary>
        /// Shuts down the construction helper utility.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Shutdown()
        {
            // Initialize must have run first; otherwise ConstructionIDGenerator is null here.
            ConstructionIDGenerator.Shutdown();
        }

        /// <summary>
        /// Client Side check for if the construct position is valid
        /// </summary>
        /// <returns>True if the construction is valid.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ValidateConstruction(Entity<Sim> constructor, Vector2 positionToConstruct, EntityBlueprint blueprintToConstruct, RTSGameMap rtsGameMap)
        {
            // The discard drops the anchor entity when only the yes/no result is needed.
            return ValidateConstruction(constructor, positionToConstruct, blueprintToConstruct, rtsGameMap, out _);
        }

        /// <summary>
        /// Like <see cref="ValidateConstruction(Carbon.Core.Entities.Entity{Carbon.Simulation.Sim},Carbon.Core.Numerics.Q64.Vector2,Carbon.Simulation.EntityBlueprint,Carbon.Core.Map.RTSGameMap)"/> but evaluates the structure
        /// as if located on the anchor entity, if any.
        /// </summary>
        /// <param name="constructor">The constructor.</param>
        /// <param name="positionToConstruct">The position to construct.</param>
        /// <param name="blueprintToConstruct">The blueprint.</param>
        /// <param name="rtsGameMap">The RTS game map.</param>
        /// <param name="anchorEntity">Optionally, an entity to use the position of as a possible anchor. Not applied to constructions on the perimeter.</param>
        /// <returns>True if the construction is valid.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ValidateConstruction(Entity<Sim> constructor, Vector2 positionToConstruct, EntityBlueprint blueprintToConstruct, RTSGameMap rtsGameMap,
                                                out Entity<Sim> anchorEntity)
        {
            // This version's map has no perimeter ring and no anchor grid, so only the grid tests
            // are made: the blueprint must construct at all, its foundation's place must be open
            // on its construction layer, and no building may stand on its footprint there (the
            // map's layer of unbuildable cells). No anchor is reported.
            ConstructionAttributes constructionAttributes = blueprintToConstruct.GetElement<ConstructionAttributes>();

            bool result = constructionAttributes != null &&
                          ConstructionHelper.IsFoundationAreaOpen(rtsGameMap, constructionAttributes.ConstructionLayer, positionToConstruct) &&
                          ConstructionHelper.IsFoundationAreaBuildable(rtsGameMap, constructionAttributes.ConstructionLayer, positionToConstruct, blueprintToConstruct);

            anchorEntity = Entity<Sim>.None;
            return result;
        }

        /// <summary>
        /// Determines whether the specified foundation can be built at a given position on a map.
        /// </summary>
        /// <param name="rtsGameMap">The rts game map.</param>
        /// <param name="layer">The construction layer of the foundation.</param>
        /// <param name="constructionPosition">The construction position.</param>
        /// <returns>
        ///   <c>true</c> if [is foundation area open] [the specified rts game map]; otherwise, <c>false</c>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsFoundationAreaOpen(RTSGameMap rtsGameMap, ConstructionLayer layer, Vector2 constructionPosition)
        {
            // A ground foundation needs a cell walkers can enter; one in the air only needs to be
            // on the map.
            return layer == ConstructionLayer.Air
                ? rtsGameMap.GridRect.Contains(constructionPosition)
                : rtsGameMap.IsPositionValid(constructionPosition);
        }

        /// <summary>
        /// Whether no building stands on the cells the blueprint's foundation (its grid modifier's,
        /// one cell without one) takes, centred on the position, on its construction layer or the
        /// anchored layer: the map's layer of unbuildable cells tells. A map without that layer, or
        /// a blueprint of no layer, has nothing in the way.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsFoundationAreaBuildable(RTSGameMap rtsGameMap, ConstructionLayer layer, Vector2 constructionPosition, EntityBlueprint blueprint)
        {
            UnbuildableGridLayer<Sim> unbuildableLayer = rtsGameMap.GetLayer<UnbuildableGridLayer<Sim>>();
            if (unbuildableLayer == null || layer == ConstructionLayer.None)
            {
                return true;
            }

            GridRect mapRect = rtsGameMap.GridRect;
            GridConnectivityModifierAttributes modifierAttributes = blueprint.GetElement<GridConnectivityModifierAttributes>();
            int dimensions = modifierAttributes != null && modifierAttributes.Foundation.Dimensions > 0 ? modifierAttributes.Foundation.Dimensions : 1;
            GridCellID centreCell = mapRect.GetCellID(constructionPosition);
            int offset = (dimensions - 1) / 2;
            Vector2 anchorCorner = mapRect.AnchorCorner + new Vector2(centreCell.X - offset, centreCell.Y - offset) * mapRect.CellWidth;
            var footprint = new GridRect((ushort)dimensions, (ushort)dimensions, mapRect.CellWidth, anchorCorner);

            return unbuildableLayer.IsPositionBuildable(constructionPosition, footprint, layer);
        }

        /// <summary>
        /// The check is compiled only in DEBUG builds; in release builds calls to it are removed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        public static void AssertEntityIsInGhostStage(Entity<Sim> entity)
        {
            Assert.That(entity.GetComponent<EntityInitializationComponent<Sim>>().CurrentLifetimeStage == ConstructionHelper.kGhostStage);
        }
    

        /// <summary>
        /// Asks for the blueprint's construction at the target by the constructor
        /// (EnqueueConstructionRequestEvent, under a new construction ID): the construction queue
        /// processor makes its site, paid by the constructor's commander, in the ghost stage
        /// (Instantiation) and under construction, and queues it on the constructor.
        /// On success the state holds the constructor, the process and the construction ID, which
        /// marks it initialized. Fails for a constructor without a ConstructorComponent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryEnqueueConstruction(IConstructionState state, Entity<Sim> constructor, Target<Sim> target,
            EntityBlueprint blueprint, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            if (blueprint == null || !constructor.TryGetComponent(out ConstructorComponent constructorComponent))
            {
                return false;
            }

            uint constructionID = ConstructionIDGenerator.NextID();
            entityProcess.Post(EnqueueConstructionRequestEvent.GetEvent(constructionID, constructor, blueprint, target.TargetPosition));

            state.Constructor = constructor;
            state.EntityProcess = entityProcess;
            state.ConstructionID = constructionID;
            return true;
        }

        /// <summary>
        /// Whether the state's construction is still queued or under way on its constructor; false
        /// once it has completed or been cancelled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsStateActive(IConstructionState state)
        {
            if (!state.IsInitialized || !state.Constructor.TryGetComponent(out ConstructorComponent constructorComponent))
            {
                return false;
            }

            // A request the construction queue processor holds is still to become a site.
            Entity<Sim> current = constructorComponent.CurrentEntityToConstruct;
            return constructorComponent.ConstructionIDToQueuedEntity.ContainsKey(state.ConstructionID)
                || (state.Constructor.TryGetComponent(out ConstructionQueueComponent constructionQueue) && constructionQueue.Contains(state.ConstructionID))
                || (current != null && current != Entity<Sim>.None && ConstructionIDComponent.GetConstructionID(current) == state.ConstructionID);
        }

        /// <summary>
        /// Takes the state's construction site off its constructor's queue and despawns it, or its
        /// request off the constructor's construction queue; a construction already under way is
        /// left to run. Returns whether a queued site or request was removed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryCancelConstructionForState(IConstructionState state)
        {
            if (!state.IsInitialized || !state.Constructor.TryGetComponent(out ConstructorComponent constructorComponent))
            {
                return false;
            }

            // A request still waiting to become a site is dropped (the constructor's next one
            // starts from its requirements).
            if (state.Constructor.TryGetComponent(out ConstructionQueueComponent constructionQueue) && constructionQueue.Remove(state.ConstructionID))
            {
                if (state.Constructor.TryGetComponent(out ConstructionStateComponent stateComponent))
                {
                    state.Constructor.RemoveComponent<ConstructionStateComponent>();
                    stateComponent.Release();
                }
                return true;
            }

            if (!constructorComponent.ConstructionIDToQueuedEntity.TryGetValue(state.ConstructionID, out Entity<Sim> site))
            {
                return false;
            }

            constructorComponent.ConstructionIDToQueuedEntity.Remove(state.ConstructionID);
            constructorComponent.EntityToConstructQueue.Remove(site);
            if (site.TryGetComponent(out UnderConstructionComponent underConstructionComponent))
            {
                // What was paid for the site goes back to its payers.
                GameAttributes.RefundInvoices(underConstructionComponent.OriginalInvoices);
                InventoryInvoice<Sim>.Release(underConstructionComponent.OriginalInvoices);
            }
            state.EntityProcess?.DespawnEntity(site);
            return true;
        }
    }
}

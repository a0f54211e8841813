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
            // This version's map has no perimeter ring and no anchor grid, so only the plain
            // grid test is made: the blueprint must construct at all, and its foundation's place
            // must be open on its construction layer. No anchor is reported.
            ConstructionAttributes constructionAttributes = blueprintToConstruct.GetElement<ConstructionAttributes>();

            bool result = constructionAttributes != null &&
                          ConstructionHelper.IsFoundationAreaOpen(rtsGameMap, constructionAttributes.ConstructionLayer, positionToConstruct);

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
        /// The check is compiled only in DEBUG builds; in release builds calls to it are removed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        public static void AssertEntityIsInGhostStage(Entity<Sim> entity)
        {
            Assert.That(entity.GetComponent<EntityInitializationComponent<Sim>>().CurrentLifetimeStage == ConstructionHelper.kGhostStage);
        }
    

        private static readonly Collection<InventoryInvoice<Sim>> sNoInvoices = new Collection<InventoryInvoice<Sim>>();

        /// <summary>
        /// Creates the construction site of the blueprint at the target in the ghost stage
        /// (Instantiation), owned by the constructor's commander and under construction, and queues
        /// it on the constructor.
        /// On success the state holds the constructor, the process and the site's ID, which marks it
        /// initialized. Fails for a constructor without a ConstructorComponent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryEnqueueConstruction(IConstructionState state, Entity<Sim> constructor, Target<Sim> target,
            EntityBlueprint blueprint, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            if (blueprint == null || !constructor.TryGetComponent(out ConstructorComponent constructorComponent))
            {
                return false;
            }

            Entity<Sim> commander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(constructor);
            Entity<Sim> site = entityProcess.MakeAndInitializeEntity(new EntityMakerPayload<SimCreationPayload>
            {
                Label = blueprint.Name,
                Blueprint = blueprint,
                LifetimeStage = EntityLifetimeStage.Instantiation,
                CreationPayload = new SimCreationPayload
                {
                    CommanderEntity = commander,
                    ParentEntity = commander,
                    HasPosition = true,
                    Position = target.TargetPosition,
                    HasOrientation = true,
                    Orientation = OrientationComponent.GetOrientation2(constructor),
                },
            });
            // The site is under construction from the start, with nothing paid for it yet.
            site.AttachComponent(UnderConstructionComponent.Reserve(blueprint.GetElement<ConstructionAttributes>(), sNoInvoices));

            constructorComponent.EntityToConstructQueue.Add(site);
            constructorComponent.ConstructionIDToQueuedEntity[site.GlobalId] = site;

            state.Constructor = constructor;
            state.EntityProcess = entityProcess;
            state.ConstructionID = site.GlobalId;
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

            Entity<Sim> current = constructorComponent.CurrentEntityToConstruct;
            return constructorComponent.ConstructionIDToQueuedEntity.ContainsKey(state.ConstructionID)
                || (current != null && current != Entity<Sim>.None && current.GlobalId == state.ConstructionID);
        }

        /// <summary>
        /// Takes the state's construction site off its constructor's queue and despawns it; a
        /// construction already under way is left to run. Returns whether a queued site was removed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryCancelConstructionForState(IConstructionState state)
        {
            if (!state.IsInitialized || !state.Constructor.TryGetComponent(out ConstructorComponent constructorComponent)
                || !constructorComponent.ConstructionIDToQueuedEntity.TryGetValue(state.ConstructionID, out Entity<Sim> site))
            {
                return false;
            }

            constructorComponent.ConstructionIDToQueuedEntity.Remove(state.ConstructionID);
            constructorComponent.EntityToConstructQueue.Remove(site);
            state.EntityProcess?.DespawnEntity(site);
            return true;
        }
    }
}

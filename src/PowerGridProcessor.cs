/*
 * Keeps each commander's power grid as a count, per cell, of the providers covering that cell. On
 * an UpdatePowerGridEvent the handler finds the provider's commander and that commander's grid. It
 * then checks that the provider's position lies on the map and on a cell an allied commander
 * already powers. Next it flood-fills the cells within the provider's radius into a reused
 * scratchpad and adds or subtracts one on each. The map rectangle comes from the bound map
 * service, and the allied commander list is one static scratchpad shared by every call.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Algorithms;
using Carbon.Core.Entities;
using Carbon.Core.Grid;
using Carbon.Core.Pipeline;
using Carbon.Core.Processes;
using Carbon.Core.Collections;
using Carbon.Core.Concurrency;
using Carbon.Core.Logging;
using Carbon.Core.Map;
using Carbon.Core.Services;
using Carbon.Core.Numerics.Q64;
using Carbon.Jobs;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class PowerGridProcessor : SimProcessorBase, IUse<RTSGameMap>
    {
        static readonly Name sNoOpName = new Name(nameof(PowerGridProcessor));

        /// <summary>
        /// Decides which cells the flood fill may enter: those within the power radius of the
        /// centre by Euclidean distance, compared in squares so no square root is needed, and
        /// inside the map rectangle.
        /// </summary>
        struct PowerFillPredicate : IPredicate<GridCellID>
        {
            GridRect mGridRect;
            GridCellID mCenterCell;
            int mPowerDistanceSquared;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public PowerFillPredicate(GridRect gridRect, GridCellID centerCell, int powerDistanceSquared)
            {
                mGridRect = gridRect;
                mCenterCell = centerCell;
                mPowerDistanceSquared = powerDistanceSquared;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool Invoke(GridCellID cell)
            {
                var dx = cell.X - mCenterCell.X;
                var dy = cell.Y - mCenterCell.Y;

                // Example with radius 3, so 9: an offset of (2,2) gives 8 and is taken, while
                // (3,1) gives 10 and is refused.
                if (dx * dx + dy * dy <= mPowerDistanceSquared)
                {
                    // A cell in range but off the map is refused here, so the fill stays on the
                    // grid.
                    return mGridRect.Contains(cell);
                }

                return false;
            }
        }

        const int kExpectedAlliedCommanderCollectionSize = 3;
        /// <summary>
        /// Filled by IsInsidePowerGrid; being static, it is one list for every processor instance
        /// and every call.
        /// </summary>
        static readonly Collection<Entity<Sim>> sAlliedCommanderCollectionScratchpad;

        /// <summary>
        /// The map's grid rectangle, set when the map service is bound and replaced with a new
        /// default-constructed rectangle on unbind.
        /// </summary>
        GridRect mGridRect = new GridRect();
        EntityProcess<Sim, SimCreationPayload> mEntityProcess;

        /// <summary>
        ///     Scratchpad for performing fill algorithms.
        /// </summary>
        GridAlgorithms.FloodFillScratchPad mFillScratchPad;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(
            EntityProcess<Sim, SimCreationPayload> entityProcess,
            IConsistencyRecord consistencyRecord)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Made once and reused by every event, which is why the handler clears its front
            // before each fill.
            mFillScratchPad = new GridAlgorithms.FloodFillScratchPad();
            mEntityProcess = entityProcess;

            // Every power change reaches a grid through this handler; OnShutdown removes the same
            // method.
            entityProcess.AddHandler<UpdatePowerGridEvent>(UpdatePowerToGridEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.RemoveHandler<UpdatePowerGridEvent>(UpdatePowerToGridEventHandler);
        }

        void IUse<RTSGameMap>.Bind(RTSGameMap service) => mGridRect = service.GridRect;

        void IUse<RTSGameMap>.Unbind(RTSGameMap service) => mGridRect = new GridRect();

        [MethodImpl(MethodImplOptions.NoInlining)]
        void UpdatePowerToGridEventHandler(UpdatePowerGridEvent ev)
        {
            // Each failed check returns before any grid is touched: a missing event, a dead or
            // invalid provider, or a provider without its component or attributes.
            if (ev == null)
                return;
            if (ev.PowerGridProviderEntity.IsValid == false || ev.PowerGridProviderEntity.IsAlive == false)
                return;

            if (ev.PowerGridProviderEntity.TryGetComponent(out PowerGridProviderComponent provider) == false || provider.Attributes == null)
                return;

            var powerRadius = provider.Attributes.Radius;
            // The provider itself when it is a commander, else the commander that owns it.
            var commander = ev.PowerGridProviderEntity.HasComponent<Commander<Sim>>()
                ? ev.PowerGridProviderEntity
                : CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(ev.PowerGridProviderEntity);

            if (commander.IsValid == false || commander.IsAlive == false)
            {
                The.Logger.WarningIf($"Received an invalid GridConnectivity update from non-commander entity {ev.PowerGridProviderEntity} and we failed to retrieve commander from it, skipping update.");
                return;
            }


#region Update power information in Sim Global Model.

            {
            // The provider processor adds this grid to the commander before posting the add event;
            // a commander without one is skipped without a warning.
            var powerGrid = commander.GetComponent<PowerGridComponent>();

            if (powerGrid == null)
                return;

            if (ev.PowerGridProviderEntity.HasComponent<PositionComponent>() == false)
            {
                The.Logger.WarningIf(
                    $"Ignoring a Commander PowerGrid update from a producer [{ev.PowerGridProviderEntity}] we could not apply power grid without a position.");
                return;
            }
            var snapPosition = PositionComponent.GetPosition2(ev.PowerGridProviderEntity);
            // The map's grid is the rectangle the power cells are counted in.
            var gridRectReference = mGridRect;
            if (gridRectReference == null || gridRectReference.IsValid == false)
            {
                The.Logger.WarningIf($"Ignoring a Commander PowerGrid update from a producer [{ev.PowerGridProviderEntity}] received a non-valid rectangle for positioning.");
                return;
            }
            // The update goes ahead only if the provider's cell is already powered by an allied
            // commander, or the commander has no allies at all; otherwise it is dropped, for
            // removal as well as for addition.
            bool isCellInsidePowerGrid = IsInsidePowerGrid(
                commander,
                snapPosition,
                gridRectReference
            );

            if (isCellInsidePowerGrid == false)
            {
                The.Logger.WarningIf($"Entity {ev.PowerGridProviderEntity} is not updating the power status of all items.");
                return;
            }

            var placementCenterCellID = gridRectReference.WorldPositionToCell(snapPosition);

            var ce = mFillScratchPad.Front;
            // Clearing the front drops the previous event's cells, which would otherwise be
            // counted again.
            ce.Clear();

            // The switch below reads the cells to change from this same front set after the fill.
            PopulateFloodedCells(mFillScratchPad, gridRectReference, placementCenterCellID, powerRadius);

            switch (ev.Operation)
            {

                // Each update moves every reached cell by exactly one, so providers stack: two
                // covering a cell leave it at 2, and removing one leaves 1, still powered.
                case TransactionOperator.Add:
                    AddPowerToCells(powerGrid, ce.Set);
                    break;
                case TransactionOperator.Remove:
                    RemovePowerFromCells(powerGrid, ce.Set);
                    break;
                // Any other operator changes no cell and is only logged.
                default:
                    The.Logger.Error($"Unsupported power grid operation {ev.Operation} from {ev.PowerGridProviderEntity}.");
                    break;
            }
            #endregion
            }
        }

        #region State Query

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void AddPowerToCells(PowerGridComponent powerGrid, Collection<GridCellID> cellIDCollection)
        {
            // Passes 1 as the new value with a combiner that adds it to the cell's current count.
            powerGrid.PoweredCells.SetValues(
                cellIDCollection,
                1,
                (oldValue, newValue) => { return oldValue + newValue; },
                0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void RemovePowerFromCells(PowerGridComponent powerGrid, Collection<GridCellID> cellIDCollection)
        {
            // The subtracting twin of AddPowerToCells; because cells hold counts, a cell still
            // covered by another provider stays above zero.
            powerGrid.PoweredCells.SetValues(
                cellIDCollection,
                1,
                (oldValue, newValue) => { return oldValue - newValue; },
                0);
        }

        /// <remarks>
        ///     This method requires synchronization so it must not run in parallel inside a job processor.
        /// </remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsInsidePowerGrid(
            Entity<Sim> commander,
            Vector2 snapPosition,
            GridRect gridRectReference)
        {
            if (gridRectReference.Contains(snapPosition) == false)
            {
                The.Logger.WarningIf($"snapPosition: {snapPosition} not fit within bounds: {gridRectReference.ToWorldRect()}");
                return false;
            }

            // This fills the shared static scratchpad, which is why the method must not run in
            // parallel.
            GetActiveAlliedCommanders(commander, sAlliedCommanderCollectionScratchpad);

            var placementCenterCellID = gridRectReference.WorldPositionToCell(snapPosition);

            // With no friendly commander found, every cell on the map counts as powered.
            if (sAlliedCommanderCollectionScratchpad.Count == 0)
            {
                The.Logger.WarningIf($"Commander {commander} has no allied commanders, assuming cell {placementCenterCellID} is powered");
                return true;
            }

            return DoesCellHavePower(placementCenterCellID, sAlliedCommanderCollectionScratchpad);
        }

        /// <summary>
        /// Returns true at the first living ally whose grid holds a count above zero at the cell;
        /// dead, invalid and gridless allies are skipped, and an empty list gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool DoesCellHavePower(GridCellID cellID, Collection<Entity<Sim>> alliedCommanders)
        {
            foreach (var ally in alliedCommanders)
            {
                if (ally.IsValid == false || ally.IsAlive == false)
                    continue;

                var powerGrid = ally.GetComponent<PowerGridComponent>();
                if (powerGrid == null)
                    continue;

                if (powerGrid.PoweredCells.GetValue(cellID) <= 0)
                    continue;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Fills the list with the living commanders that the commander's relations name as
        /// friendly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void GetActiveAlliedCommanders(Entity<Sim> commander, Collection<Entity<Sim>> alliedCommanders)
        {
            // Cleared first, so a commander without a relations component leaves an empty list
            // rather than the previous call's allies.
            alliedCommanders.Clear();
            if (commander.IsValid == false || commander.TryGetComponent(out CommanderRelationCollection<Sim> relations) == false)
                return;

            foreach (var relation in relations)
            {
                // Friendly is tested as a flag, so a state that combines Friendly with other flags
                // still counts as allied.
                if (relation != null && (relation.CurrentRelation & DiplomacyState.Friendly) != 0
                    && relation.RelatedCommander.IsValid && relation.RelatedCommander.IsAlive)
                {
                    alliedCommanders.Add(relation.RelatedCommander);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void PopulateFloodedCells(
            GridAlgorithms.FloodFillScratchPad scratchpad,
            GridRect gridRect,
            GridCellID centerCellID,
            int radius)
        {
            // Squared once here so that the predicate compares squared distances; a radius of 0
            // lets it accept only the centre cell.
            var powerDistanceSquared = radius * radius;

            var fillPredicate = new PowerFillPredicate(
                gridRect,
                centerCellID,
                powerDistanceSquared
            );

            // The fill grows from the cells in its front, so it starts at the centre cell.
            scratchpad.Front.Set.Add(centerCellID);

            GridAlgorithms.Fill(
                in fillPredicate,
                in scratchpad,
                scratchpad.Front
            );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static PowerGridProcessor()
        {
            // Sized for the expected number of allied commanders, three.
            sAlliedCommanderCollectionScratchpad = new Collection<Entity<Sim>>(kExpectedAlliedCommanderCollectionSize);
        }

        #endregion
    }
}

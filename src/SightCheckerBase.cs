using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Grid;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;

namespace Carbon.Simulation
{
    public abstract class SightCheckerBase<TEntity> : IUse<GameAttributes>, IUse<RTSGameMap> where TEntity : EntityType
    {
        #region SightChecker Base

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected SightCheckerBase()
        {
            mCommanderSights = new Dictionary<Entity<TEntity>, SightSpatialGrid<TEntity>>(kCommanderSightsCapacity);
            mEntityScratchpad = new Collection<Entity<TEntity>>(kEntityScratchpadCapacity);
        }

        public abstract bool EntityCanSeePosition(Entity<TEntity> entity, Vector2 position);

        public abstract bool EntityCanSeeCircle(Entity<TEntity> entity, Circle circle);

        public abstract bool EntityCanDetectStealthAtCircle(Entity<TEntity> entity, Circle circle);

        /// <summary>
        /// Whether the entity sees the spottable within its sight range, edge to edge; a
        /// spottable hidden by camouflage only from inside the same camouflage.
        /// </summary>
        public abstract bool EntityCanSeeEntity(Entity<TEntity> entity, Entity<TEntity> spottable);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddCommanderSight(Entity<TEntity> commander)
        {
            #if DEBUG
            Assert.That(!mCommanderSights.ContainsKey(commander));
            #endif

            var spatialGrid = SightSpatialGrid<TEntity>.Create(mGridRect, kSpatialCellInitialCapacity, kSpatialGridCellRatio);
            mCommanderSights[commander] = spatialGrid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasCommanderSight(Entity<TEntity> commander)
        {
            return mCommanderSights.ContainsKey(commander);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateObserver(Observer<TEntity> oldObserver, Observer<TEntity> newObserver, Entity<TEntity> commander)
        {
            AssertThatCommanderSightExists(oldObserver, commander);
            AssertThatCommanderSightExists(newObserver, commander);

            var spatialGrid = mCommanderSights[commander];
            spatialGrid.RemoveObserver(oldObserver);
            spatialGrid.AddObserver(newObserver);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddObserver(Observer<TEntity> observer, Entity<TEntity> commander)
        {
            AssertThatCommanderSightExists(observer, commander);

            var spatialGrid = mCommanderSights[commander];
            spatialGrid.AddObserver(observer);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool RemoveObserver(Observer<TEntity> observer, Entity<TEntity> commander)
        {
            AssertThatCommanderSightExists(observer, commander);

            var spatialGrid = mCommanderSights[commander];
            return spatialGrid.RemoveObserver(observer);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CommanderOrVisionProvidersCanSeePosition(Entity<TEntity> commander, Vector2 position)
        {
            var commandCenter = mGridRect.GetCellID(position);

            if(!mGridRect.Contains(commandCenter))
            {
                return false;
            }

            var spatialGridForCommander = mCommanderSights[commander];

            var cells = spatialGridForCommander.GetCells(mGridRect, commandCenter);
            foreach(var cell in cells)
            {
                foreach(var observer in cell.Observers)
                {
                    // If the observer sees the position, stop checking: 
                    // other observers within the cell don't need to be checked anymore.
                    if(observer.EntityCanSeePosition(position))
                    {
                        spatialGridForCommander.DiscardReadOnlyCells(cells);
                        return true;
                    }
                }
            }

            // Discard the cells we fetched from the SightSpatialGrid.
            spatialGridForCommander.DiscardReadOnlyCells(cells);

            // No observer provide vision for the commander at this location.
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CommanderSightResult<TEntity> QueryCommanderSightAtPosition(Entity<TEntity> commander, Vector2 position)
        {
            var queryData = new CommanderSightPositionQuery<TEntity>(commander, position, false);

            return QueryCommanderSight(queryData);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CommanderSightResult<TEntity> QueryCommanderSightWithinRadius(Entity<TEntity> commander, Vector2 position, Real radius)
        {
            var queryData = new CommanderSightCircleQuery<TEntity>(commander, new Circle(position, radius), false);

            return QueryCommanderSight(queryData);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CommanderSightResult<TEntity> QueryCommanderSightAtCircle(Entity<TEntity> commander, Circle circle)
        {
            var queryData = new CommanderSightCircleQuery<TEntity>(commander, circle, false);

            return QueryCommanderSight(queryData);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CommanderSightResult<TEntity> QueryCommanderSight<TQuery>(TQuery query)
            where TQuery : ICommanderSightQuery<TEntity>
        {
            // The commander's observers near the query are gathered, then the first one that sees
            // answers it.
            if (!mCommanderSights.TryGetValue(query.Commander, out var commanderSight))
            {
                return CommanderSightResult<TEntity>.Failure;
            }

            mEntityScratchpad.Clear();
            query.GatherItems(commanderSight, mEntityScratchpad);
            for (int i = 0; i < mEntityScratchpad.Count; ++i)
            {
                var observingEntity = mEntityScratchpad[i];
                if (query.CanSee(this, observingEntity))
                {
                    mEntityScratchpad.Clear();
                    return new CommanderSightResult<TEntity>(observingEntity, true, query.DetectStealth);
                }
            }

            mEntityScratchpad.Clear();
            return CommanderSightResult<TEntity>.Failure;
        }

        /// <summary>
        /// Whether one of the commander's observers sees the circle; when stealth is to be
        /// detected, within its stealth detection range.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanSee(Entity<TEntity> commander, bool detectStealth, Entity<TEntity> observingEntity, Circle circle)
        {
            return detectStealth ? EntityCanDetectStealthAtCircle(observingEntity, circle) : EntityCanSeeCircle(observingEntity, circle);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanSee(Entity<TEntity> commander, Vector2 position, Entity<TEntity> observingEntity, bool detectStealth)
        {
            return detectStealth ? EntityCanDetectStealthAtCircle(observingEntity, new Circle(position, Real.Zero)) : EntityCanSeePosition(observingEntity, position);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ushort GetBoostedHeightTierAtPosition(Vector2 positionToBoost)
        {
            var terrainSight = mGameAttributes.Terrain.Sight;
            var heightTier = mHeightGridLayer.GetHeightTier(mGridRect, positionToBoost);

            return terrainSight.BoostTerrainLevel(heightTier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool BoostedHeightTierIsGreaterOrEqual(Vector2 positionToBoost, Vector2 otherPosition)
        {
            var terrainSight = mGameAttributes.Terrain.Sight;
            
            var heightTierToBoost = mHeightGridLayer.GetHeightTier(mGridRect, positionToBoost);
            var boostedHeight = terrainSight.BoostTerrainLevel(heightTierToBoost);

            var otherHeightTier = mHeightGridLayer.GetHeightTier(mGridRect, otherPosition);

            return boostedHeight >= otherHeightTier;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected ushort GetHeightTierAtPosition(Vector2 position)
        {
            return mHeightGridLayer.GetHeightTier(mGridRect, position);
        }

        [Conditional("DEBUG")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AssertThatCommanderSightExists(Observer<TEntity> observer, Entity<TEntity> commander)
        {
            Assert.That(mCommanderSights.ContainsKey(commander));
            var spatialGrid = mCommanderSights[commander];
            Assert.That(spatialGrid.IsValid);
        }

        #endregion

        #region IUse<GameAttributes, RTSGameMap> Implementations

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Bind(GameAttributes service)
        {
            mGameAttributes = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Unbind(GameAttributes service)
        {
            mGameAttributes = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Bind(RTSGameMap service)
        {
            mGridRect = service.GridRect;
            // A map may have no height layer (the height tiers are then unknown, as for the
            // actions that draw at height zero without one), so its absence is not asserted.
            mHeightGridLayer = service.GetLayer<HeightGridLayer>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Unbind(RTSGameMap service)
        {
            mGridRect = GridRect.Empty;
            mHeightGridLayer = null;
        }



        #endregion

        #region Constants

        private const int kCommanderSightsCapacity = 8;
        private const int kEntityScratchpadCapacity = 1000;
        private static readonly Real kSpatialGridCellRatio = 3;
        private const int kSpatialCellInitialCapacity = 250;

        #endregion

        #region Fields

        private readonly Dictionary<Entity<TEntity>, SightSpatialGrid<TEntity>> mCommanderSights;

        private GridRect mGridRect;
        private HeightGridLayer mHeightGridLayer;
        private GameAttributes mGameAttributes;

        private readonly Collection<Entity<TEntity>> mEntityScratchpad;

        #endregion

        #region Properties

        private Dictionary<Entity<TEntity>, SightSpatialGrid<TEntity>>.KeyCollection CommanderSightKeys
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mCommanderSights.Keys;
            }
        }

        #endregion
    }
}

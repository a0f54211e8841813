using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Collections.Extensions;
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

        public abstract bool EntityCanSeePosition(Entity<TEntity> entity, Vector2 position);

        public abstract bool EntityCanSeeCircle(Entity<TEntity> entity, Circle circle);

        public abstract bool EntityCanDetectStealthAtCircle(Entity<TEntity> entity, Circle circle);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddCommanderSight(Entity<TEntity> commander)
        {
            #if DEBUG
            Assert.That(!mCommanderSights.ContainsKey(commander));
            #endif

            var spatialGrid = new SightSpatialGrid<TEntity>();
            spatialGrid.Initialize(kSpatialCellInitialCapacity, 0, kSpatialGridCellRatio, 8);
            mCommanderSights[commander] = spatialGrid;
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
            var commandCenter = mGridRect.GetCellForPosition(position.ToInt2());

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
            var queryData = new CommanderSightQueryAtPositionData<TEntity>
            {
                Position = position
            };

            Entity<TEntity> nearestOwner;
            var isVisible = QueryCommanderSight(queryData).FirstOrDefault(commander, out nearestOwner);

            return new CommanderSightResult<TEntity>
            {
                Entity = nearestOwner,
                SightStatus = isVisible ? CommanderSightStatus.Visible : CommanderSightStatus.NotVisible
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CommanderSightResult<TEntity> QueryCommanderSightWithinRadius(Entity<TEntity> commander, Vector2 position, Real radius)
        {
            var queryData = new CommanderSightQueryWithinRadiusData<TEntity>
            {
                Position = position,
                Radius = radius
            };

            Entity<TEntity> nearestOwner;
            var isVisible = QueryCommanderSight(queryData).FirstOrDefault(commander, out nearestOwner);

            return new CommanderSightResult<TEntity>
            {
                Entity = nearestOwner,
                SightStatus = isVisible ? CommanderSightStatus.Visible : CommanderSightStatus.NotVisible
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CommanderSightResult<TEntity> QueryCommanderSightAtCircle(Entity<TEntity> commander, Circle circle)
        {
            var queryData = new CommanderSightQueryAcrossCircleData<TEntity>
            {
                Circle = circle
            };

            Entity<TEntity> nearestOwner;
            var isVisible = QueryCommanderSight(queryData).FirstOrDefault(commander, out nearestOwner);

            return new CommanderSightResult<TEntity>
            {
                Entity = nearestOwner,
                SightStatus = isVisible ? CommanderSightStatus.Visible : CommanderSightStatus.NotVisible
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CommanderSightResult<TEntity> QueryCommanderSight<TQuery>(TQuery query)
            where TQuery : ICommanderSightQuery<TEntity>
        {
            var queryForCommanderSightResults = new CommanderSightQueryForCommanderSightResults<TQuery, TEntity>(query);

            return new CommanderSightResult<TEntity>
            {
                SightStatus = queryForCommanderSightResults.Evaluate(mGridRect, mCommanderSights, mEntityScratchpad)
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ushort GetBoostedHeightTierAtPosition(Vector2 positionToBoost)
        {
            var terrainSight = mGameAttributes.Terrain.Sight;
            var worldRect = mGridRect.ToWorldRect();
            var terrainPos = CommanderSightHelper.WorldToTerrainPosition(positionToBoost, worldRect);
            var heightTier = mHeightGridLayer.HeightGrid.SampleClamped(terrainPos);

            return terrainSight.BoostTerrainLevel(heightTier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool BoostedHeightTierIsGreaterOrEqual(Vector2 positionToBoost, Vector2 otherPosition)
        {
            var terrainSight = mGameAttributes.Terrain.Sight;
            var worldRect = mGridRect.ToWorldRect();
            
            var terrainPosToBoost = CommanderSightHelper.WorldToTerrainPosition(positionToBoost, worldRect);
            var heightTierToBoost = mHeightGridLayer.HeightGrid.SampleClamped(terrainPosToBoost);
            var boostedHeight = terrainSight.BoostTerrainLevel(heightTierToBoost);

            var terrainOtherPos = CommanderSightHelper.WorldToTerrainPosition(otherPosition, worldRect);
            var otherHeightTier = mHeightGridLayer.HeightGrid.SampleClamped(terrainOtherPos);

            return boostedHeight >= otherHeightTier;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected ushort GetHeightTierAtPosition(Vector2 position)
        {
            var worldRect = mGridRect.ToWorldRect();
            var terrainPos = CommanderSightHelper.WorldToTerrainPosition(position, worldRect);
            return mHeightGridLayer.HeightGrid.SampleClamped(terrainPos);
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
            mGridRect = service.Size;
            mHeightGridLayer = service.GetHeightLayer() as HeightGridLayer;
            Assert.That(mHeightGridLayer != null);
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

        private DictionaryExtensions.KeyIterator< Entity<TEntity>, SightSpatialGrid<TEntity> > CommanderSightKeys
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

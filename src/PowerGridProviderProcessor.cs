using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Grid;
using Carbon.Core.Map;
using Carbon.Core.Services;

namespace Carbon.Simulation
{
    /// <summary>
    /// Puts each power grid provider's power on its commander's grid once the provider stands on
    /// the map, and takes it off again when the provider is removed. The power itself is counted
    /// by PowerGridProcessor.
    /// </summary>
    public sealed class PowerGridProviderProcessor : SimProcessorBase, IUse<RTSGameMap>
    {
        static readonly Name sNoOpName = new Name(nameof(PowerGridProviderProcessor));

        EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        GridRect mGridRect;

        /// <summary>
        /// The providers whose power is on their commander's grid.
        /// </summary>
        readonly SELRENEXHashSet<Entity<Sim>> mPoweringProviders = new SELRENEXHashSet<Entity<Sim>>();
        readonly Collection<Entity<Sim>> mNewProviders = new Collection<Entity<Sim>>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(
            EntityProcess<Sim, SimCreationPayload> entityProcess,
            IConsistencyRecord consistencyRecord)
        {
            // A provider starts powering once it has a place on the map.
            mNewProviders.Clear();
            foreach (var entity in entityProcess.EntitySystem.Query().HasAll<PowerGridProviderComponent>())
            {
                if (!mPoweringProviders.Contains(entity) && entity.Has<PositionComponent>())
                    mNewProviders.Add(entity);
            }

            foreach (var entity in mNewProviders)
                AddProvider(entity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEntityProcess = entityProcess;
            PowerGridProviderComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
            PowerGridComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);

            entityProcess.AddHandler<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            entityProcess.AddHandler<TriggerEntityDespawnEvent>(TriggerEntityDespawnEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.RemoveHandler<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            entityProcess.RemoveHandler<TriggerEntityDespawnEvent>(TriggerEntityDespawnEventHandler);
            mPoweringProviders.Clear();
            mEntityProcess = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void TriggerEntityDespawnEventHandler(TriggerEntityDespawnEvent ev)
        {
            RemoveProvider(ev.EntityToDespawn);
        }

        /// <summary>
        /// A provider that is completed adds its power to its commander's grid, one that shuts
        /// down removes it; the commander gets its grid with its first provider.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
            if (ev.NewStage == EntityLifetimeStage.Shutdown)
                RemoveProvider(ev.UpdatedEntity);
            else if (ev.NewStage == EntityLifetimeStage.Completed)
                AddProvider(ev.UpdatedEntity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void RemoveProvider(Entity<Sim> entity)
        {
            if (mPoweringProviders.Remove(entity))
            {
                mEntityProcess.Post(UpdatePowerGridEvent.GetEvent(entity, TransactionOperator.Remove));
                // A provider on its way out provides no more, so it is not taken up again before
                // it goes.
                entity.RemoveComponent<PowerGridProviderComponent>();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void AddProvider(Entity<Sim> entity)
        {
            if (!entity.Has<PowerGridProviderComponent>() || mPoweringProviders.Contains(entity) || !entity.Has<PositionComponent>())
                return;

            var ownerCommander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity);
            // An entity without a valid owning commander is ignored.
            if (ownerCommander.IsValid == false)
                return;

            if (ownerCommander.Has<PowerGridComponent>() == false)
            {
                // The owner must have a grid before the provider's cells are added to it.
                var powerGrid = PowerGridComponent.Reserve();
                powerGrid.PoweredCells = new Grid2SparseProperty<int>(0);
                powerGrid.PoweredCells.Initialise(PowerGridComponent.kInitialCapacity, int.MaxValue, 0);
                powerGrid.PoweredCells.AssignGridRect(mGridRect);
                ownerCommander.AddComponent(powerGrid);
            }

            mPoweringProviders.Add(entity);
            mEntityProcess.Post(UpdatePowerGridEvent.GetEvent(entity, TransactionOperator.Add));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Bind(RTSGameMap service) => mGridRect = service.GridRect;

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Unbind(RTSGameMap service) => mGridRect = null;
    }
}

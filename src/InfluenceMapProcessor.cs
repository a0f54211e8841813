using System;
using Carbon.Audio;
using Carbon.Core;
using Carbon.Simulation.Data;
using Carbon.Core.Components;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Map;
using Carbon.Core.Services;
using Carbon.Core.Pipeline;
using Carbon.Core.Diagnostics;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{    
    /// <summary>
    /// Keeps team influence maps up to date with defenses and ability areas.
    /// </summary>
    public sealed class InfluenceMapProcessor : SimProcessorBase, IUse<TeamMap>, IUse<RTSGameMap>
    {
        private static readonly Name sNoOpName;
        
        /// <summary>
        /// Cell size of the base defense grid, in grid units.
        /// </summary>
        private const int kBaseDefenseMapCellSize = 16;
        
        /// <summary>
        /// The delegate is cached once so the per-entity loop does not allocate.
        /// </summary>
        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessInfluenceMapDelegate;

        /// <summary>
        /// Cell modifiers that add or remove an ability's footprint from a map.
        /// </summary>
        private readonly InfluenceMap<int>.CellValueModifier mDecreaseAbilityGridValue;

        private readonly InfluenceMap<int>.CellValueModifier mIncreaseAbilityGridValue;

        private RTSGameMap mRTSGameMap;

        private TeamMap mTeamMap;

        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEntityProcess = entityProcess;

            // Handlers are removed in OnShutdown, one for one.
            entityProcess.AddHandler<AbilityOrderTransitionEvent>(AbilityOrderTransitionEventHandler);
            entityProcess.AddHandler<EnqueueAbilityOrderEvent>(EnqueueAbilityOrderEventHandler);
            entityProcess.AddHandler<TeamInitializationCompleteEvent>(TeamInitializationCompleteEventHandler);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.RemoveHandler<AbilityOrderTransitionEvent>(AbilityOrderTransitionEventHandler);
            entityProcess.RemoveHandler<EnqueueAbilityOrderEvent>(EnqueueAbilityOrderEventHandler);
            entityProcess.RemoveHandler<TeamInitializationCompleteEvent>(TeamInitializationCompleteEventHandler);

            mEntityProcess = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AbilityOrderTransitionEventHandler(AbilityOrderTransitionEvent ev)
        {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EnqueueAbilityOrderEventHandler(EnqueueAbilityOrderEvent ev)
        {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TeamInitializationCompleteEventHandler(TeamInitializationCompleteEvent ev)
        {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<TeamMap>.Bind(TeamMap service)
        {
            mTeamMap = service;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<TeamMap>.Unbind(TeamMap service)
        {
            mTeamMap = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Bind(RTSGameMap service)
        {
            mRTSGameMap = service;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Unbind(RTSGameMap service)
        {
            mRTSGameMap = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static InfluenceMapProcessor()
        {
            sNoOpName = new Name("NoOp");
        }
    }
}

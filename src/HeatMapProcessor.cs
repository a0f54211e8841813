/*
 * Simulation processor for heat maps, given each service it needs through a pair of IUse Bind and
 * Unbind calls: the heat map service, game and level attributes, the game map, the event system
 * and the entity maker. It declares handlers for game start and game over, entity lifetime stages,
 * vital transactions and entity kills, plus steps that raise heat at a point, lower the heat of a
 * map and pass a map to SendHeatMapToPres.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Grid;
using Carbon.Core.Map;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using Carbon.Core.Services;
using Carbon.Core.Utility;
using Carbon.Simulation.Data;
using LitJson;
using System;

namespace Carbon.Simulation
{
	/// <summary>
	/// It handles the heatmap creation and calculations.
	/// </summary>
	public class HeatMapProcessor
		: SimProcessorBase,
		  IUse<HeatMapService<Sim>>, IUse<GameAttributes>, IUse<RTSGameMap>, IUse<LevelAttributes>, IUse<IEventSystem>, IUse<IEntityMaker<Sim, SimCreationPayload>>
	{
		/// <summary>
		/// Both method-group delegates are built once in the constructor, so each later use passes
		/// the same delegate instead of allocating a new one per call.
		/// </summary>
		private readonly Action<Entity<Sim>> mDecreaseHeatDelegate;
		private readonly Action<Entity<Sim>> mSendHeatMapToPresDelegate;
		private const int kHitAmountRatio = 15;
		private readonly Real mDefaultDeathHeatValue;
		private readonly Real mDeltaTime;
		private HeatMapService<Sim> mHeatMapService;
		private GridRect mGridRect;
		private GameAttributes mAttributes;
		private LevelAttributes mLevelAttributes;
		private IEventSystem mEventSystem;
		private IEntityMaker<Sim, SimCreationPayload> mEntityMaker;
		/// <summary>
		/// Reusable collection of grid cell IDs, created once in the constructor; being readonly,
		/// the field itself is never replaced during the processor's lifetime.
		/// </summary>
		private readonly Collection<GridCellID> mKeysScratchpad;

		public HeatMapProcessor()
		{
			mDecreaseHeatDelegate = DecreaseHeat;
			mSendHeatMapToPresDelegate = SendHeatMapToPres;
			mKeysScratchpad = new Collection<GridCellID>();
		}

		public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
		{

		}

		public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
		{

		}

		protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
		{

		}

		private void OnGameStartEvent(GameStartEvent ev)
		{

		}

		private void OnGameOverEvent(GameOverEvent ev)
		{
		}

		private void OnEntityLifetimeStageEvent(EntityLifetimeStageEvent<Sim> ev)
		{
		}

		private void OnVitalTransactionCreatedEvent(VitalTransactionCreatedEvent<Sim> ev)
		{
		}

		private void OnEntitiesKilledEvent(EntitiesKilledEvent ev)
		{
		}

		private void IncreaseHeat(Entity<Sim> heatMap, Vector2 point, Real increaseHeatAmount)
		{
		}

		private void DecreaseHeat(Entity<Sim> heatMap)
		{
		}

		private void SendHeatMapToPres(Entity<Sim> heatMapEntity)
		{
		}


		#region Interface Linkups
		/// <summary>
		/// Each IUse interface is implemented explicitly, so these Bind and Unbind methods are
		/// reachable only through that interface, not through a HeatMapProcessor reference.
		/// </summary>
		void IUse<HeatMapService<Sim>>.Bind(HeatMapService<Sim> service)
		{
		}

		void IUse<HeatMapService<Sim>>.Unbind(HeatMapService<Sim> service)
		{
		}

		void IUse<GameAttributes>.Bind(GameAttributes service)
		{

		}

		void IUse<GameAttributes>.Unbind(GameAttributes service)
		{

		}

		void IUse<RTSGameMap>.Bind(RTSGameMap service)
		{

		}

		void IUse<RTSGameMap>.Unbind(RTSGameMap service)
		{

		}

		void IUse<LevelAttributes>.Bind(LevelAttributes service)
		{
		}

		void IUse<LevelAttributes>.Unbind(LevelAttributes service)
		{
		}

		void IUse<IEventSystem>.Bind(IEventSystem service)
		{
		}

		void IUse<IEventSystem>.Unbind(IEventSystem service)
		{
		}

		void IUse<IEntityMaker<Sim, SimCreationPayload>>.Bind(IEntityMaker<Sim, SimCreationPayload> service)
		{
		}

		void IUse<IEntityMaker<Sim, SimCreationPayload>>.Unbind(IEntityMaker<Sim, SimCreationPayload> service)
		{
		}
		#endregion for interface
	}
}

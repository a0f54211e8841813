using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Events;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Logging;
using Carbon.Simulation.Data;
using Carbon.Core.Services;

using Carbon.Core.Entities;
using Carbon.Core.Pipeline;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
	/// <summary>
	/// Spawns power-ups from per-type pools, either on a timer, in batches on request, or as
	/// guaranteed single spawns that are retried a limited number of times.
	/// </summary>
	public sealed class PowerUpProcessor : SimProcessorBase, IUse<LevelAttributes>, IUse<RTSGameMap>, IUse<PlayerSlotManager>, IUse<PowerUpService>, IUse<PoolConfigProvider>
	{
		private static readonly Name sPowerUpManagerComponentLabel = "PowerUpManager";
		private static readonly Name sPowerUpComponentLabel = "PowerUp";

		private const int kPooledPowerUpStateCount = 4;
		private const int kSpawnMandatoryChangeRequestsCount = 4;

		private readonly Real mDeltaTime;

		private readonly RequirementValidator<Sim> mRequirementValidator;
		private readonly Random mRandom;

		private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
		private LevelAttributes mLevelAttributes;
		private RTSGameMap mRTSGameMap;
		private PlayerSlotManager mPlayerSlotManager;
		private PowerUpService mPowerUpService;
		private Entity<Sim> mPowerUpManagerEntity;

		private PoolManager mPowerUpPools;
		private PoolConfigProvider mPoolConfigProvider;

		private readonly Collection<SpawnMandatoryChangeRequest> mSpawnMandatoryChangeRequests;

		public const int kExpectedPowerUps = 5;

		private readonly System.Action<Entity<Sim>, IConsistencyRecord> mProcessPowerUpManager;

		public PowerUpProcessor()
		{
			mDeltaTime       = SimulationLoop.cTargetSimDeltaTime;
			mRequirementValidator = new RequirementValidator<Sim>( Log.Error, this );
			// A fixed seed keeps spawn choices identical on every run of the simulation, given the
			// same sequence of calls.
			mRandom = new Random( 1234 );

			mSpawnMandatoryChangeRequests = new
				Collection<SpawnMandatoryChangeRequest>( clName, kSpawnMandatoryChangeRequestsCount );

			mProcessPowerUpManager = ProcessPowerUpManager;
		}

		public override void OnInitialize( EntityProcess<Sim, SimCreationPayload> entityProcess )
		{
			mEntityProcess = entityProcess;
			mEntityProcess.EventDispatcher.RegisterExternal<GameStartEvent>( GameStartEventHandler );
			mEntityProcess.EventDispatcher.RegisterExternal<GameOverEvent>( GameOverEventHandler );
			mEntityProcess.EventDispatcher.RegisterExternal<RequestSpawnPowerUpEvent>( RequestSpawnPowerUpEventHandler );
			mEntityProcess.EventDispatcher.RegisterExternal<RequestSpawnMandatoryChangeEvent>( RequestSpawnMandatoryChangeEventHandler );

			mPowerUpPools                    = new PoolManager( sPowerUpComponentLabel );
		}
		
		public override void OnShutdown( EntityProcess<Sim, SimCreationPayload> entityProcess )
		{
			mEntityProcess.EventDispatcher.UnregisterExternal<GameStartEvent>( GameStartEventHandler );
			mEntityProcess.EventDispatcher.UnregisterExternal<GameOverEvent>( GameOverEventHandler );
			mEntityProcess.EventDispatcher.UnregisterExternal<RequestSpawnPowerUpEvent>( RequestSpawnPowerUpEventHandler );
			mEntityProcess.EventDispatcher.UnregisterExternal<RequestSpawnMandatoryChangeEvent>( RequestSpawnMandatoryChangeEventHandler );

			mPowerUpPools.Dispose();

		}

		protected override void DoProcess( EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord )
		{
			// Every tick this initializes each type's pool from its InitialPoolSize in the sorted
			// power-up attributes.
			foreach( var poolTypeAttributes in mLevelAttributes.PowerUpAttributes.SortedPowerUpAttributes )
			{
				int poolSize = poolTypeAttributes.InitialPoolSize;
				mPowerUpPools.Initialize<PowerUpComponent>
					( poolTypeAttributes.TypeName, poolSize, nameof( mLevelAttributes.PowerUpAttributes ) );
			}
		}

		private void GameStartEventHandler( GameStartEvent ev ) 
		{
			mPowerUpManagerEntity = mEntityProcess.Entities.CreateSimEntity();
			PowerUpManagerComponent powerUpManagerComponent = PowerUpManagerComponent.Reserve( mLevelAttributes.PowerUpAttributes );
			mPowerUpManagerEntity.Add( powerUpManagerComponent );
			// Asks for an opening batch of three power-ups of every type as soon as the manager
			// entity exists.
			mEntityProcess.EventDispatcher.BroadcastExternal( RequestSpawnPowerUpEvent.GetEvent( 3 ) );
		}

		private void GameOverEventHandler( GameOverEvent ev ) 
		{
			// The manager component is read after the entity is recycled, so the collected
			// power-up entities are still reachable at that point.
			mEntityProcess.Entities.RecycleEntity( mPowerUpManagerEntity );
			CleanupStates( mPowerUpManagerEntity.Get<PowerUpManagerComponent>() );
		}

		private void RequestSpawnPowerUpEventHandler( RequestSpawnPowerUpEvent ev )
		{
			PowerUpManagerComponent powerUpManager = mPowerUpManagerEntity.GetIfLocallyKnown<PowerUpManagerComponent>();

			Solids.Decomposed aabb = mRTSGameMap.GetTileMapSolidBounds();

			// Spawns ev.Count of each type in sorted order. The first depleted pool stops the
			// whole request, so later types in the order get nothing.
			foreach( var poolTypeAttributes in mLevelAttributes.PowerUpAttributes.SortedPowerUpAttributes )
			{
				for( int i = 0; i < ev.Count; i++ )
				{
					PowerUpComponent component = mPowerUpPools.Reserve<PowerUpComponent>( poolTypeAttributes.TypeName );

					if( component is null )
					{
						mLogger.Event( $"Attempting to reserve one '{poolTypeAttributes.TypeName}' '{sPowerUpComponentLabel}', but the pool is depleted.\n{mPowerUpPools}" );
						return;
					}

					clSpawnPowerUp( component, aabb, powerUpManager );
				}
			}
		}

		/// <summary>
		/// Queues the request, then walks every pending request. Each one spawns only while the
		/// matching slot on the manager is empty, and it is dropped after three failed
		/// reservations.
		/// </summary>
		private void RequestSpawnMandatoryChangeEventHandler( RequestSpawnMandatoryChangeEvent ev )
		{			
			// The new request is added before the loop runs, so it gets its first attempt in this
			// same call.
			mSpawnMandatoryChangeRequests.Add( new SpawnMandatoryChangeRequest{ PowerUpChangeType = ev.PowerUpChangeType } );

			PowerUpManagerComponent powerUpManager = mPowerUpManagerEntity.GetIfLocallyKnown<PowerUpManagerComponent>();
			for( int i = 0; i < mSpawnMandatoryChangeRequests.Count; i++ )
			{
				// A request that has failed to reserve three times is given up on.
				if ( mSpawnMandatoryChangeRequests[ i ].Retries >= 3 ) 
				{
					// RemoveAt shifts the next request into index i, and continue then moves past
					// it. That request is skipped until the next call.
					mSpawnMandatoryChangeRequests.RemoveAt( i );
					continue;
				}

				switch( mSpawnMandatoryChangeRequests[ i ].PowerUpChangeType )
				{
					case PowerUpChangeType.AirStrike:

						if( powerUpManager.AirStrikeState == AirStrikeState.NoState ) 
						{
							// The PowerUpType value is used as an index into
							// SortedPowerUpAttributes, so that list's order has to match the enum.
							var poolTypeAttributes = mLevelAttributes.PowerUpAttributes.SortedPowerUpAttributes[ (int)PowerUpType.AirStrikeType ];


							PowerUpComponent airStrikePowerUpComponent = mPowerUpPools.Reserve<PowerUpComponent>( poolTypeAttributes.TypeName );

							if ( airStrikePowerUpComponent is null ) 
							{
								// The request is rebuilt with its retry count raised by one, which
								// ends the request after three depleted attempts.
								mSpawnMandatoryChangeRequests[i] = new SpawnMandatoryChangeRequest
									{ PowerUpChangeType = mSpawnMandatoryChangeRequests[ i ].PowerUpChangeType, Retries = mSpawnMandatoryChangeRequests[ i ].Retries + 1 };
								continue;
							}

							Solids.Decomposed aabb = mRTSGameMap.GetTileMapSolidBounds();

							clSpawnPowerUp( airStrikePowerUpComponent, aabb, powerUpManager );
							// Removing the request here also shifts the next entry into index i,
							// so that entry is not checked in this pass.
							mSpawnMandatoryChangeRequests.RemoveAt( i );
						}
					
						break;

					case PowerUpChangeType.Immunity:

						// Immunity and overclock are gated on the collected entity being null. Air
						// strike and EM pulse are gated on their state being NoState.
						if( powerUpManager.ImmunityPowerUpCollected.IsNull() ) 
						{
							var poolTypeAttributes = mLevelAttributes.PowerUpAttributes.SortedPowerUpAttributes[ (int)PowerUpType.ImmunityType ];

							PowerUpComponent immunityPowerUpComponent = mPowerUpPools.Reserve<PowerUpComponent>( poolTypeAttributes.TypeName );

							if ( immunityPowerUpComponent is null ) 
							{
								mSpawnMandatoryChangeRequests[i] = new SpawnMandatoryChangeRequest
									{ PowerUpChangeType = mSpawnMandatoryChangeRequests[ i ].PowerUpChangeType, Retries = mSpawnMandatoryChangeRequests[ i ].Retries + 1 };
								continue;
							}

							Solids.Decomposed aabb = mRTSGameMap.GetTileMapSolidBounds();

							clSpawnPowerUp( immunityPowerUpComponent, aabb, powerUpManager );
							mSpawnMandatoryChangeRequests.RemoveAt( i );
						}

						break;

					case PowerUpChangeType.EmPulse:

						if( powerUpManager.EmPulseState == EmPulseState.NoState ) 
						{
							var poolTypeAttributes = mLevelAttributes.PowerUpAttributes.SortedPowerUpAttributes[ (int)PowerUpType.EmPulseType ];


							PowerUpComponent emPulsePowerUpComponent = mPowerUpPools.Reserve<PowerUpComponent>( poolTypeAttributes.TypeName );

							if ( emPulsePowerUpComponent is null ) 
							{
								mSpawnMandatoryChangeRequests[i] = new SpawnMandatoryChangeRequest
									{ PowerUpChangeType = mSpawnMandatoryChangeRequests[ i ].PowerUpChangeType, Retries = mSpawnMandatoryChangeRequests[ i ].Retries + 1 };
								continue;
							}

							Solids.Decomposed aabb = mRTSGameMap.GetTileMapSolidBounds();

							clSpawnPowerUp( emPulsePowerUpComponent, aabb, powerUpManager );
							mSpawnMandatoryChangeRequests.RemoveAt( i );
						}

						break;

					case PowerUpChangeType.Overclock:

						if( powerUpManager.OverclockPowerUpCollected.IsNull() ) 
						{
							var poolTypeAttributes = mLevelAttributes.PowerUpAttributes.SortedPowerUpAttributes[ (int)PowerUpType.OverclockType ];


							PowerUpComponent overclockPowerUpComponent = mPowerUpPools.Reserve<PowerUpComponent>( poolTypeAttributes.TypeName );

							if ( overclockPowerUpComponent is null ) 
							{
								mSpawnMandatoryChangeRequests[i] = new SpawnMandatoryChangeRequest
									{ PowerUpChangeType = mSpawnMandatoryChangeRequests[ i ].PowerUpChangeType, Retries = mSpawnMandatoryChangeRequests[ i ].Retries + 1 };
								continue;
							}

							Solids.Decomposed aabb = mRTSGameMap.GetTileMapSolidBounds();

							clSpawnPowerUp( overclockPowerUpComponent, aabb, powerUpManager );
							mSpawnMandatoryChangeRequests.RemoveAt( i );
						}

						break;
				}
			}
		}

		/// <summary>
		/// Keeps spawning each type while its pool has stock and the interval timer reads as over.
		/// If the spawn does not reset the timer, this drains the pool in one call.
		/// </summary>
		private void ProcessPowerUpManager( Entity<Sim> powerUpManagerEntity, IConsistencyRecord consistencyRecord )
		{
			PowerUpManagerComponent powerUpManager = powerUpManagerEntity.Get<PowerUpManagerComponent>();
			powerUpManager.DeltaTime = mDeltaTime;

			foreach( var poolTypeAttributes in mLevelAttributes.PowerUpAttributes.SortedPowerUpAttributes )
			{
				while( mPowerUpPools.IsPoolDepleted( poolTypeAttributes.TypeName ) == false
				&& powerUpManager.PowerUpIntervalTimer.IsOver )
				{
					Solids.Decomposed bounds = mRTSGameMap.GetTileMapSolidBounds();
					// This reservation cannot be null, because the loop condition has just checked
					// that the pool is not depleted.
					PowerUpComponent component = mPowerUpPools.Reserve<PowerUpComponent>( poolTypeAttributes.TypeName );
					clSpawnPowerUp( component, bounds, powerUpManager );
				}
			}
		}

		private void CleanupStates( PowerUpManagerComponent powerUpManagerComponent ) 
		{
			// Recycles the power-up entities the manager still holds, so they do not outlive the
			// game.
			if( powerUpManagerComponent.ImmunityPowerUpCollected.IsNotNull() )
				mEntityProcess.Entities.RecycleEntity( powerUpManagerComponent.ImmunityPowerUpCollected );

			if( powerUpManagerComponent.OverclockPowerUpCollected.IsNotNull() )
				mEntityProcess.Entities.RecycleEntity( powerUpManagerComponent.OverclockPowerUpCollected );
		}

		#region IUse

		void IUse<LevelAttributes>.Bind( LevelAttributes service ) => mLevelAttributes = service;
		/// <summary>
		/// Clears the field only when the outgoing service is the one that is bound, so a newer
		/// binding is kept.
		/// </summary>
		void IUse<LevelAttributes>.Unbind( LevelAttributes service ) => 
			mLevelAttributes = mLevelAttributes == service ? null : mLevelAttributes;

		void IUse<RTSGameMap>.Bind( RTSGameMap service ) => mRTSGameMap = service;
		void IUse<RTSGameMap>.Unbind( RTSGameMap service ) => mRTSGameMap = mRTSGameMap == service ? null : mRTSGameMap;

		void IUse<PlayerSlotManager>.Bind( PlayerSlotManager service ) => mPlayerSlotManager = service;
		void IUse<PlayerSlotManager>.Unbind( PlayerSlotManager service ) => mPlayerSlotManager = mPlayerSlotManager == service ? null : mPlayerSlotManager;

		void IUse<PowerUpService>.Bind( PowerUpService service ) => mPowerUpService = service;
		void IUse<PowerUpService>.Unbind( PowerUpService service ) => mPowerUpService = mPowerUpService == service ? null : mPowerUpService;

		void IUse<PoolConfigProvider>.Bind( PoolConfigProvider service ) => mPoolConfigProvider = service;
		void IUse<PoolConfigProvider>.Unbind( PoolConfigProvider service ) =>
			mPoolConfigProvider = mPoolConfigProvider == service ? null : mPoolConfigProvider;

		#endregion
	}
}

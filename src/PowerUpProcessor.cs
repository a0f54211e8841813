/*
 * Drives the power-up manager entity through its life. The game start handler builds the manager
 * and its one group from the level, each tick hands it to ProcessPowerUpManager, and the game over
 * handler despawns it along with everything it holds. The handlers and ticks share
 * mPowerUpManagerEntity, which stays Entity<Sim>.None until a level with manager attributes starts
 * and again after game over, so each entry point checks the entity or its component first. Group
 * and instance states get payload objects that bundle the manager, entity process, validator,
 * global attributes, random source and pools, built fresh for each call.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Events;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using Carbon.Core.Services;

using Carbon.Core.Entities;
using Carbon.Core.Pipeline;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
	/// <summary>
	/// Runs the level's power-ups: at the start of the game the level's power-up locations form a
	/// group under one manager; the group idles, counts down, opens power-ups at its locations
	/// and closes them again when their time is up. A unit that enters an open power-up's
	/// collection trigger picks it up and gets its action. Power-ups can also be spawned on
	/// request, and the timings and the mandatory power-up changed.
	/// </summary>
	public sealed class PowerUpProcessor : SimProcessorBase, IUse<LevelAttributes>, IUse<RTSGameMap>, IUse<PlayerSlotManager>, IUse<PowerUpService>, IUse<PoolConfigProvider>, IUse<IFrameController>, IUse<RequirementValidator<Sim>>
	{
		/// <summary>
		/// This label is given to the manager entity made at game start.
		/// </summary>
		private static readonly Name sPowerUpManagerComponentLabel = "PowerUpManager";
		private static readonly Name sPowerUpComponentLabel = "PowerUp";

		private const int kPooledPowerUpStateCount = 4;

		/// <summary>
		/// Seconds per tick, taken from the frame controller when it binds. It feeds both the
		/// manager's delta time and every state tick.
		/// </summary>
		private Real mDeltaTime;

		private RequirementValidator<Sim> mRequirementValidator;
		/// <summary>
		/// One random source is shared by every group payload, every instance payload and custom
		/// spawns, so all of them draw from the same sequence.
		/// </summary>
		private readonly Random mRandom;

		private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
		private LevelAttributes mLevelAttributes;
		private RTSGameMap mRTSGameMap;
		private PlayerSlotManager mPlayerSlotManager;
		private PowerUpService mPowerUpService;
		/// <summary>
		/// The single manager entity, or Entity&lt;Sim&gt;.None while there is none.
		/// </summary>
		private Entity<Sim> mPowerUpManagerEntity;

		/// <summary>
		/// These are the entity process's component pools, handed to every payload and to custom
		/// spawns.
		/// </summary>
		private PoolManager mPowerUpPools;
		private PoolConfigProvider mPoolConfigProvider;

		public const int kExpectedPowerUps = 5;

		/// <summary>
		/// The delegate is cached once in the constructor, so ticking does not create a new
		/// delegate each frame.
		/// </summary>
		private readonly System.Action<Entity<Sim>, IConsistencyRecord> mProcessPowerUpManager;

		public PowerUpProcessor()
		{
			mRandom = new Random( 1234 );

			mProcessPowerUpManager = ProcessPowerUpManager;
		}

		public override void OnInitialize( EntityProcess<Sim, SimCreationPayload> entityProcess )
		{
			mEntityProcess = entityProcess;
			// The pooled component IDs are set up before any handler below can reserve these
			// components.
			PowerUpManagerComponent.InitializePooledComponentID( entityProcess.EntitySystem, entityProcess.ComponentPools );
			PositionComponent.InitializePooledComponentID( entityProcess.EntitySystem, entityProcess.ComponentPools );
			// Each handler added here is removed one for one in OnShutdown.
			mEntityProcess.AddHandler<GameStartEvent>( GameStartEventHandler );
			mEntityProcess.AddHandler<GameOverEvent>( GameOverEventHandler );
			mEntityProcess.AddHandler<RequestSpawnPowerUpEvent>( RequestSpawnPowerUpEventHandler );
			mEntityProcess.AddHandler<RequestPowerUpFrequencyChangeEvent>( RequestPowerUpFrequencyChangeEventHandler );
			mEntityProcess.AddHandler<RequestMandatoryPowerUpAssetChangeEvent>( RequestMandatoryPowerUpAssetChangeEventHandler );
			mEntityProcess.AddHandler<TriggerVolumeContentsModified>( TriggerVolumeContentsModifiedHandler );

			mPowerUpPools                    = entityProcess.ComponentPools;
		}
		
		public override void OnShutdown( EntityProcess<Sim, SimCreationPayload> entityProcess )
		{
			mEntityProcess.RemoveHandler<GameStartEvent>( GameStartEventHandler );
			mEntityProcess.RemoveHandler<GameOverEvent>( GameOverEventHandler );
			mEntityProcess.RemoveHandler<RequestSpawnPowerUpEvent>( RequestSpawnPowerUpEventHandler );
			mEntityProcess.RemoveHandler<RequestPowerUpFrequencyChangeEvent>( RequestPowerUpFrequencyChangeEventHandler );
			mEntityProcess.RemoveHandler<RequestMandatoryPowerUpAssetChangeEvent>( RequestMandatoryPowerUpAssetChangeEventHandler );
			mEntityProcess.RemoveHandler<TriggerVolumeContentsModified>( TriggerVolumeContentsModifiedHandler );

			// With the manager forgotten, DoProcess skips it.
			mPowerUpManagerEntity = Entity<Sim>.None;
			mPowerUpPools = null;
		}

		protected override void DoProcess( EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord )
		{
			// A level without power-ups has no manager.
			if( mPowerUpManagerEntity.IsValid )
			{
				mProcessPowerUpManager( mPowerUpManagerEntity, consistencyRecord );
			}
		}

		/// <summary>
		/// The level's power-up layer gives the manager and its locations: one group holds an
		/// instance per location, which starts idle.
		/// </summary>
		private void GameStartEventHandler( GameStartEvent ev ) 
		{
			// The null-conditional lookups end the handler without a manager when the level, its
			// layer or the manager attributes are missing.
			LevelAttributes.PowerUpLayer layer = mLevelAttributes?.PowerUpEntitiesLayer?.Resolved;
			PowerUpManagerAttributes attributes = layer?.PowerUpManagerAttributes?.Resolved;
			if( attributes == null )
			{
				return;
			}

			mPowerUpManagerEntity = mEntityProcess.MakeEntity( sPowerUpManagerComponentLabel );
			PowerUpManagerComponent powerUpManagerComponent = PowerUpManagerComponent.Reserve( mPowerUpManagerEntity, attributes );
			mPowerUpManagerEntity.AddComponent( powerUpManagerComponent );

			// All placed locations go into one group. With no placed entities, the group is empty
			// but is still added and set idle.
			var group = new PowerUpGroup();
			if( layer.PlacedPowerUpEntities != null )
			{
				foreach( LevelAttributes.PlaceableEntityDescriptor location in layer.PlacedPowerUpEntities )
				{
					var instance = new PowerUpInstance();
					// Adding a half to the cell coordinates puts the power-up at the cell's centre
					// at height zero: cell (3, 7) gives (3.5, 7.5, 0).
					var position = new Vector3( new Vector2( location.CellX, location.CellY ) + new Vector2( Real.Half, Real.Half ), Real.Zero );
					// Each orientation step takes 45 degrees off 90: value 0 gives 90 degrees, 2
					// gives 0, and 3 gives -45.
					var orientation = new Orientation2( new Degree( 90 - 45 * (int)location.Orientation ) );
					// A location whose blueprint is missing, or has no spawner element, gets false
					// for spawning the mandatory power-up.
					PowerUpSpawnerAttributes spawner = location.EntityBlueprint?.Resolved?.FindElement<PowerUpSpawnerAttributes>();
					// Each instance starts without a power-up entity and keeps the location's
					// script variable name.
					instance.Setup( position, orientation, Entity<Sim>.None, location.ScriptVariableName, spawner != null && spawner.CanSpawnMandatory );
					group.InstanceCollection.Add( instance );
				}
			}
			powerUpManagerComponent.Groups.Add( group );
			// The group's first state is idle, entered through ChangeState with a payload built
			// for this manager and group.
			BasePowerUpGroupState.ChangeState( group, IdlePowerUpGroupState.Instance, GetGroupPayload( powerUpManagerComponent, group ) );
		}

		private void GameOverEventHandler( GameOverEvent ev ) 
		{
			if( !mPowerUpManagerEntity.IsValid )
			{
				return;
			}

			// The power-ups still standing leave with the manager, so they do not outlive the
			// game.
			CleanupStates( mPowerUpManagerEntity.GetComponent<PowerUpManagerComponent>() );
			// The manager's own despawn is posted after those of its power-ups.
			mEntityProcess.Post( TriggerEntityDespawnEvent.GetEvent( mPowerUpManagerEntity ) );
			// Clearing the field stops DoProcess and the spawn handler from using the manager
			// after game over.
			mPowerUpManagerEntity = Entity<Sim>.None;
		}

		private void RequestSpawnPowerUpEventHandler( RequestSpawnPowerUpEvent ev )
		{
			if( !mPowerUpManagerEntity.IsValid )
			{
				return;
			}

			// The global attributes are null while no power-up service is bound.
			PowerUpHelper.SpawnCustomPowerUp( mPowerUpManagerEntity, mEntityProcess, mRequirementValidator, mPowerUpService?.PowerUpGlobalAttributes, mRandom, mPowerUpPools,
				ev.Position, ev.Orientation, ev.Commander, ev.ActionAttributes );
		}

		/// <summary>
		/// The new timings hold from the next phase on.
		/// </summary>
		private void RequestPowerUpFrequencyChangeEventHandler( RequestPowerUpFrequencyChangeEvent ev )
		{
			PowerUpManagerComponent powerUpManager = mPowerUpManagerEntity.GetComponent<PowerUpManagerComponent>();
			// Without a manager component the request is dropped, not kept for a later manager.
			if( powerUpManager == null )
			{
				return;
			}

			powerUpManager.TimeUntilCountdown = ev.Request.TimeUntilCountdown;
			powerUpManager.CountdownTime = ev.Request.CountdownTime;
			powerUpManager.SimultaneousActivationCount = ev.Request.SimultaneousActivationCount;
		}

		private void RequestMandatoryPowerUpAssetChangeEventHandler( RequestMandatoryPowerUpAssetChangeEvent ev )
		{
			PowerUpManagerComponent powerUpManager = mPowerUpManagerEntity.GetComponent<PowerUpManagerComponent>();
			if( powerUpManager != null )
			{
				// The new asset replaces the old one only when a manager exists.
				powerUpManager.MandatoryPowerUp = ev.Request.MandatoryPowerUpDataAsset;
			}
		}

		/// <summary>
		/// An entity entering an open power-up's trigger picks it up.
		/// </summary>
		private void TriggerVolumeContentsModifiedHandler( TriggerVolumeContentsModified ev )
		{
			PowerUpManagerComponent powerUpManager = mPowerUpManagerEntity.GetComponent<PowerUpManagerComponent>();
			// Only trigger volumes that belong to an open power-up are handled. Any other change
			// to a trigger's contents is ignored.
			if( powerUpManager == null || !powerUpManager.TryGetOpenPowerUp( ev.TriggerVolumeEntity, out PowerUpInstance instance ) )
			{
				return;
			}

			// FindGroup returns null for an instance that belongs to no group, and that null goes
			// into the payload.
			PowerUpGroup group = FindGroup( powerUpManager, instance );
			// The open state's handler is called directly, with a payload built for this one
			// instance.
			OpenPowerUpInstanceState.Instance.TriggerVolumeContentsModifiedHandler( ev, GetInstancePayload( powerUpManager, group, instance ) );
		}

		/// <summary>
		/// Each group's state runs for the tick, then the state of each of its power-ups; a
		/// power-up just spawned opens.
		/// </summary>
		private void ProcessPowerUpManager( Entity<Sim> powerUpManagerEntity, IConsistencyRecord consistencyRecord )
		{
			PowerUpManagerComponent powerUpManager = powerUpManagerEntity.GetComponent<PowerUpManagerComponent>();
			// Delta time is stored on the component before any state ticks, so the states read
			// this tick's value. GameTime adds it up: 30 ticks at 30 per second add one second.
			powerUpManager.DeltaTime = mDeltaTime;
			powerUpManager.GameTime += mDeltaTime;

			foreach( PowerUpGroup group in powerUpManager.Groups )
			{
				PowerUpGroupStatePayload payload = GetGroupPayload( powerUpManager, group );
				// The group's state runs before its instances, so they see what it changed this
				// tick. A group with no state is skipped, but its instances still run.
				group.CurrentState?.TickState( mDeltaTime, payload );

				foreach( PowerUpInstance instance in group.InstanceCollection )
				{
					// Instance payloads come from the group payload and carry the same shared
					// objects.
					ProcessPowerUpInstance( instance, payload.GetInstancePayload( instance ) );
				}
			}

			// Custom instances run after all groups, with no group in their payload.
			foreach( PowerUpInstance instance in powerUpManager.CustomInstances )
			{
				ProcessPowerUpInstance( instance, GetInstancePayload( powerUpManager, null, instance ) );
			}
		}

		private void ProcessPowerUpInstance( PowerUpInstance instance, PowerUpInstanceStatePayload payload )
		{
			// An instance with no state waits. Once its version holds a valid power-up entity, it
			// enters the open state, which first ticks on the next call because of the return
			// below.
			if( instance.Version.CurrentState == null )
			{
				if( instance.Version.PowerUpEntity.IsValid )
				{
					BasePowerUpInstanceState.ChangeState( instance, OpenPowerUpInstanceState.Instance, payload );
				}
				return;
			}

			instance.Version.CurrentState.TickState( mDeltaTime, payload );
		}

		private void CleanupStates( PowerUpManagerComponent powerUpManagerComponent ) 
		{
			// Despawns the power-ups the manager still holds, so they do not outlive the game.
			foreach( PowerUpGroup group in powerUpManagerComponent.Groups )
			{
				foreach( PowerUpInstance instance in group.InstanceCollection )
				{
					// Only versions that still hold a valid entity have anything to despawn.
					if( instance.Version.PowerUpEntity.IsValid )
						mEntityProcess.Post( TriggerEntityDespawnEvent.GetEvent( instance.Version.PowerUpEntity ) );
				}
			}

			foreach( PowerUpInstance instance in powerUpManagerComponent.CustomInstances )
			{
				if( instance.Version.PowerUpEntity.IsValid )
					mEntityProcess.Post( TriggerEntityDespawnEvent.GetEvent( instance.Version.PowerUpEntity ) );
			}
		}

		private static PowerUpGroup FindGroup( PowerUpManagerComponent powerUpManager, PowerUpInstance instance )
		{
			// This is a linear search by membership, and it returns null when no group holds the
			// instance.
			foreach( PowerUpGroup group in powerUpManager.Groups )
			{
				if( group.InstanceCollection.Contains( instance ) )
				{
					return group;
				}
			}
			return null;
		}

		private PowerUpGroupStatePayload GetGroupPayload( PowerUpManagerComponent powerUpManager, PowerUpGroup group )
		{
			// A new payload is built on every call, so it always reflects the current bindings.
			return new PowerUpGroupStatePayload( powerUpManager, mEntityProcess, mRequirementValidator, mPowerUpService?.PowerUpGlobalAttributes, mRandom, group, mPowerUpPools );
		}

		private PowerUpInstanceStatePayload GetInstancePayload( PowerUpManagerComponent powerUpManager, PowerUpGroup group, PowerUpInstance instance )
		{
			return new PowerUpInstanceStatePayload( powerUpManager, mEntityProcess, mRequirementValidator, mPowerUpService?.PowerUpGlobalAttributes, mRandom, group, instance, mPowerUpPools );
		}

		#region IUse

		void IUse<LevelAttributes>.Bind( LevelAttributes service ) => mLevelAttributes = service;
		/// <summary>
		/// Unbinding clears the field only if the service passed is the one bound, so unbinding an
		/// older service does not drop a newer one.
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

		/// <summary>
		/// Delta time is one over the tick rate: 30 ticks per second gives 1/30 of a second per
		/// tick. Unbinding leaves the last value in place.
		/// </summary>
		void IUse<IFrameController>.Bind( IFrameController service ) => mDeltaTime = Real.One / service.TicksPerSecond;
		void IUse<IFrameController>.Unbind( IFrameController service ) { }

		void IUse<RequirementValidator<Sim>>.Bind( RequirementValidator<Sim> service ) => mRequirementValidator = service;
		/// <summary>
		/// Unlike the other unbinds, this one clears the validator whatever instance is passed.
		/// </summary>
		void IUse<RequirementValidator<Sim>>.Unbind( RequirementValidator<Sim> service ) => mRequirementValidator = null;

		#endregion
	}
}

using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Pipeline;
using Carbon.Core.Pooling;
using Carbon.Core.Services;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Keeps, per commander, collections of that commander's entities by tag and by blueprint.
	/// </summary>
	public sealed class EntityTrackerReporterProcessor : SimProcessorBase, IUse<GameAttributes>, IUse<ReporterService>
	{
		private GameAttributes mGameAttributes;

		private ReporterService         mReporterService;
		private EntityTrackerReporter mEntityTrackerReporter;

		private const int kExpectedTagsCount     = 60; //20 entity types each perhaps 3 tags + bp
		private const int kExpectedMaxPoolSize   = 480; //15 commanders each with max 30 entities
		private const int kPoolWatermarkGrowth   = 240; //grow at least by decent amount

		private readonly StackPool<Collection<Entity<Sim>>> mEntityCollectionPool;

		public EntityTrackerReporterProcessor()
		{
			mEntityCollectionPool = new StackPool<Collection<Entity<Sim>>>( nameof( EntityTrackerReporterProcessor ), EntityTrackerBuilder, kExpectedMaxPoolSize, kPoolWatermarkGrowth );
		}

		public override void OnInitialize( EntityProcess<Sim, SimCreationPayload> entityProcess )
		{
			CreateReporter();
			entityProcess.AddHandler<EntityLifetimeStageEvent<Sim>>( EntityLifetimeStageEventHandler );
			entityProcess.AddHandler<CommanderCreatedEvent<Sim>>( CommanderCreatedEventHandler );
		}

		public override void OnShutdown( EntityProcess<Sim, SimCreationPayload> entityProcess )
		{
			entityProcess.RemoveHandler<EntityLifetimeStageEvent<Sim>>( EntityLifetimeStageEventHandler );
			entityProcess.RemoveHandler<CommanderCreatedEvent<Sim>>( CommanderCreatedEventHandler );
			ShutdownReporter();
		}

		private void EntityLifetimeStageEventHandler( EntityLifetimeStageEvent<Sim> ev )
		{
			// A tracked entity that dies leaves its commander's collections.
			if( ev.NewStage == EntityLifetimeStage.Shutdown )
			{
				var owner = ev.UpdatedEntity.TryGetComponent( out CommanderOwnership<Sim> dyingOwnership ) ? dyingOwnership.CommanderEntity : Entity<Sim>.None;
				if( owner.IsValid && mEntityTrackerReporter.EntityInfoCollection.TryGetValue( owner, out EntityTrackerInfoCollection ownerCollection ) && ownerCollection.TrackedEntities.Remove( ev.UpdatedEntity ) )
					StopTrackingEntity( ev.UpdatedEntity, owner, ev.UpdatedEntity.Get<TagsComponent<Sim>>() );
				return;
			}

			// Only the entity's first stage (it was just initialized) is handled here. Commanders are
			// registered, and other entities are tracked only when their owner is a commander.
			if( ev.PreviousStage != EntityLifetimeStage.None )
				return;

			Entity<Sim> entity = ev.UpdatedEntity;
			if( entity.Has<Commander<Sim>>() )
			{
				mEntityTrackerReporter.EntityInfoCollection[entity] = new EntityTrackerInfoCollection();
				return;
			}

			var commander = entity.TryGetComponent( out CommanderOwnership<Sim> ownership ) ? ownership.CommanderEntity : Entity<Sim>.None;
			if( commander.IsValid == false || commander.Has<Commander<Sim>>() == false )
				return;

			// The tags component may be null. BeginTrackingEntity skips tag tracking in that case.
			TagsComponent<Sim> tagsComponent = entity.Get<TagsComponent<Sim>>();
			BeginTrackingEntity( entity, commander, tagsComponent );
		}

		private void CommanderCreatedEventHandler( CommanderCreatedEvent<Sim> ev )
		{
			mEntityTrackerReporter.EntityInfoCollection[ev.CreatedEntityCommander] = new EntityTrackerInfoCollection();
		}


		protected override void DoProcess( EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord ) {}

		private void CreateReporter()
		{
			mEntityTrackerReporter = EntityTrackerReporter.Create( mGameAttributes?.AIAttributes?.Resolved?.EntityTrackerAttributes?.Resolved );
			mReporterService.AddReporter( mEntityTrackerReporter );
		}

		private void ShutdownReporter()
		{
			mReporterService.RemoveReporter<EntityTrackerReporter, EntityTrackerAttributes>();
			mEntityTrackerReporter = null;
		}

		private void BeginTrackingEntity( Entity<Sim> entity, Entity<Sim> commander, TagsComponent<Sim> tagsComponent )
		{
			// GetTrackerCollection needs a commander that has already been registered.
			EntityTrackerInfoCollection trackerCollection = mEntityTrackerReporter.EntityInfoCollection[commander];
			trackerCollection.TrackedEntities.Add( entity );
			//there is this is scenarios where AbilityStateType indicates we should care about the entity, must have TagsComponent
			//to be properly tracked (could be a ground weapon, where only weapon matters, and that is non-tag based)
			//scenario was towers casting sell ability instance and consuming it from other abilities (since sell was unequipped/unpopulated once casted) 
			if( tagsComponent is null == false )
				BeginTagTracking( entity, tagsComponent, trackerCollection );

			if( entity.TryGetComponent( out EntityInitializationComponent<Sim> initialization ) && initialization.Blueprint != null )
				BeginBlueprintTracking( entity, trackerCollection );
		}

		/// <summary>
		/// For each tag, the entity is appended to that tag's collection.
		/// </summary>
		private void BeginTagTracking( Entity<Sim> entity, TagsComponent<Sim> tagsComponent, EntityTrackerInfoCollection trackerCollection )
		{
			for( int tagIndex = 0; tagIndex < tagsComponent.Attributes.Tags.Count; tagIndex++ )
			{
				Tag tag = tagsComponent.Attributes.Tags[tagIndex];

				Collection<Entity<Sim>> entityCollection;
				if( trackerCollection.TagTracker.TryGetValue( tag.TagID, out entityCollection ) )
				{
					entityCollection.Add( entity );
					continue;
				}

				// The first entity with a given tag takes a fresh collection from the pool.
				entityCollection = mEntityCollectionPool.Reserve(); //will allocate if pool is not sufficient, better to ensure re-use.
				entityCollection.Add( entity );

				trackerCollection.TagTracker.Add( tag.TagID, entityCollection );
			}
		}

		private void BeginBlueprintTracking( Entity<Sim> entity, EntityTrackerInfoCollection trackerCollection )
		{
			EntityBlueprint blueprint = entity.Get<EntityInitializationComponent<Sim>>().Blueprint;
			Collection<Entity<Sim>> blueprintCollection;
			if( trackerCollection.BlueprintTracker.TryGetValue( blueprint.ID, out blueprintCollection ) == false )
			{
				blueprintCollection = mEntityCollectionPool.Reserve();
				trackerCollection.BlueprintTracker.Add( blueprint.ID, blueprintCollection );
			}
			blueprintCollection.Add( entity );
		}

		private void StopTrackingEntity( Entity<Sim> entity, Entity<Sim> commander, TagsComponent<Sim> tagsComponent )
		{
			EntityTrackerInfoCollection trackerCollection = mEntityTrackerReporter.EntityInfoCollection[commander];
			//there is this is scenarios where AbilityStateType indicates we should care about the entity, must have TagsComponent
			//to be properly tracked (could be a ground weapon, where only weapon matters, and that is non-tag based)
			//scenario was towers casting sell ability instance and consuming it from other abilities (since sell was unequipped/unpopulated once casted) 
			if( tagsComponent is null == false )
				StopTagTracking( entity, tagsComponent, trackerCollection );

			if( entity.TryGetComponent( out EntityInitializationComponent<Sim> initialization ) && initialization.Blueprint != null )
				StopBlueprintTracking( entity, trackerCollection );
		}

		/// <summary>
		/// Removal moves the collection's last element into the freed slot, so order within a
		/// collection is not kept.
		/// </summary>
		private static void StopTagTracking( Entity<Sim> entity, TagsComponent<Sim> tagsComponent, EntityTrackerInfoCollection trackerCollection )
		{
			for( int tagIndex = 0; tagIndex < tagsComponent.Attributes.Tags.Count; tagIndex++ )
			{
				Tag tag = tagsComponent.Attributes.Tags[tagIndex];

				Collection<Entity<Sim>> entityCollection = trackerCollection.TagTracker[ tag.TagID ];
				entityCollection.RemoveAtSwap( entityCollection.IndexOf( entity ) );
			}
		}

		private static void StopBlueprintTracking( Entity<Sim> entity, EntityTrackerInfoCollection trackerCollection )
		{
			EntityBlueprint blueprint = entity.Get<EntityInitializationComponent<Sim>>().Blueprint;
			// This uses the same swap-with-last scheme as tag removal.
			Collection<Entity<Sim>> blueprintCollection = trackerCollection.BlueprintTracker[ blueprint.ID ];
			blueprintCollection.RemoveAtSwap( blueprintCollection.IndexOf( entity ) );
		}

		private static Collection<Entity<Sim>> EntityTrackerBuilder()
		{
			return Collection<Entity<Sim>>.Create( nameof( EntityTrackerBuilder ) );
		}

		void IUse<GameAttributes>.Bind( GameAttributes service ) => mGameAttributes = service;
		void IUse<GameAttributes>.Unbind( GameAttributes service ) =>
			mGameAttributes = ( mGameAttributes == service ) ? null : mGameAttributes;

		void IUse<ReporterService>.Bind( ReporterService service ) => mReporterService = service;
		void IUse<ReporterService>.Unbind( ReporterService service ) =>
			mReporterService = ( mReporterService == service ) ? null : mReporterService;

	}
}

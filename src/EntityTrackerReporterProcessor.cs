using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Pipeline;
using Carbon.Core.Pooling;
using Carbon.Core.Services;
using Carbon.Logging;

namespace Carbon.Simulation
{
	/// <summary>
	/// Keeps, per commander, collections of that commander's entities by tag and by blueprint. Each
	/// entity stores its own index in them so it can be removed in constant time.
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

		public override void OnInitialize( EntityProcess<Sim, SimCreationPayload> entityProcess )
		{
			mEntityProcess.EventDispatcher.RegisterExternal<EntityLifetimeStageEvent<Sim>>( EntityLifetimeStageEventHandler );
			mEntityProcess.EventDispatcher.RegisterExternal<CommanderCreatedEvent<Sim>>( CommanderCreatedEventHandler );
		}

		public override void OnShutdown( EntityProcess<Sim, SimCreationPayload> entityProcess )
		{
			mEntityProcess.EventDispatcher.UnregisterExternal<EntityLifetimeStageEvent<Sim>>( EntityLifetimeStageEventHandler );
			mEntityProcess.EventDispatcher.UnregisterExternal<CommanderCreatedEvent<Sim>>( CommanderCreatedEventHandler );
		}

		private void EntityLifetimeStageEventHandler( EntityLifetimeStageEvent<Sim> ev )
		{
			// Only the Initialized stage is handled here. Commanders are registered, and other
			// entities are tracked only when their owner is a commander.
			if( ev.Stage != EntityLifetimeStage.Initialized )
				return;

			Entity<Sim> entity = mEntityProcess.Entities.Get( ev.EntityGuid );
			if( entity.IsCommander )
			{
				mEntityTrackerReporter.RegisterCommander( entity );
				return;
			}

			var commander = entity.PlayerOwner;
			if( commander.IsNull() || commander.IsCommander == false )
				return;

			// The tags component may be null. BeginTrackingEntity skips tag tracking in that case.
			TagsComponent<Sim> tagsComponent = entity.Get<TagsComponent<Sim>>();
			BeginTrackingEntity( entity, commander, tagsComponent );
		}

		private void CommanderCreatedEventHandler( CommanderCreatedEvent<Sim> ev )
		{
			mEntityTrackerReporter.RegisterCommander( ev.Commander );
		}


		protected override void DoProcess( EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord ) {}

		private void CreateReporter()
		{
			mEntityTrackerReporter = new EntityTrackerReporter( mGameAttributes );
			mReporterService.AddReporter( mEntityTrackerReporter );
		}

		private void ShutdownReporter()
		{
			mReporterService.RemoveReporter<EntityTrackerReporter>();
			mEntityTrackerReporter.Dispose();
			mEntityTrackerReporter = null;
		}

		private void BeginTrackingEntity( Entity<Sim> entity, Entity<Sim> commander, TagsComponent<Sim> tagsComponent )
		{
			// GetTrackerCollection needs a commander that has already been registered.
			EntityTrackerInfoCollection trackerCollection = mEntityTrackerReporter.GetTrackerCollection( commander );
			//there is this is scenarios where AbilityStateType indicates we should care about the entity, must have TagsComponent
			//to be properly tracked (could be a ground weapon, where only weapon matters, and that is non-tag based)
			//scenario was towers casting sell ability instance and consuming it from other abilities (since sell was unequipped/unpopulated once casted) 
			if( tagsComponent is null == false )
				BeginTagTracking( entity, tagsComponent, trackerCollection );

			if( entity.HasBlueprintComponent )
				BeginBlueprintTracking( entity, trackerCollection );
		}

		/// <summary>
		/// For each tag, the entity is appended to that tag's collection and its index is stored in
		/// MetaData at the same position as the tag.
		/// </summary>
		private void BeginTagTracking( Entity<Sim> entity, TagsComponent<Sim> tagsComponent, EntityTrackerInfoCollection trackerCollection )
		{
			for( int tagIndex = 0; tagIndex < tagsComponent.RawTags.Count; tagIndex++ )
			{
				Tag tag = tagsComponent.RawTags[tagIndex];

				Collection<Entity<Sim>> entityCollection;
				int tagCollectionIndex;
				if( trackerCollection.TagCollectionsSet.TryGetValue( tag, out entityCollection ) )
				{
					tagCollectionIndex = entityCollection.Count;
					entityCollection.Add( entity );
					tagsComponent.MetaData[tagIndex] = tagCollectionIndex;
					continue;
				}

				// The first entity with a given tag takes a fresh collection from the pool.
				entityCollection = mEntityCollectionPool.Reserve(); //will allocate if pool is not sufficient, better to ensure re-use.
				tagCollectionIndex = entityCollection.Count;
				entityCollection.Add( entity );

				trackerCollection.TagCollectionsSet.Add( tag, entityCollection );
				tagsComponent.MetaData[tagIndex] = tagCollectionIndex;
			}
		}

		private void BeginBlueprintTracking( Entity<Sim> entity, EntityTrackerInfoCollection trackerCollection )
		{
			Collection<Entity<Sim>> blueprintCollection = trackerCollection.BlueprintCollection;
			int blueprintIndex = blueprintCollection.Count;
			blueprintCollection.Add( entity );
			// MetaData[0] holds the entity's index within the blueprint collection.
			entity.Get<BlueprintComponent>().MetaData[0] = blueprintIndex;
		}

		private void StopTrackingEntity( Entity<Sim> entity, Entity<Sim> commander, TagsComponent<Sim> tagsComponent )
		{
			EntityTrackerInfoCollection trackerCollection = mEntityTrackerReporter.GetTrackerCollection( commander );
			//there is this is scenarios where AbilityStateType indicates we should care about the entity, must have TagsComponent
			//to be properly tracked (could be a ground weapon, where only weapon matters, and that is non-tag based)
			//scenario was towers casting sell ability instance and consuming it from other abilities (since sell was unequipped/unpopulated once casted) 
			if( tagsComponent is null == false )
				StopTagTracking( entity, tagsComponent, trackerCollection );

			if( entity.HasBlueprintComponent )
				StopBlueprintTracking( entity, trackerCollection );
		}

		/// <summary>
		/// Removal relies on the collection moving its last element into the freed slot, so only
		/// that relocated entity's stored index needs updating. For example, with a count of 5,
		/// removing index 1 moves the entity from index 4 into index 1, and its MetaData becomes 1.
		/// </summary>
		private static void StopTagTracking( Entity<Sim> entity, TagsComponent<Sim> tagsComponent, EntityTrackerInfoCollection trackerCollection )
		{
			for( int tagIndex = 0; tagIndex < tagsComponent.RawTags.Count; tagIndex++ )
			{
				Tag tag = tagsComponent.RawTags[tagIndex];
				int metaData = tagsComponent.MetaData[tagIndex];

				Collection<Entity<Sim>> entityCollection = trackerCollection.TagCollectionsSet[ tag ];
				entityCollection.RemoveAt( metaData );
				// When the removed entity was the last one, nothing is relocated.
				if( metaData < entityCollection.Count )
				{
					Entity<Sim> relocatedEntity = entityCollection[metaData];
					TagsComponent<Sim> relocatedTagsComponent = relocatedEntity.Get<TagsComponent<Sim>>();
					// The tag's position in the relocated entity's own RawTags list tells which
					// MetaData slot to update.
					int relocatedEntityMetaDataTagIndex = relocatedTagsComponent.RawTags.IndexOf( tag );
					relocatedTagsComponent.MetaData[relocatedEntityMetaDataTagIndex] = metaData;
				}
			}
		}

		private static void StopBlueprintTracking( Entity<Sim> entity, EntityTrackerInfoCollection trackerCollection )
		{
			Collection<Entity<Sim>> blueprintCollection = trackerCollection.BlueprintCollection;
			int blueprintEntityIndex = entity.Get<BlueprintComponent>().MetaData[0];

			// This uses the same swap-with-last scheme as tag removal. The entity that lands at
			// the freed index takes that index as its MetaData[0].
			blueprintCollection.RemoveAt( blueprintEntityIndex );
			if( blueprintEntityIndex < blueprintCollection.Count )
			{
				Entity<Sim> relocatedEntity = blueprintCollection[blueprintEntityIndex];
				BlueprintComponent relocatedTagsComponent = relocatedEntity.Get<BlueprintComponent>();
				relocatedTagsComponent.MetaData[0] = blueprintEntityIndex;
			}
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

/*
 * Keeps each entity's current tier in step with its tech. Tech changes on a commander fan out to
 * the entities tracked under it in mCommanderToUpgradableEntities. Changes on any other entity go
 * straight to that entity. Upgrades and downgrades update CurrentTier and IsUpgrading, run the
 * tier's triggers and post TierTechUpdatedEvent. Spawned entities get their starting tier from the
 * highest run of completed tiers. OnInitialize must run first, because it sets the broadcaster and
 * the collection pool that every handler uses, and each DoProcess writes every tier level into the
 * consistency record.
 */
namespace Carbon.Simulation
{
	using Carbon.Core;
	using Carbon.Core.Collections;
	using Carbon.Core.DataStructures;
	using Carbon.Core.Entities;
	using Carbon.Core.Events;
	using Carbon.Core.Events.Sim;
	using Carbon.Core.Pooling;
	using Carbon.Core.Profiling;
	using Carbon.Core.Utility;
	using Carbon.Simulation.Data;
	using System;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;

	public sealed partial class TierTechProcessor : SimProcessorBase
	{
		/// <summary>
		/// Built once in the constructor, so passing the checksum method to the query each frame
		/// does not create a new delegate every time.
		/// </summary>
		private readonly Action<Entity<Sim>, IConsistencyRecord> mChecksumTierTechDelegate;
		private readonly Action<Entity<Sim>, TierTechComponent<Sim>, TechAttributes, TechState> mHandleTierUpgradeDelegate;
		private readonly Action<Entity<Sim>, TierTechComponent<Sim>, TechAttributes, TechState> mHandleTierDowngradeDelegate;

		/// <summary>
		/// Label under which each entity's tier level is added to the consistency record.
		/// </summary>
		private static readonly Name sCurrentTierTechLabel = new Name("CurrentTierTech");

		private IEventBroadcaster mEventBroadcaster;
		
		/// <summary>
		/// An entity's Commander could self destruct before it can update the 
		/// entity's tech tier state so here we keep track of entities currently 
		/// being tracked based on their owning commander. Make sure to 
		/// remove an entity from this when it's being destroyed or taken over by
		/// another Commander.
		/// 
		/// Done so we maintain a consistent sim state regardless of the commander 
		/// state.
		/// </summary>
		private readonly Dictionary<Entity<Sim>, Collection<Entity<Sim>>> mCommanderToUpgradableEntities;

		/// <summary>
		/// Created in OnInitialize. AddTrackedCommander takes one collection per tracked commander
		/// from it, and they go back on a commander's tech removal or at shutdown.
		/// </summary>
		private StackPool<Collection<Entity<Sim>>> mEntityTrackerStackPool;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public TierTechProcessor()
			: base(SimProfilerCategory.Units, nameof(TierTechProcessor))
		{
			mChecksumTierTechDelegate = ChecksumTierTechDelegate;
			mHandleTierUpgradeDelegate = HandleTierUpgrade;
			mHandleTierDowngradeDelegate = HandleTierDowngrade;
			mCommanderToUpgradableEntities = new Dictionary<Entity<Sim>, Collection<Entity<Sim>>>();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static Collection<Entity<Sim>> CreateEntityCollection()
		{
			CarbonProfiler.BeginSample("TierTechProcessor.CreateEntityCollection");

			var collection = new Collection<Entity<Sim>>();

			CarbonProfiler.EndSample();

			return collection;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
		{
			CarbonProfiler.BeginSample("TierTechProcessor.OnInitialize");

			// The entity process serves as the broadcaster for every listener and post in this
			// processor.
			mEventBroadcaster = entityProcess;
			TierTechComponent<Sim>.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);

			mEventBroadcaster.AddListener<TechModifiedEvent<Sim>>(TechModifiedEventHandler);
			mEventBroadcaster.AddListener<EntityInitializationCompleteEvent<Sim>>(EntityLifetimeStageEventHandler);
			mEventBroadcaster.AddListener<CommanderCreatedEvent<Sim>>(CommanderCreatedEventHandler);
			mEventBroadcaster.AddListener<CommanderOwnershipChangedEvent<Sim>>(CommanderOwnershipChangedEventHandler);

			mEntityTrackerStackPool = new StackPool<Collection<Entity<Sim>>>(CreateEntityCollection);

			CarbonProfiler.EndSample();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
		{
			CarbonProfiler.BeginSample("TierTechProcessor.OnShutdown");

			// These removals must match the four AddListener calls in OnInitialize, or the
			// handlers stay registered after shutdown.
			mEventBroadcaster.RemoveListener<TechModifiedEvent<Sim>>(TechModifiedEventHandler);
			mEventBroadcaster.RemoveListener<EntityInitializationCompleteEvent<Sim>>(EntityLifetimeStageEventHandler);
			mEventBroadcaster.RemoveListener<CommanderCreatedEvent<Sim>>(CommanderCreatedEventHandler);
			mEventBroadcaster.RemoveListener<CommanderOwnershipChangedEvent<Sim>>(CommanderOwnershipChangedEventHandler);

			foreach (var pair in mCommanderToUpgradableEntities)
			{
				// Each tracked collection is returned before the pool and the map are cleared, so
				// none is left outside the pool.
				mEntityTrackerStackPool.Return(pair.Value);
			}
			mEntityTrackerStackPool.Clear();
			mCommanderToUpgradableEntities.Clear();

			CarbonProfiler.EndSample();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
		{
			CarbonProfiler.BeginSample("TierTechProcessor.DoProcess");
			
			// Every entity with a tier feeds it into the consistency record.
			entityProcess.EntitySystem.Query().HasAll<TierTechComponent<Sim>>().Do(mChecksumTierTechDelegate, consistencyRecord);

			CarbonProfiler.EndSample();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ChecksumTierTechDelegate(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
		{
			var tierTech = entity.ComponentManager.GetComponent<TierTechComponent<Sim>>();

			// A tier-less component records -1. For example, a component at TierLevel 2 records 2.
			var enumValue = tierTech.CurrentTier == null ? -1 : tierTech.CurrentTier.TierLevel;

			consistencyRecord.AddElement(sCurrentTierTechLabel, enumValue);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleCommanderTechChange(Entity<Sim> commander, TechAttributes techAttributes, ModificationOperation operation, TechState techState)
		{
			CarbonProfiler.BeginSample("TierTechProcessor.HandleCommanderTechChange");

			if (!mCommanderToUpgradableEntities.TryGetValue(commander, out var collection))
			{
				// Every early return ends the profiler sample first, which keeps BeginSample and
				// EndSample paired.
				CarbonProfiler.EndSample();
				return;
			}

			// Handle the removal of tech for all tracked entities
			if (operation == ModificationOperation.Remove)
			{
				// Each tracked entity checks whether the removed tech is its current tier and
				// downgrades if so. After that, the commander is untracked and its later tech
				// changes reach no entity until AddTrackedCommander runs for it again.
				for (int index = 0, count = collection.Count; index < count; index++)
				{
					HandleEntityTechChange(collection[index], techAttributes, ModificationOperation.Remove, techState);
				}

				mCommanderToUpgradableEntities.Remove(commander);
				mEntityTrackerStackPool.Return(collection);

				CarbonProfiler.EndSample();

				return;
			}

			// The tech that was changed is an upgrade tech component for 
			// eligible entities
			for (int i = 0, c = collection.Count; i < c; i++)
			{
				// Other operations are forwarded unchanged. HandleEntityTechChange then decides
				// for each entity whether this is an upgrade.
				HandleEntityTechChange(collection[i], techAttributes, operation, techState);
			}
			
			CarbonProfiler.EndSample();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleEntityTechChange(Entity<Sim> entity, TechAttributes techAttributes, ModificationOperation operation, TechState techState)
		{
			CarbonProfiler.BeginSample("TierTechProcessor.HandleEntityTechChange");

			TierTechComponent<Sim> tierTechComponent;

			if (!entity.ComponentManager.TryGetComponent(out tierTechComponent))
			{
				CarbonProfiler.EndSample();
				return;
			}

			// On an Add there are two steps. First, if the tech maps to a tier above the current
			// one, HandleTierUpgrade runs. Then, unless an upgrade is in production, the current
			// tier is raised to the highest satisfied tier, which can be higher than the tech's
			// own tier.
			if (operation == ModificationOperation.Add)
			{
				// Determine if this tech maps to a valid tier and represents an upgrade to the entities current tech
				var tierTech = GetTierTechForTech(techAttributes, tierTechComponent);

				if (tierTech != null)
				{
					var currentTierTech = tierTechComponent.CurrentTier;

					if (currentTierTech == null || currentTierTech.TierLevel < tierTech.TierLevel)
					{
						HandleTierUpgrade(entity, tierTechComponent, techAttributes, techState);
					}
				}
				
				// Determine if this tech may have caused the tier to be satisifed
				if (!tierTechComponent.IsUpgrading)
				{
					var highestSatisfiedTierTech = GetHighestSatisfiedTierTech(entity, tierTechComponent);

					if (highestSatisfiedTierTech != null)
					{
						// Only a higher level replaces the current tier. For example, with current
						// level 1 and highest satisfied level 1, nothing is posted.
						if (tierTechComponent.CurrentTier == null || highestSatisfiedTierTech.TierLevel > tierTechComponent.CurrentTier.TierLevel)
						{
							tierTechComponent.CurrentTier = highestSatisfiedTierTech;

							TryTriggerTierTechEvent(entity, TierTechEventID.OnTechAdded, highestSatisfiedTierTech);
						}
					}
				}
			}
			else
			{
				var tierTech = GetTierTechForTech(techAttributes, tierTechComponent);

				// A removal downgrades only when the removed tech's tier is the entity's current
				// tier. Removing the tech of some other tier changes nothing.
				if (tierTech != null && tierTech == tierTechComponent.CurrentTier)
				{
					HandleTierDowngrade(entity, tierTechComponent, techAttributes, techState);
				}
			}

			CarbonProfiler.EndSample();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleTierUpgrade(Entity<Sim> entity, TierTechComponent<Sim> tierTechComponent, TechAttributes techAttributes, TechState techState)
		{
			CarbonProfiler.BeginSample("TierTechProcessor.HandleTierUpgrade");

			// In production, the current tier is kept and reported as upgrading. The component is
			// flagged first because TryTriggerTierTechEvent reads IsUpgrading from it when it
			// posts.
			if (techState == TechState.InProduction)
			{
				tierTechComponent.IsUpgrading = true;
				TryTriggerTierTechEvent(entity, TierTechEventID.OnTechAdded, tierTechComponent.CurrentTier);
			}
			else
			{
				// On completion, listeners see two updates: first the old tier with the upgrading
				// flag set, then the new tier with the flag clear.
				tierTechComponent.IsUpgrading = true;

				TryTriggerTierTechEvent(entity, TierTechEventID.OnTechAdded, tierTechComponent.CurrentTier);

				tierTechComponent.IsUpgrading = false;
				// Null when the researched tech is not in this entity's tier table; the event below
				// is then skipped.
				tierTechComponent.CurrentTier = GetTierTechForTech(techAttributes, tierTechComponent);

				TryTriggerTierTechEvent(entity, TierTechEventID.OnTechAdded, tierTechComponent.CurrentTier);
			}
			
			CarbonProfiler.EndSample();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleTierDowngrade(Entity<Sim> entity, TierTechComponent<Sim> tierTechComponent, TechAttributes techAttributes, TechState techState)
		{
			CarbonProfiler.BeginSample("TierTechProcessor.HandleTierDowngrade");

			// Only a completed removal resets the tier to Default. For any other state, the
			// current tier stays and only the removal event and update are sent.
			if (techState == TechState.Completed)
			{
				tierTechComponent.IsUpgrading = false;
				tierTechComponent.CurrentTier = TierTech.Default;
			}

			TryTriggerTierTechEvent(entity, TierTechEventID.OnTechRemoved, tierTechComponent.CurrentTier);

			// This post goes out even when CurrentTier is null, with -1 as the level. When a tier
			// is present, TryTriggerTierTechEvent above has already posted one update too.
			mEventBroadcaster.Post(TierTechUpdatedEvent.GetEvent(entity, tierTechComponent.CurrentTier != null ? tierTechComponent.CurrentTier.TierLevel : -1, tierTechComponent.IsUpgrading));

			CarbonProfiler.EndSample();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void TryTriggerTierTechEvent(Entity<Sim> entity, TierTechEventID eventID, TierTech tierTech)
		{
			CarbonProfiler.BeginSample("TierTechProcessor.TryTriggerTierTechEvent");

			// A null tier runs no triggers and posts nothing.
			if (tierTech != null)
			{
				ExecuteTriggers(entity, tierTech, eventID);
				mEventBroadcaster.Post(TierTechUpdatedEvent.GetEvent(entity, tierTech.TierLevel, entity.GetComponent<TierTechComponent<Sim>>().IsUpgrading));
			}

			CarbonProfiler.EndSample();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private TierTech GetTierTechForTech(TechAttributes techAttributes, TierTechComponent<Sim> tierTechComponent)
		{
			CarbonProfiler.BeginSample("TierTechProcessor.GetTierTechForTech");

			var tierAttributes = tierTechComponent.TierAttributes;

			// Returns the first tier whose tech matches, or null when the tech is not in this
			// entity's tier table.
			for (int index = 0, count = tierAttributes.Tiers.Length; index < count; index++)
			{
				var tier = tierAttributes.Tiers[index];

				if (tier.Tech.Value == techAttributes)
				{
					CarbonProfiler.EndSample();
					return tier;
				}
			}

			CarbonProfiler.EndSample();

			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private TierTech GetHighestSatisfiedTierTech(Entity<Sim> entity, TierTechComponent<Sim> tierTech)
		{
			CarbonProfiler.BeginSample("TierTechProcessor.GetHighestSatisfiedTierTech");

			// Commander-owned tiers are checked against the commander's tech tree, and the other
			// tiers against the entity's own tree.
			var commanderOwningTechTree = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity).GetComponent<TechTreeComponent<Sim>>();

			// The walk stops at the first unsatisfied tier. For example, with tiers A, B and C
			// where A and C are completed and B is not, the result is A. If A is not completed,
			// the result is Default. A missing tech tree counts as unsatisfied.
			var satisfiedTier = TierTech.Default;

			for (int index = 0; index < tierTech.TierAttributes.Tiers.Length; index++)
			{
				var tier = tierTech.TierAttributes.Tiers[index];

				var owningTechTree = tier.TechOwner == TechOwner.Commander ? commanderOwningTechTree : entity.GetComponent<TechTreeComponent<Sim>>();

				if (owningTechTree != null && owningTechTree.GetTechState(tier.Tech.Value) == TechState.Completed)
				{
					satisfiedTier = tier;
					continue;
				}

				break;
			}

			CarbonProfiler.EndSample();

			return satisfiedTier;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnEntitySpawned(Entity<Sim> entity, TierTechComponent<Sim> tierTechComponent)
		{
			CarbonProfiler.BeginSample("TierTechProcessor.OnEntitySpawned");

			var currentTierTech = GetHighestSatisfiedTierTech(entity, tierTechComponent);

			// GetHighestSatisfiedTierTech starts from Default, so the tier is set here even when
			// nothing is completed.
			tierTechComponent.CurrentTier = currentTierTech;

			// Always trigger TierDowngraded for spawns that are at Tier 0, this will help simplify logic in mod scripts where you
			// may always want to do something when a new entity is spawned
			if (currentTierTech.TierLevel == 0)
			{
				TryTriggerTierTechEvent(entity, TierTechEventID.OnTechRemoved, tierTechComponent.CurrentTier);
			}
			// Trigger TierUpgraded for spawned entities with higher tiers to simplify the initial Tier state, instead of always having to check if its greater than 0
			else
			{
				TryTriggerTierTechEvent(entity, TierTechEventID.OnTechAdded, tierTechComponent.CurrentTier);
			}

			CarbonProfiler.EndSample();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void TechModifiedEventHandler(TechModifiedEvent<Sim> ev)
		{
			CarbonProfiler.BeginSample("TierTechProcessor.TechModifiedEventHandler");

			var entity = ev.TechOwner;

			// A tech change on a commander fans out to its tracked entities. A change on any other
			// entity is applied only to that entity.
			if (entity.Has<Commander<Sim>>())
			{
				HandleCommanderTechChange(entity, ev.TechAttributes, ev.TechModifyOperation, ev.CurrentTechState);
			}
			else
			{
				HandleEntityTechChange(entity, ev.TechAttributes, ev.TechModifyOperation, ev.CurrentTechState);
			}

			CarbonProfiler.EndSample();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void EntityLifetimeStageEventHandler(EntityInitializationCompleteEvent<Sim> ev)
		{
			// Only entities made complete (or shut down) are handled; every other stage returns
			// before the profiler sample starts.
			var initialization = ev.Entity.GetComponent<EntityInitializationComponent<Sim>>();
			if (initialization == null || (initialization.CurrentLifetimeStage != EntityLifetimeStage.Completed && initialization.CurrentLifetimeStage != EntityLifetimeStage.Shutdown))
			{
				return;
			}

			CarbonProfiler.BeginSample("TierTechProcessor.EntityLinkedEntityAllStageHandler");

			if (!ev.Entity.ComponentManager.HasComponent<TierTechComponent<Sim>>())
			{
				CarbonProfiler.EndSample();
				return;
			}

			switch (initialization.CurrentLifetimeStage)
			{
				case EntityLifetimeStage.Completed:
				{
					// Only entities with a commander get a starting tier. Tracking additionally
					// needs that commander to be in the map already.
					var commanderEntity = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(ev.Entity);

					if (commanderEntity != null)
					{
						// The commander's tech changes reach the entity from now on.
						if (mCommanderToUpgradableEntities.TryGetValue(commanderEntity, out var tracked))
						{
							tracked.Add(ev.Entity);
						}
						OnEntitySpawned(ev.Entity, ev.Entity.ComponentManager.GetComponent<TierTechComponent<Sim>>());
					}

					break;
				}
				case EntityLifetimeStage.Shutdown:
				{
					var commanderEntity = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(ev.Entity);

					// A shut-down entity is dropped from its commander's tracked collection, so
					// later commander tech changes skip it.
					if (commanderEntity != null && mCommanderToUpgradableEntities.TryGetValue(commanderEntity, out var collection))
					{
						collection.Remove(ev.Entity);
					}

					break;
				}
			}

			CarbonProfiler.EndSample();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CommanderCreatedEventHandler(CommanderCreatedEvent<Sim> ev)
		{
			CarbonProfiler.BeginSample("TierTechProcessor.CommanderConnectedEventHandler");

			var commanderEntity = ev.CreatedEntityCommander;

			// If the commander can't research tech, then we should 
			// not track the entities that can be upgraded.
			if (!commanderEntity.IsValid)
			{
				CarbonProfiler.EndSample();
				return;
			}

			AddTrackedCommander(commanderEntity);

			CarbonProfiler.EndSample();
		}

		/// <summary>
		/// The commander's upgradable entities are tracked from now on (once).
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AddTrackedCommander(Entity<Sim> commanderEntity)
		{
			// The key check keeps repeated creation or ownership events from replacing a
			// commander's existing collection, since Dictionary.Add throws on a duplicate key.
			if (commanderEntity.IsValid && !mCommanderToUpgradableEntities.ContainsKey(commanderEntity))
			{
				mCommanderToUpgradableEntities.Add(commanderEntity, mEntityTrackerStackPool.Reserve());
			}
		}

		/// <summary>
		/// The tier's triggers for the event run their actions on the entity.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ExecuteTriggers(Entity<Sim> entity, TierTech tierTech, TierTechEventID eventID)
		{
			if (tierTech.EventTriggers == null)
			{
				return;
			}

			foreach (TierTechSimEventTrigger trigger in tierTech.EventTriggers)
			{
				// Null triggers, triggers whose action does not resolve, and triggers for other
				// event IDs are skipped. Each remaining trigger posts one EnqueueActionEvent with
				// the entity and its commander.
				ActionBase action = trigger?.TriggeredAction?.Resolved?.Action;
				if (action != null && trigger.EventID == eventID)
				{
					mEventBroadcaster.Post(EnqueueActionEvent.GetEvent(action, entity, CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity), entity, ActionCollectionCompletionEventType.None, Target<Sim>.None));
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CommanderOwnershipChangedEventHandler(CommanderOwnershipChangedEvent<Sim> ev)
		{
			CarbonProfiler.BeginSample("TierTechProcessor.CommanderOwnershipChangedEventHandler");

			var newCommanderEntity = ev.NewCommander;
			var oldCommanderEntity = ev.OldCommander;

			// Remove all tech that was added to the entity from 
			// the previous owner
			HandleCommanderTechChange(oldCommanderEntity, TierTech.Default.Tech.Value, ModificationOperation.Remove, TechState.Completed);

			if (!oldCommanderEntity.IsAlive && mCommanderToUpgradableEntities.TryGetValue(oldCommanderEntity, out var collection))
			{
				CarbonProfiler.EndSample();
				return;
			}

			// The new owner is tracked from now on if it is valid and not tracked already.
			AddTrackedCommander(newCommanderEntity);

			CarbonProfiler.EndSample();
		}
	}
}

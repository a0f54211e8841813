/*
 * Gives units, structures and interactables stable integer save ids, then uses those ids to write
 * a campaign checkpoint and to rebuild the simulation from one. Entity events attach a
 * SaveLoadComponent whose id comes from the blueprint and starting position. A save event turns
 * each commander and the entities it owns into CommanderSaveData and hands the result to
 * SaveLoadManager. A load event reads the current progress and reassigns ownership by save id. It
 * then restores each commander's inventories and techs, keeps, despawns or respawns its entities,
 * and reloads their inventories, location and tier. All of this work is driven by events
 * registered in OnInitialize; the per-frame DoProcess does nothing.
 */
using System;
using System.Collections.Generic;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Collections.Extensions;
using Carbon.Core.Data;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Grid;
using Carbon.Core.Map;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pipeline;
using Carbon.Core.Services;
using Carbon.Core.Simulation;
using Carbon.Simulation.Actions;
using Carbon.Simulation.Data;
using Carbon.Simulation.Map;
using Carbon.Simulation.Pooling;
using Carbon.Simulation.Services;

namespace Carbon.Simulation.SaveLoad
{
    /// <summary>
    /// Keeps service references from the IUse bindings, the list of unit save ids handed out this
    /// session, and reusable spawn buffers for single-entity spawns during a load.
    /// </summary>
    public sealed class SaveLoadProcessor : SimProcessorBase, IUse<CheckpointSaveService>, IUse<RTSGameMap>, IUse<IAttributeDatabase>
    {
        #region Fields

        /// <summary>
        /// The spawn state, payload and placement buffers hold exactly one element and are reused
        /// by every SpawnEntity call, so spawn calls must not overlap.
        /// </summary>
        private SpawnEntitiesAction.State mSpawnState = new SpawnEntitiesAction.State(1);
        private EntityMakerPayload<SimCreationPayload>[] mSpawnPayload = new EntityMakerPayload<SimCreationPayload>[1];

        private SpawnPlacement[] mSpawnPlacements = new SpawnPlacement[1];
        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        private CheckpointSaveService mCheckpointSaveService;
        private IAttributeDatabase mAttributeDB;
        private RTSGameMap mRTSGameMap;
        private GridRect mGridRect;
        private HeightGridLayer mHeightGridLayer;
        private CheckpointLookupAttributes mCheckpointLookupAttributes;
        /// <summary>
        /// Every nonzero unit save id handed out since OnInitialize; GenerateUnitSaveId probes it
        /// to avoid collisions. It is created in OnInitialize and set to null in OnShutdown.
        /// </summary>
        private List<int> mSaveIdList;
        private const int kSaveIdBuffer = 1;
        /// <summary>
        /// Defaults to true and is overwritten by the CheckpointSaveService binding; OnInitialize
        /// and OnShutdown read it to decide whether to register and remove the event handlers.
        /// </summary>
        private bool mIsCampaignMode = true;
        private Entity<Sim> mLocalCommanderEntity;

        #endregion Fields

        #region Methods

        public SaveLoadProcessor()
            : base(SimProfilerCategory.Other, "SaveLoad Process") { }

        /// <summary>
        /// Left empty because this processor only reacts to events posted through the entity
        /// process.
        /// </summary>
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord) { }

        private void OnEntityInitializationCompleteEvent(EntityInitializationCompleteEvent<Sim> ev)
        {
            Entity<Sim> entity = ev.Entity;
            AddSaveLoadComponent(entity);
        }

        /// <summary>
        /// Only positioned entities with armor or an interactable component, a known blueprint and
        /// no commander component get a save id. Because an entity that already has a
        /// SaveLoadComponent is skipped, this can safely run again for the same entity from the
        /// three events that call it.
        /// </summary>
        private void AddSaveLoadComponent(Entity<Sim> entity)
        {
            if (entity.HasComponent(PositionComponent.ComponentID))
            {
                if (entity.HasComponent(ArmorComponent.ComponentID) || entity.HasComponent(InteractableComponent.ComponentID))
                {
                    EntityBlueprint entityBlueprint = entity.GetComponent<EntityInitializationComponent<Sim>>()?.Blueprint;
                    if (entityBlueprint != null
                        && !entity.HasComponent(SaveLoadComponent.ComponentID)
                        && !entity.HasComponent(Commander<Sim>.ComponentID))
                    {
                        PositionComponent pc = entity.GetComponent<PositionComponent>(PositionComponent.ComponentID);
                        // The id is taken from the position at the moment of the event. The same
                        // blueprint placed at the same spot in the same order therefore gets the
                        // same id on every run, which is what lets a load match live entities to
                        // saved ones.
                        int saveId = GenerateUnitSaveId(entityBlueprint.ID, pc.Position3);
                        if (saveId != 0)
                        {
                            // A zero id is not recorded, but the component below is still added
                            // with SaveID 0. Restore later logs such entities and neither matches
                            // nor despawns them.
                            mSaveIdList.Add(saveId);
                        }

                        SaveLoadComponent saveComponent = SaveLoadComponent.Reserve(saveId);
                        entity.AddComponent(SaveLoadComponent.ComponentID, saveComponent);
                    }
                }
            }
        }

        private void OnEntityProducedEvent(EntityProducedEvent ev)
        {
            Entity<Sim> producedEntity = ev.ProducedEntity;
            AddSaveLoadComponent(producedEntity);
        }

        private void OnConstructionFinishedEvent(ConstructionFinishedEvent ev)
        {
            Entity<Sim> constructedEntity = ev.ConstructedEntity;
            AddSaveLoadComponent(constructedEntity);
        }

        /// <summary>
        /// The event's collection and dictionary are copied before use. Any exception is logged
        /// rather than rethrown, and SaveCampaignDataEvent is posted only when SaveCampaignProgress
        /// returns normally.
        /// </summary>
        private void OnSetCampaignProgressEvent(SetCampaignProgressEvent ev)
        {
            try
            {
                string checkpointName = ev.CheckpointName;
                Entity<Sim> playerCommander = ev.PlayerCommander;
                Collection<Entity<Sim>> commandersCollection = new Collection<Entity<Sim>>(ev.CommandersCollection);
                Dictionary<string, string> specialData = new Dictionary<string, string>(ev.SpecialDataDic);
                SaveLoadManager.SaveCampaignProgress(GenerateTheCampaignData(checkpointName, playerCommander, commandersCollection, specialData));
                mEntityProcess.Post(SaveCampaignDataEvent.GetEvent());
            }
            catch (Exception exception)
            {
                Log.Error(Log.Channel.Simulation, "An exception was thrown while trying to save campaign progress.  The fleet will not be saved: {0}", exception);
            }
        }

        /// <summary>
        /// Runs only when the current progress exists and has a non-empty checkpoint name;
        /// otherwise it logs and changes nothing.
        /// </summary>
        private void OnLoadCampaignCheckpointEvent(LoadCampaignCheckpointEvent ev)
        {
            Entity<Sim> playerCommander = ev.PlayerCommander;
            Collection<Entity<Sim>> commandersCollection = ev.CommandersCollection;
            CampaignProgressSaveData? lastSaveData = SaveLoadManager.GetCurrentCampaignProgress();
            if (lastSaveData.HasValue && !string.IsNullOrEmpty(lastSaveData.Value.CheckPointName))
            {
                List<Entity<Sim>> entityList = GetAllAliveEntities();
                List<int> commanderSaveIDList = new List<int>();
                Dictionary<int, Entity<Sim>> commanderDic = new Dictionary<int, Entity<Sim>>();

                // rebuild commander
                foreach (Entity<Sim> entity in commandersCollection)
                {
                    // Commander ids are rebuilt with a fresh list in the same way
                    // GenerateTheCampaignData builds them. They match the saved ids only when
                    // commanders arrive in the same order with the same blueprints and diplomacy
                    // state toward the player. Commanders with id 0 or an id already mapped are
                    // skipped with the error log.
                    int saveId = GenerateCommanderSaveId(playerCommander, entity, commanderSaveIDList);
                    if (saveId != 0 && !commanderDic.ContainsKey(saveId))
                    {
                        commanderDic.Add(saveId, entity);
                    }
                    else
                    {
                        Log.Error(Log.Channel.Save, "Save id is 0, please check, entity: {0}", entity.ToString());
                    }
                }

                // restore commander of entities
                RestoreTheEntitiesCommander(entityList, commanderDic, lastSaveData.Value.CommandersData);

                foreach (CommanderSaveData commanderData in lastSaveData.Value.CommandersData)
                {
                    if (commanderDic.TryGetValue(commanderData.CommanderSaveID, out var commanderEntity))
                    {
                        RestoreCommanderData(commanderData, commanderEntity, entityList);
                    }
                    else
                    {
                        Log.Error(Log.Channel.Save, "Can't found the commander by the save id {0}", commanderData.CommanderSaveID.ToString());
                    }
                }
            }
            else
            {
                Log.Error(Log.Channel.Game, $"Load Checkpoint error !!");
            }
        }

        /// <summary>
        /// Combines the hash codes of the blueprint id and the start position, then probes upward
        /// past ids already in mSaveIdList. For example, if the combined hash is 1234 and 1234 and
        /// 1235 are taken, the result is 1236. A hash of 0, or a probe that reaches 0, returns 0,
        /// which callers treat as no id.
        /// </summary>
        private int GenerateUnitSaveId(Suid blueprintID, Vector3 startPosition)
        {
            int hash = 0;
            hash = Checksum.Combine(blueprintID.GetHashCode(), startPosition.GetHashCode());

            for (; hash != 0 && mSaveIdList.Contains(hash); ++hash) { }

            return hash;
        }

        /// <summary>
        /// Returns 0 when either commander is None or the target has no blueprint. Otherwise it
        /// hashes the target's blueprint id with its diplomacy state toward the player, probes
        /// upward past ids in the caller's list, and appends the nonzero result to that list. Two
        /// allied commanders with the same blueprint therefore get consecutive ids, in iteration
        /// order.
        /// </summary>
        private int GenerateCommanderSaveId(Entity<Sim> playerCommander, Entity<Sim> targetCommander, List<int> commanderSaveIDList)
        {
            int hash = 0;

            if (playerCommander == Entity<Sim>.None || targetCommander == Entity<Sim>.None)
            {
                return hash;
            }

            EntityBlueprint entityBlueprint = targetCommander.GetComponent<EntityInitializationComponent<Sim>>()?.Blueprint;
            if (entityBlueprint == null)
            {
                return hash;
            }

            DiplomacyState diplomacyState = CommanderRelationHelper.GetDiplomacyState(playerCommander, targetCommander);
            hash = Checksum.Combine(entityBlueprint.ID.GetHashCode(), diplomacyState.GetHashCode());

            for (; hash != 0 && commanderSaveIDList.Contains(hash); ++hash) { }

            if (hash != 0)
            {
                commanderSaveIDList.Add(hash);
            }

            return hash;
        }

        private CampaignProgressSaveData GenerateTheCampaignData(string checkpointName, Entity<Sim> playerCommander, Collection<Entity<Sim>> allCommanders, Dictionary<string, string> specialData)
        {
            // One entity list is gathered up front and shared by every commander; each commander
            // filters it by ownership inside GenerateCommanderData.
            List<Entity<Sim>> entityList = GetAllAliveEntities();

            CampaignProgressSaveData campaignProgress = new CampaignProgressSaveData(true);
            campaignProgress.CheckPointName = checkpointName;
            campaignProgress.MissionSpecialData = new Dictionary<string, string>(specialData);

            // A new list per save keeps commander ids independent of any earlier save and lets the
            // load path reproduce them from the same starting point.
            List<int> commanderSaveIDList = new List<int>();
            foreach (Entity<Sim> commander in allCommanders)
            {
                int saveId = GenerateCommanderSaveId(playerCommander, commander, commanderSaveIDList);
                if (saveId != 0)
                {
                    CommanderSaveData commanderSaveData = GenerateCommanderData(commander, entityList, commanderSaveIDList, saveId);

                    campaignProgress.CommandersData.Add(commanderSaveData);
                }
                else
                {
                    Log.Error(Log.Channel.Save, "Save id is 0, please check, entity: {0}", commander.ToString());
                }
            }

            return campaignProgress;
        }

        private CommanderSaveData GenerateCommanderData(Entity<Sim> commanderEntity, List<Entity<Sim>> entityList, List<int> saveIDList, int commanderSaveID)
        {
            // When the commander is None, the returned data keeps its default CommanderSaveID and
            // empty lists.
            CommanderSaveData commanderSaveData = new CommanderSaveData(false);

            if (commanderEntity == Entity<Sim>.None)
            {
                return commanderSaveData;
            }

            commanderSaveData.CommanderSaveID = commanderSaveID;

            // inventory
            Store<Sim> commanderStore = commanderEntity.GetComponent<Store<Sim>>(Store<Sim>.ComponentID);
            if (commanderStore != null && commanderStore.InventoryManager.Inventories != null)
            {
                foreach (SortedCollection<InventoryAttributes, Inventory>.Pair pair in commanderStore.InventoryManager.Inventories)
                {
                    // Inventories are keyed by the string form of their attribute id. If two share
                    // an id, only the first is saved, and the load path looks them up with the
                    // same string.
                    string inventoryKey = pair.Key.ID.ToString();
                    if (!commanderSaveData.CommanderInventoryData.ContainsKey(inventoryKey))
                    {
                        InventorySaveData inventorySaveData = new InventorySaveData();
                        ExtractorManager.Save(pair.Value, ref inventorySaveData);
                        commanderSaveData.CommanderInventoryData.Add(inventoryKey, inventorySaveData);
                    }
                }
            }

            // tech
            TechTreeComponent<Sim> techTreeComponent = commanderEntity.GetComponent<TechTreeComponent<Sim>>(TechTreeComponent<Sim>.ComponentID);
            if (techTreeComponent != null)
            {
                // Only techs in the Completed state are recorded, and each id is recorded once.
                foreach (TechAttributes techAttributes in techTreeComponent.TechStateToTechDictionary[TechState.Completed].Keys)
                {
                    if (!commanderSaveData.TechIDList.Contains(techAttributes.ID))
                    {
                        commanderSaveData.TechIDList.Add(techAttributes.ID);
                    }
                }
            }

            foreach (Entity<Sim> entity in entityList)
            {
                if (!CommanderOwnershipHelper<Sim>.EntityIsOwnedByCommander(entity, commanderEntity))
                {
                    continue;
                }

                // An entity without an initialization component is still saved, with BlueprintID
                // set to Suid.Empty; the load path cannot respawn it from that entry.
                EntityBlueprint entityBlueprint = entity.GetComponent<EntityInitializationComponent<Sim>>()?.Blueprint;
                // inventory
                Store<Sim> store = entity.GetComponent<Store<Sim>>(Store<Sim>.ComponentID);
                Dictionary<string, InventorySaveData> inventorySaveDataList = new Dictionary<string, InventorySaveData>();
                if (store != null && store.InventoryManager.Inventories != null)
                {
                    foreach (SortedCollection<InventoryAttributes, Inventory>.Pair pair in store.InventoryManager.Inventories)
                    {
                        string inventoryKey = pair.Key.ID.ToString();
                        if (!inventorySaveDataList.ContainsKey(inventoryKey))
                        {
                            InventorySaveData inventorySaveData = new InventorySaveData();
                            ExtractorManager.Save(pair.Value, ref inventorySaveData);
                            inventorySaveDataList.Add(inventoryKey, inventorySaveData);
                        }
                    }
                }

                // location and orientation
                LocationSaveData locationSaveData = new LocationSaveData();
                PositionComponent positionComponent = entity.GetComponent<PositionComponent>(PositionComponent.ComponentID);
                if (positionComponent != null)
                {
                    ExtractorManager.Save(positionComponent, ref locationSaveData);
                }

                OrientationComponent orientationComponent = entity.GetComponent<OrientationComponent>(OrientationComponent.ComponentID);
                if (orientationComponent != null)
                {
                    ExtractorManager.Save(orientationComponent, ref locationSaveData);
                }

                // save id
                int saveID = 0;
                SaveLoadComponent saveComponent = entity.GetComponent<SaveLoadComponent>(SaveLoadComponent.ComponentID);
                if (saveComponent != null)
                {
                    saveID = saveComponent.SaveID;
                }

                // tier
                TierTechSaveData tierTechSaveData = new TierTechSaveData();
                TierTechComponent<Sim> tierTechComponent = entity.GetComponent<TierTechComponent<Sim>>(TierTechComponent<Sim>.ComponentID);
                if (tierTechComponent != null)
                {
                    ExtractorManager.Save(tierTechComponent, ref tierTechSaveData);
                    // The tier level is stored separately from the extractor data. The load path
                    // compares it with the level left after the extractor load to decide whether
                    // tiers still need to be applied.
                    tierTechSaveData.TierLevel = tierTechComponent.CurrentTier.TierLevel;
                }

                commanderSaveData.EntityDataList.Add(new EntitySaveData
                {
                    SelfEntity = entity,
                    BlueprintID = entityBlueprint != null ? entityBlueprint.ID : Suid.Empty,
                    EntityInventoryData = inventorySaveDataList,
                    LocationData = locationSaveData,
                    SaveID = saveID,
                    TierTechData = tierTechSaveData
                });
                // SaveIDList mirrors EntityDataList one-to-one. On load it is the membership test
                // that decides whether a live entity is kept or despawned.
                commanderSaveData.SaveIDList.Add(saveID);
            }

            return commanderSaveData;
        }

        private void RestoreCommanderData(CommanderSaveData commanderData, Entity<Sim> commanderEntity, List<Entity<Sim>> entityList)
        {
            if (commanderEntity == Entity<Sim>.None)
            {
                return;
            }

            // Maps a save id to the live entity owned by this commander that carries it. Saved
            // entries whose id is found here update that entity in place instead of spawning a new
            // one; the first entity with a given id wins.
            Dictionary<int, Entity<Sim>> entityQueryDataInitDictionary = new Dictionary<int, Entity<Sim>>();
            foreach (Entity<Sim> entity in entityList)
            {
                if (!CommanderOwnershipHelper<Sim>.EntityIsOwnedByCommander(entity, commanderEntity))
                {
                    continue;
                }

                SaveLoadComponent saveComponent = entity.GetComponent<SaveLoadComponent>(SaveLoadComponent.ComponentID);
                if (saveComponent != null
                    && saveComponent.SaveID != 0
                    && !entityQueryDataInitDictionary.ContainsKey(saveComponent.SaveID))
                {
                    // Have entity data for this entity
                    if (commanderData.SaveIDList.Contains(saveComponent.SaveID))
                    {
                        entityQueryDataInitDictionary.Add(saveComponent.SaveID, entity);
                    }
                    else
                    {
                        // Does not have data for this entity, destroy it
                        if (IsEntityValidToDespawn(entity, commanderEntity))
                        {
                            // An owned entity whose id is not in the saved list is despawned,
                            // unless IsEntityValidToDespawn refuses. Entities with weapon
                            // blueprints and commanders are always left in place.
                            RemoveEntityAction.Execute(entity, DespawnMethod.Despawn, mEntityProcess);
                        }
                    }
                }
                else
                {
                    Log.Error(Log.Channel.Save, "Save id is 0 or null, please check, entity: {0}", entity.ToString());
                }
            }

            // inventory
            Store<Sim> store = commanderEntity.GetComponent<Store<Sim>>(Store<Sim>.ComponentID);
            if (store != null && store.InventoryManager.Inventories != null && commanderData.CommanderInventoryData != null)
            {
                foreach (SortedCollection<InventoryAttributes, Inventory>.Pair pair in store.InventoryManager.Inventories)
                {
                    // The population inventory is never overwritten from the save.
                    if (pair.Key.ID == mCheckpointLookupAttributes.PopulationInventory.ReferenceID)
                    {
                        continue;
                    }

                    string inventoryKey = pair.Key.ID.ToString();
                    InventorySaveData inventorySaveData = new InventorySaveData();
                    if (commanderData.CommanderInventoryData.TryGetValue(inventoryKey, out inventorySaveData))
                    {
                        Inventory inventory = pair.Value;
                        ExtractorManager.Load(ref inventory, inventorySaveData);

                        // A zero-amount Add transaction is recorded on each restored commander
                        // inventory after the load, so the loaded amount itself is left unchanged.
                        Transaction<Sim> currTransaction = new Transaction<Sim>(pair.Key, Real.Zero, TransactionOperator.Add, commanderEntity, commanderEntity);
                        StoreHelper<Sim>.AddTransactionToInventory(commanderEntity, currTransaction);
                    }
                }
            }

            // tech
            List<Suid> techIDList = GetCommanderTechList();
            foreach (Suid techId in commanderData.TechIDList)
            {
                if (techIDList.Contains(techId))
                {
                    TechAttributes techAttributes = mAttributeDB.GetObject<TechAttributes>(techId);
                    if (techAttributes != null)
                    {
                        mEntityProcess.Post(ModifyTechEvent<Sim>.GetEvent(commanderEntity, techAttributes, ModificationOperation.Add));
                    }
                }
            }

            // entities
            foreach (EntitySaveData entityData in commanderData.EntityDataList)
            {
                EntitySaveData entityDataLocal = entityData;
                Entity<Sim> newEntity;
                // A saved id of 0 only matches a live entity if one were mapped under 0, and the
                // dictionary above never admits 0, so such entries always take the spawn path.
                if (entityQueryDataInitDictionary.ContainsKey(entityDataLocal.SaveID))
                {
                    newEntity = entityQueryDataInitDictionary[entityDataLocal.SaveID];
                }
                else
                {
                    // Spawn an entity of the specified blueprint.
                    EntityBlueprint newEntityBlueprint = mAttributeDB.GetObject<EntityBlueprint>(entityDataLocal.BlueprintID);
                    // An unknown blueprint, including Suid.Empty, leaves newEntity as None, and
                    // the entry is skipped.
                    if (newEntityBlueprint != null)
                    {
                        Target<Sim> spawnTarget = Target<Sim>.Create(entityDataLocal.LocationData.Position);
                        // A freshly spawned entity still goes through the inventory, location and
                        // tier restore below, just like a reused one.
                        newEntity = SpawnEntity(commanderEntity, spawnTarget, newEntityBlueprint, entityDataLocal.LocationData.Orientation);
                    }
                    else
                    {
                        newEntity = Entity<Sim>.None;
                    }
                }

                // Entity successfully spawned.  Update its data.
                if (newEntity != Entity<Sim>.None)
                {
                    // inventory
                    store = newEntity.GetComponent<Store<Sim>>(Store<Sim>.ComponentID);
                    if (store != null && store.InventoryManager.Inventories != null && entityDataLocal.EntityInventoryData != null)
                    {
                        foreach (SortedCollection<InventoryAttributes, Inventory>.Pair pair in store.InventoryManager.Inventories)
                        {
                            // Only inventories named in the checkpoint service's
                            // UnitInventoryIDList are restored for units. Besides loading the
                            // inventory object, a SetInventoryValueEvent with the saved
                            // CurrentValue is posted.
                            if (mCheckpointSaveService.UnitInventoryIDList.Contains(pair.Key.ID))
                            {
                                string inventoryKey = pair.Key.ID.ToString();
                                InventorySaveData inventorySaveData = new InventorySaveData();
                                if (entityDataLocal.EntityInventoryData.TryGetValue(inventoryKey, out inventorySaveData))
                                {
                                    Inventory inventory = pair.Value;
                                    ExtractorManager.Load(ref inventory, inventorySaveData);

                                    mEntityProcess.Post(SetInventoryValueEvent.GetEvent(newEntity, pair.Key, inventorySaveData.CurrentValue));
                                }
                            }
                        }
                    }

                    // location and orientation
                    PositionComponent newPositionComponent = newEntity.GetComponent<PositionComponent>(PositionComponent.ComponentID);
                    if (newPositionComponent != null)
                    {
                        ExtractorManager.Load(ref newPositionComponent, entityDataLocal.LocationData);

                        // The component load alone does not place the unit in the world. This
                        // repositions it on the height grid, but only if it is a mover, so static
                        // structures rely on the component load alone.
                        MoveToTarget(newEntity, Target<Sim>.Create(entityDataLocal.LocationData.Position));
                    }

                    OrientationComponent orientationComponent = newEntity.GetComponent<OrientationComponent>(OrientationComponent.ComponentID);
                    if (orientationComponent != null)
                    {
                        ExtractorManager.Load(ref orientationComponent, entityDataLocal.LocationData);
                    }

                    // only for level up
                    TierTechComponent<Sim> tierTechComponent = newEntity.GetComponent<TierTechComponent<Sim>>(TierTechComponent<Sim>.ComponentID);
                    if (tierTechComponent != null)
                    {
                        ExtractorManager.Load(ref tierTechComponent, entityDataLocal.TierTechData);

                        // If the extractor load already reached the saved tier level, nothing more
                        // happens. Otherwise every tier up to and including the saved level is
                        // applied in list order, at no cost, and each one posts its tech add and
                        // tier-updated events. For example, with tiers 1, 2, 3 and a saved level
                        // of 2, tiers 1 and 2 are applied and the loop stops at 3. The early break
                        // relies on Tiers being in ascending TierLevel order.
                        if (tierTechComponent.CurrentTier.TierLevel != entityDataLocal.TierTechData.TierLevel)
                        {
                            // level up, but we don't have pay
                            foreach (TierTech tierData in tierTechComponent.TierAttributes.Tiers)
                            {
                                if (tierData.TierLevel > entityDataLocal.TierTechData.TierLevel)
                                {
                                    break;
                                }

                                tierTechComponent.CurrentTier = tierData;

                                // tech
                                mEntityProcess.Post(ModifyTechEvent<Sim>.GetEvent(newEntity, tierData.Tech, ModificationOperation.Add));
                                mEntityProcess.Post(TierTechUpdatedEvent.GetEvent(newEntity, tierData.TierLevel, tierTechComponent.IsUpgrading));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects every live, non-commander entity that has a SaveLoadComponent. Both saving and
        /// loading use this as their entity source.
        /// </summary>
        private List<Entity<Sim>> GetAllAliveEntities()
        {
            EntityQuery<Sim> query = mEntityProcess.EntitySystem
                .QueryAlive()
                .Has(SaveLoadComponent.ComponentID)
                .HasNot(Commander<Sim>.ComponentID);
            List<Entity<Sim>> entityList = new List<Entity<Sim>>();
            foreach (Entity<Sim> entity in query)
            {
                // A projectile is made from a blueprint that carries ProjectileAttributes.
                if (entity.GetComponent<EntityInitializationComponent<Sim>>()?.Blueprint?.ContainsType<ProjectileAttributes>() == true)
                {
                    continue;
                }

                entityList.Add(entity);
            }

            return entityList;
        }

        /// <summary>
        /// Determines if the entity meets all conditions necessary to allow it to be despawned.
        /// </summary>
        private bool IsEntityValidToDespawn(Entity<Sim> entity, Entity<Sim> commander)
        {
            // Invalid entities, commanders, entities with weapon blueprints and entities not owned
            // by the given commander are all rejected; only what passes every check may be
            // despawned.
            if (!entity.IsValid)
            {
                return false;
            }

            // An entity with a weapon is one whose blueprint carries WeaponAttributes.
            if (entity.HasComponent(Commander<Sim>.ComponentID) || entity.GetComponent<EntityInitializationComponent<Sim>>()?.Blueprint?.ContainsType<WeaponAttributes>() == true)
            {
                return false;
            }

            if (!CommanderOwnershipHelper<Sim>.EntityIsOwnedByCommander(entity, commander))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Spawns one completed entity of the blueprint at the target, in world space with zero
        /// offset and the saved orientation, with an unbound lifetime. It returns the first spawned
        /// entity, or None if the blueprint is null or nothing spawned.
        /// </summary>
        private Entity<Sim> SpawnEntity(Entity<Sim> owningEntity, Target<Sim> spawnTarget, EntityBlueprint blueprintToSpawn, Orientation2 orientation)
        {
            if (blueprintToSpawn == null)
            {
                return Entity<Sim>.None;
            }

            EntityMakerPayload<SimCreationPayload> payload = new EntityMakerPayload<SimCreationPayload>
            {
                Blueprint = blueprintToSpawn,
                LifetimeStage = EntityLifetimeStage.Completed,
                CreationPayload = new SimCreationPayload
                {
                    HasPosition = true,
                    HasOrientation = true,
                    Orientation = orientation
                }
            };

            SpawnPlacement spawnPlacement = new SpawnPlacement
            {
                Offset = Vector3.Zero,
                CoordinateSpace = SpawnedEntitiesCoordinateSpace.World,
                SpawnedEntityRotation = Real.Zero
            };

            mSpawnPayload[0] = payload;
            mSpawnPlacements[0] = spawnPlacement;
            // The shared spawn state is reset before each call so that a result from the previous
            // spawn cannot be returned.
            mSpawnState.EntitiesHaveSpawned = false;
            mSpawnState.SpawnedEntities.Clear();

            SpawnEntitiesAction.Execute(owningEntity, spawnTarget, mSpawnPayload, mSpawnPlacements, SpawnedEntitiesLifetime.Unbound,
                                        mEntityProcess, mRTSGameMap, mSpawnState, false, Orientation2.LocalForward, false);

            return mSpawnState.SpawnedEntities.Count > 0 ? mSpawnState.SpawnedEntities[0] : Entity<Sim>.None;
        }

        /// <summary>
        /// Builds a de-duplicated list of tech ids from
        /// CheckpointLookupAttributes.CommanderSaveTech; it is empty when those attributes are not
        /// bound.
        /// </summary>
        private List<Suid> GetCommanderTechList()
        {
            List<Suid> techIDList = new List<Suid>();
            if (mCheckpointLookupAttributes != null)
            {
                foreach (Reference<TechAttributes> reference in mCheckpointLookupAttributes.CommanderSaveTech)
                {
                    if (!techIDList.Contains(reference.ReferenceID))
                    {
                        techIDList.Add(reference.ReferenceID);
                    }
                }
            }

            return techIDList;
        }

        /// <summary>
        /// Builds a map from entity save id to commander save id, with the first commander listing
        /// an id winning. Each live entity whose mapped commander exists in commanderDic, and does
        /// not already own it, is moved to that commander.
        /// </summary>
        private void RestoreTheEntitiesCommander(List<Entity<Sim>> entityList, Dictionary<int, Entity<Sim>> commanderDic, List<CommanderSaveData> commandersData)
        {
            Dictionary<int, int> entityOwnershipKeyValues = new Dictionary<int, int>();
            foreach (CommanderSaveData commanderData in commandersData)
            {
                foreach (EntitySaveData entitySaveData in commanderData.EntityDataList)
                {
                    if (!entityOwnershipKeyValues.ContainsKey(entitySaveData.SaveID))
                    {
                        entityOwnershipKeyValues.Add(entitySaveData.SaveID, commanderData.CommanderSaveID);
                    }
                }
            }

            foreach (Entity<Sim> entity in entityList)
            {
                SaveLoadComponent saveComponent = entity.GetComponent<SaveLoadComponent>(SaveLoadComponent.ComponentID);
                if (saveComponent != null
                    && entityOwnershipKeyValues.TryGetValue(saveComponent.SaveID, out var commanderId)
                    && commanderDic.TryGetValue(commanderId, out var newCommander)
                    && !CommanderOwnershipHelper<Sim>.EntityIsOwnedByCommander(entity, newCommander))
                {
                    SetCommanderOwnership(entity, newCommander);
                }
            }
        }

        /// <summary>
        /// The change is ignored unless the target is a valid entity that carries a commander
        /// component.
        /// </summary>
        private void SetCommanderOwnership(Entity<Sim> entity, Entity<Sim> newCommander)
        {
            if (!newCommander.IsValid || !newCommander.HasComponent(Commander<Sim>.ComponentID))
            {
                return;
            }

            CommanderOwnershipHelper<Sim>.ChangeCommanderOwnership(entity, newCommander, mEntityProcess);
        }

        /// <summary>
        /// Dead entities and entities without a Mover3DComponent are left where the component load
        /// put them. Movers are placed on the height grid at the validated 2D target position.
        /// </summary>
        private void MoveToTarget(Entity<Sim> entityToMove, Target<Sim> destination)
        {
            if (EntityLifetimeHelper.IsEntityDead<Sim>(entityToMove))
            {
                return;
            }

            if (!entityToMove.HasComponent(Mover3DComponent.ComponentID))
            {
                return;
            }

            SimTransformHelper.SetEntityPosition(entityToMove, destination.GetValidatedTargetPosition2(), mHeightGridLayer, mGridRect, mEntityProcess);
        }

        #endregion Methods

        #region Event

        /// <summary>
        /// mIsCampaignMode is read here. The CheckpointSaveService binding therefore has to happen
        /// before initialization for its mode to apply; otherwise the default of true registers
        /// every handler.
        /// </summary>
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEntityProcess = entityProcess;
            mSaveIdList = new List<int>();
            // Registers the pooled SaveLoadComponent id with this entity system;
            // AddSaveLoadComponent and the queries depend on it.
            PooledComponentBase<Sim, SaveLoadComponent>.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);

            if (mIsCampaignMode)
            {
                mEntityProcess.AddHandler<SetCampaignProgressEvent>(OnSetCampaignProgressEvent);
                mEntityProcess.AddHandler<LoadCampaignCheckpointEvent>(OnLoadCampaignCheckpointEvent);
                mEntityProcess.AddHandler<EntityInitializationCompleteEvent<Sim>>(OnEntityInitializationCompleteEvent);
                mEntityProcess.AddHandler<EntityProducedEvent>(OnEntityProducedEvent);
                mEntityProcess.AddHandler<ConstructionFinishedEvent>(OnConstructionFinishedEvent);
            }
        }

        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            PooledComponentBase<Sim, SaveLoadComponent>.ShutdownPooledComponentID();
            // Clears the session's unit ids, so ids handed out after a restart start from an empty
            // list.
            mSaveIdList = null;

            if (mIsCampaignMode)
            {
                mEntityProcess.RemoveHandler<SetCampaignProgressEvent>(OnSetCampaignProgressEvent);
                mEntityProcess.RemoveHandler<LoadCampaignCheckpointEvent>(OnLoadCampaignCheckpointEvent);
                mEntityProcess.RemoveHandler<EntityInitializationCompleteEvent<Sim>>(OnEntityInitializationCompleteEvent);
                mEntityProcess.RemoveHandler<EntityProducedEvent>(OnEntityProducedEvent);
                mEntityProcess.RemoveHandler<ConstructionFinishedEvent>(OnConstructionFinishedEvent);
            }

            mEntityProcess = null;
        }

        void IUse<CheckpointSaveService>.Bind(CheckpointSaveService service)
        {
            mCheckpointSaveService = service;
            // The campaign flag is copied from the service at bind time and is not read again
            // afterwards.
            mIsCampaignMode = mCheckpointSaveService.IsCampaignMode;
        }

        void IUse<CheckpointSaveService>.Unbind(CheckpointSaveService service)
        {
            mCheckpointSaveService = null;
        }

        void IUse<RTSGameMap>.Bind(RTSGameMap service)
        {
            mRTSGameMap = service;
            mGridRect = service.GridRect;
            // The grid rect and height layer are cached here for MoveToTarget, and the map for
            // SpawnEntity.
            mHeightGridLayer = service.GetLayer<HeightGridLayer>();
        }

        void IUse<RTSGameMap>.Unbind(RTSGameMap service)
        {
            mRTSGameMap = null;
            mGridRect = null;
            mHeightGridLayer = null;
        }

        void IUse<IAttributeDatabase>.Bind(IAttributeDatabase service)
        {
            mAttributeDB = service;
            // Caches the single CheckpointLookupAttributes record. It supplies the population
            // inventory that restore skips and the list of commander techs that restore allows.
            mCheckpointLookupAttributes = mAttributeDB.GetAll<CheckpointLookupAttributes>(false).Single();
        }

        void IUse<IAttributeDatabase>.Unbind(IAttributeDatabase service)
        {
            mAttributeDB = null;
            mCheckpointLookupAttributes = null;
        }

        #endregion Event
    }
}

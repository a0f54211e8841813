using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Grid;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pathfinding;
using Carbon.Core.Services;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The simulation's requirement validator: a handler per requirement kind, beside the
    /// And/Or/Not/None composites of the base, each reading the state this version keeps on its
    /// entities and commanders (tags, inventories, blueprint, mode, lifetime stage, being alive,
    /// diplomacy, power grids, spot states and sight, tech trees, factions, registries, status
    /// effects, weapons, hosts, adjacency, timers, ability orders and states, AI groups, Lua
    /// requirement scripts). A kind with no handler here counts as satisfied (see
    /// RequirementValidator). The services some handlers read (the sight checker, the map, the
    /// event broadcaster, the entity process) are bound when the simulation's context sets the
    /// validator up as one of its subsystems.
    /// </summary>
    public sealed partial class SimRequirementValidator : RequirementValidator<Sim>,
        IUse<SightChecker>,
        IUse<RTSGameMap>,
        IUse<IEventBroadcaster>,
        IUse<EntityProcess<Sim, SimCreationPayload>>,
        IUse<EntityProximityService>
    {
        /// <summary>
        /// Static scratch collections are shared by every validator instance, so each use clears or
        /// refills them before reading and no result may be held across calls.
        /// </summary>
        private static readonly int kExpectedAlliedCommanderCollectionSize;
        private static readonly Collection<Entity<Sim>> sAlliedCommanderCollectionScratchpad;

        /// <summary>
        /// The proximity check refills this collection on each call; its contents are only valid
        /// until the next call.
        /// </summary>
        private static readonly int kExpectedEntityCollectionSize;
        private static readonly Collection<Entity<Sim>> sEntityCollectionScratchpad;

        /// <summary>
        /// Count of requirement kinds this validator handles.
        /// </summary>
        private const int kSupportedRequirementCount = 20;

        private SightChecker mSightChecker;
        private PathfindingGridLayer mPathfindingGridLayer;
        private GridRect mGridRect;
        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        private EntityProximityService mEntityProximityService;
        private readonly GameAttributes mGameAttributes;
        private IEventBroadcaster mEventBroadcaster;
        private readonly ScopeBasedProfiler<SimProfilerCategory> mProfiler;
        private readonly ReporterService mReporterService;

        /// <summary>
        /// Every Satisfies method passes its final result to RecordResult before returning, except
        /// where noted, so the recorded result matches the returned one.
        /// </summary>
        private static readonly Action<bool> sRecordResult;
        /// <summary>
        /// Static field holding the last script result; it is overwritten on every script
        /// requirement call and is not safe to share across concurrent validators.
        /// </summary>
        private static bool sScriptRequirementResult;

        /// <summary>
        /// The scratch collections are made once for every validator, and the script promise's
        /// callback writes the script's answer where the script requirement reads it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static SimRequirementValidator()
        {
            kExpectedAlliedCommanderCollectionSize = 3;
            sAlliedCommanderCollectionScratchpad = new Collection<Entity<Sim>>(kExpectedAlliedCommanderCollectionSize);
            kExpectedEntityCollectionSize = 16;
            sEntityCollectionScratchpad = new Collection<Entity<Sim>>(kExpectedEntityCollectionSize);
            sRecordResult = result => sScriptRequirementResult = result;
        }

        /// <summary>
        /// Where the AI's group events go: the simulation's event system, once it is given.
        /// </summary>
        public IEventBroadcaster EventSender { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Posts the event through the simulation's event system (dropped before one is given).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendEvent(EventBase ev)
        {
            EventSender?.Post(ev);
        }

        /// <summary>
        /// Posts the event; an event system must have been given.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AssertSend(EventBase ev)
        {
            Assert.IsTrue(EventSender != null, "The requirement validator has no event system to send through.");
            EventSender.Post(ev);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SimRequirementValidator()
        {
            SupportedRequirements.Add(typeof(PowerGridRequirement), SatisfiesPowerGridRequirement);
            SupportedRequirements.Add(typeof(TagRequirement), SatisfiesTagRequirement<Sim>);
            SupportedRequirements.Add(typeof(InventoryRequirement), SatisfiesInventoryRequirement<Sim>);
            SupportedRequirements.Add(typeof(EntityBlueprintRequirement), SatisfiesEntityBlueprintRequirement);
            SupportedRequirements.Add(typeof(EntityModeRequirement), SatisfiesEntityModeRequirement<Sim, EntityModeComponent>);
            SupportedRequirements.Add(typeof(EntityLifetimeStageRequirement), SatisfiesEntityLifetimeStageRequirement<Sim>);
            SupportedRequirements.Add(typeof(SpotStateRequirement), SatisfiesSpotStateRequirement<Sim, FogOfWarComponent>);
            SupportedRequirements.Add(typeof(EntityAliveRequirement), SatisfiesEntityAliveRequirement<Sim>);
            SupportedRequirements.Add(typeof(EntityDiplomacyStateRequirement), SatisfiesEntityDiplomacyStateRequirement<Sim>);
            SupportedRequirements.Add(typeof(TechCountRequirement), SatisfiesTechCountRequirement<Sim>);
            SupportedRequirements.Add(typeof(EntityCommanderOwnerFactionRequirement), SatisfiesCommanderOwnerFactionRequirement<Sim>);
            SupportedRequirements.Add(typeof(RegisterCapacityRequirement), SatisfiesRegisterCapacityRequirement<Sim>);
            SupportedRequirements.Add(typeof(StatusEffectRequirement), SatisfiesStatusEffectRequirement<Sim>);
            SupportedRequirements.Add(typeof(EntityCanHarvestNodeTypeRequirement), SatisfiesEntityCanHarvestNodeTypeRequirement<Sim, HarvesterSimComponent>);
            SupportedRequirements.Add(typeof(EntityHasCargoToReturnRequirement), SatisfiesEntityHasCargoToReturnRequirement<Sim, HarvesterSimComponent>);
            SupportedRequirements.Add(typeof(EntityHasWeaponRequirement), SatisfiesEntityHasWeaponRequirement<Sim>);
            SupportedRequirements.Add(typeof(CanLoadTargetRequirement), SatisfiesCanLoadTargetRequirement<Sim, HostComponent>);
            SupportedRequirements.Add(typeof(CanBeLoadedByTargetRequirement), SatisfiesCanBeLoadedByTargetRequirement<Sim, HostComponent>);
            SupportedRequirements.Add(typeof(CanUnloadTargetRequirement), SatisfiesCanUnloadTargetRequirement);
            SupportedRequirements.Add(typeof(InVisionRequirement), SatisfiesInVisionRequirement);
            SupportedRequirements.Add(typeof(ScriptRequirement), SatisfiesScriptRequirement);
            SupportedRequirements.Add(typeof(AdjacencyRequirement), SatisfiesAdjacencyRequirement);
            SupportedRequirements.Add(typeof(EntityStatusRequirement), SatisfiesStatusRequirement);
            SupportedRequirements.Add(typeof(EntitiesWithinProximityRequirement), SatisfiesEntitiesWithinProximityRequirement);
            SupportedRequirements.Add(typeof(AbilityOrderRequirement), SatisfiesAbilityOrderRequirement);
            SupportedRequirements.Add(typeof(AbilityStateRequirement), SatisfiesAbilityStateRequirement);
            SupportedRequirements.Add(typeof(AIGroupStatusRequirement), SatisfiesAIGroupStatusRequirement);
            SupportedRequirements.Add(typeof(AIGroupMemberSpreadRequirement), SatisfiesAIGroupMemberSpreadRequirement);
            SupportedRequirements.Add(typeof(AICommanderTechCountRequirement), SatisfiesAICommanderTechCountRequirement);
            SupportedRequirements.Add(typeof(EntityIsExecutingAbilityOrderRequirement), SatisfiesEntityIsExecutingAbilityOrderRequirement);
        }

        /// <summary>
        /// Whether a resource node suits a harvester: the node meets the resource requirements the
        /// harvester looks for nodes with (kept in its movement component's target finder), checked
        /// for the harvester. A harvester that asks for none takes any node there is.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckListsSupport(Entity<Sim> harvester, Entity<Sim> resourceNode)
        {
            if (!resourceNode.IsValid)
            {
                return false;
            }

            RequirementBase requirement = harvester.GetComponent<HarvesterMovementComponent>()?.HarvesterTargetFinderAttributesInstance.ResourceRequirements;
            return requirement == null || CheckRequirementsSatisfied(new RequirementContext<Sim>(resourceNode, harvester), requirement);
        }

        /// <summary>
        /// Resolves which entity a relative requirement refers to: the relation description is
        /// walked from the subject; a walk that finds nothing gives null, so the check fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Entity<Sim> FindRelativeEntity(Entity<Sim> subject, RequirementBase requirementData)
        {
            Entity<Sim> relativeEntity;
            return EntityRelationHelper<Sim>.TryFindRelativeEntity(subject, requirementData.RelativeEntity, out relativeEntity) ? relativeEntity : null;
        }

        /// <summary>
        /// Power grid states: the owner's position is where the subject stands, the target's the
        /// context's position (where the subject stands when the context has none). A position is
        /// inside when a cell of the contextual commander's power grid, or of a friend's, powers
        /// its cell (the subject's commander when the context names none).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SatisfiesPowerGridRequirement(
            RequirementValidator<Sim> validator,
            RequirementContext<Sim> context,
            RequirementBase requirementData)
        {
            PowerGridRequirement typedRequirement = (PowerGridRequirement)requirementData;
            bool checkTargetPosition = typedRequirement.PowerGridRequirementType == PowerGridRequirementType.TargetPositionInside
                                       || typedRequirement.PowerGridRequirementType == PowerGridRequirementType.TargetPositionOutside;
            bool hasPosition = TryGetSubjectPosition(context, checkTargetPosition, out Vector2 position);

            Entity<Sim> commander = context.SubjectCommander.IsValid ? context.SubjectCommander : GetCommander(context.SubjectEntity);
            sAlliedCommanderCollectionScratchpad.Clear();
            if (commander.IsValid)
            {
                sAlliedCommanderCollectionScratchpad.Add(commander);
                CommanderRelationHelper.GetCommandersWithDiplomacyStateForCommander(commander, sAlliedCommanderCollectionScratchpad, DiplomacyState.Friendly);
            }

            bool isInside = hasPosition && mGridRect.Contains(position)
                            && PowerGridHelper.IsCellInsidePowerGrid(mGridRect.WorldPositionToCell(position), sAlliedCommanderCollectionScratchpad);

            // The inside types need the position inside, the outside types outside (off the map
            // counts as outside).
            bool result = PowerGridHelper.ShouldCheckInsidePowerGrid(typedRequirement.PowerGridRequirementType) ? isInside : !isInside;

            RecordResult(validator, requirementData, context.SubjectEntity, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesEntityModeRequirement<TEntity, TComponent>(
            RequirementValidator<TEntity> validator,
            RequirementContext<TEntity> context,
            RequirementBase requirementData)
            where TEntity : EntityType
            where TComponent : EntityModeComponentBase<TEntity, TComponent>, new()
        {
            EntityModeRequirement typedRequirement = (EntityModeRequirement)requirementData;
            // A subject without a mode component is in no mode.
            TComponent entityModeComponent = context.SubjectEntity == null ? null : context.SubjectEntity.GetComponent<TComponent>();

            bool result = entityModeComponent != null && typedRequirement.Mode == entityModeComponent.EntityMode;
            
            RecordResult(validator, requirementData, context.SubjectEntity, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesEntityLifetimeStageRequirement<TEntity>(
            RequirementValidator<TEntity> validator,
            RequirementContext<TEntity> context,
            RequirementBase requirementData)
            where TEntity : EntityType
        {
            EntityLifetimeStageRequirement typedRequirement = (EntityLifetimeStageRequirement)requirementData;
            // Entities without a lifetime component never satisfy a stage requirement. The stages
            // are ordered, so the current one is compared with the required one by the
            // requirement's operation.
            EntityInitializationComponent<TEntity> entityLifetime = context.SubjectEntity == null ? null : context.SubjectEntity.GetComponent<EntityInitializationComponent<TEntity>>();

            bool result = entityLifetime != null && DoesMeetOperationType((int)entityLifetime.CurrentLifetimeStage, (int)typedRequirement.LifetimeStage, typedRequirement.Operation);
            
            RecordResult(validator, requirementData, context.SubjectEntity, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesSpotStateRequirement<TEntity, TFogOfWarComponent>(
            RequirementValidator<TEntity> validator,
            RequirementContext<TEntity> context,
            RequirementBase requirementData)
            where TEntity : EntityType
            where TFogOfWarComponent : FogOfWarComponentBase<TEntity, TFogOfWarComponent>, new()
        {
            SpotStateRequirement typedRequirement = (SpotStateRequirement)requirementData;
            TFogOfWarComponent fogOfWarComponent = context.SubjectEntity.GetComponent<TFogOfWarComponent>();

            // The subject's spot state towards the contextual commander (hidden while that
            // commander has none for it) is compared with the required one by the operation; the
            // states are ordered Hidden, Revealed, Spotted. A subject without fog of war fails.
            SpotState spotState = fogOfWarComponent != null && fogOfWarComponent.HasCurrentSpotStateForCommander(context.SubjectCommander)
                ? fogOfWarComponent.GetCurrentSpotStateForCommander(context.SubjectCommander)
                : SpotState.Hidden;
            bool result = fogOfWarComponent != null && DoesMeetOperationType((int)spotState, (int)typedRequirement.State, typedRequirement.Operation);
            
            RecordResult(validator, requirementData, context.SubjectEntity, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesEntityAliveRequirement<TEntity>(
            RequirementValidator<TEntity> validator,
            RequirementContext<TEntity> context,
            RequirementBase requirementData)
            where TEntity : EntityType
        {
            bool result = context.SubjectEntity.IsAlive;
            
            RecordResult(validator, requirementData, context.SubjectEntity, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesEntityDiplomacyStateRequirement<TEntity>(
            RequirementValidator<TEntity> validator,
            RequirementContext<TEntity> context,
            RequirementBase requirementData)
            where TEntity : EntityType
        {
            EntityDiplomacyStateRequirement typedRequirement = (EntityDiplomacyStateRequirement)requirementData;
            // The relation of the contextual commander towards the subject's commander must share a
            // flag with the required states (flags: Friendly, Neutral, Hostile, Self).
            DiplomacyState diplomacyState = CommanderRelationHelper.GetDiplomacyState(context.SubjectCommander, context.SubjectEntity);
            bool result = (diplomacyState & typedRequirement.RequiredDiplomacyState) != 0;

            RecordResult(validator, requirementData, context.SubjectEntity, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesTechCountRequirement<TEntity>(
            RequirementValidator<TEntity> validator,
            RequirementContext<TEntity> context,
            RequirementBase requirementData)
            where TEntity : EntityType
        {
            TechCountRequirement typedRequirement = (TechCountRequirement)requirementData;
            TechTreeComponent<TEntity> techTree = context.SubjectEntity.GetComponent<TechTreeComponent<TEntity>>();

            // A missing tech count rule means the entity must have no techs at all.
            bool result = typedRequirement.TechToCheckCollection == null
                ? GetTechCount(techTree) == 0
                : MeetsTechCounts(techTree, typedRequirement.TechToCheckCollection);
            
            RecordResult(validator, requirementData, context.SubjectEntity, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesCommanderOwnerFactionRequirement<TEntity>(
            RequirementValidator<TEntity> validator,
            RequirementContext<TEntity> context,
            RequirementBase requirementData)
            where TEntity : EntityType
        {
            EntityCommanderOwnerFactionRequirement typedRequirement = (EntityCommanderOwnerFactionRequirement)requirementData;
            // The faction is the one of the commander that owns the subject (the subject itself
            // when it is a commander); an entity no commander owns has none.
            Commander<TEntity> commander = GetCommander(context.SubjectEntity).GetComponent<Commander<TEntity>>();
            bool result = commander != null && commander.Attributes != null && commander.Attributes.Faction != null
                && commander.Attributes.Faction.Target == typedRequirement.Faction.Target;

            RecordResult(validator, requirementData, context.SubjectEntity, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesInventoryRequirement<TEntityType>(
            RequirementValidator<TEntityType> validator,
            RequirementContext<TEntityType> context,
            RequirementBase requirementData)
            where TEntityType : EntityType
        {
            InventoryRequirement typedRequirement = (InventoryRequirement)requirementData;

            // The subject's inventory of the given kind is compared with Value: its amount, or its
            // fill in percent of its cap. A subject without that inventory has nothing to measure
            // and fails.
            Inventory owningInventory = context.SubjectEntity == null ? null : StoreHelper<TEntityType>.GetInventoryForEntity(context.SubjectEntity, typedRequirement.Inventory.Target);
            bool result = false;
            if (owningInventory != null)
            {
                Real amount = typedRequirement.ValueMode == InventoryRequirement.ValueType.PercentageOfMaximum
                    ? owningInventory.PercentFull * 100
                    : owningInventory.CurrentAmount;
                result = DoesMeetOperationType(amount, typedRequirement.Value, typedRequirement.ComparisonMode);
            }

            RecordResult(validator, requirementData, context.SubjectEntity, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesRegisterCapacityRequirement<TEntity>(
            RequirementValidator<TEntity> validator,
            RequirementContext<TEntity> context,
            RequirementBase requirementData)
            where TEntity : EntityType
        {
            RegisterCapacityRequirement typedRequirement = (RegisterCapacityRequirement)requirementData;
            EntityRegistryKeyAttributes registryKey = typedRequirement.Registry != null ? typedRequirement.Registry.Target : null;

            // The subject's registry of the key: its registered count and capacity. A subject whose
            // registry collection is not made yet (it is made on first use) has registered none
            // in the registries its blueprint lists; a subject without that registry has neither
            // space nor entities.
            EntityRegistryAttributes registryAttributes = null;
            int registeredCount = 0;
            EntityRegistryCollection<TEntity> registryCollection = context.SubjectEntity.GetComponent<EntityRegistryCollection<TEntity>>();
            if (registryCollection != null)
            {
                if (registryKey != null && registryCollection.Registries.TryGetValue(registryKey, out EntityRegistry<TEntity> registry))
                {
                    registryAttributes = registry.Attributes;
                    registeredCount = registry.RegisteredEntities.Count;
                }
            }
            else
            {
                EntityInitializationComponent<TEntity> initialization = context.SubjectEntity.GetComponent<EntityInitializationComponent<TEntity>>();
                EntityRegistryCollectionAttributes collectionAttributes = initialization != null && initialization.Blueprint != null
                    ? initialization.Blueprint.FindElement<EntityRegistryCollectionAttributes>()
                    : null;
                if (collectionAttributes != null && collectionAttributes.EntityRegistries != null)
                {
                    foreach (EntityRegistryAttributes registryEntry in collectionAttributes.EntityRegistries)
                    {
                        if (registryEntry.Key != null && registryEntry.Key.Target == registryKey)
                        {
                            registryAttributes = registryEntry;
                        }
                    }
                }
            }

            // The requirement type selects which state of the registry is required: room below its
            // capacity, or at least one registered entity.
            bool result = registryAttributes != null
                && (typedRequirement.RequirementType == RegisterCapacityRequirementType.HasSpace ? registeredCount < registryAttributes.Capacity : registeredCount > 0);
            
            RecordResult(validator, requirementData, context.SubjectEntity, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesTagRequirement<TEntity>(
            RequirementValidator<TEntity> validator,
            RequirementContext<TEntity> context,
            RequirementBase requirementData)
            where TEntity : EntityType
        {
            TagRequirement typedRequirement = (TagRequirement)requirementData;
            TagsComponent<TEntity> tagComponent = context.SubjectEntity == null ? null : context.SubjectEntity.GetComponent<TagsComponent<TEntity>>();

            // Every filter must hold: a Required tag must be on the subject, an Excluded one must
            // not. A subject without tags has none of them.
            bool result = true;
            if (typedRequirement.TagsFilter != null)
            {
                foreach (TagFilter filter in typedRequirement.TagsFilter)
                {
                    bool hasTag = tagComponent != null && tagComponent.Contains(filter.Tag.Target);
                    if (hasTag != (filter.FilterState == TagFilterState.Required))
                    {
                        result = false;
                        break;
                    }
                }
            }
            
            RecordResult(validator, requirementData, context.SubjectEntity, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesStatusEffectRequirement<TEntity>(
            RequirementValidator<TEntity> validator,
            RequirementContext<TEntity> context,
            RequirementBase requirementData)
            where TEntity : EntityType
        {
            StatusEffectRequirement typedRequirement = (StatusEffectRequirement)requirementData;
            StatusEffectComponent<TEntity> entityStatusEffect =
                context.SubjectEntity.GetComponent<StatusEffectComponent<TEntity>>();
            StatusEffectStackCollection statusEffects = entityStatusEffect != null ? entityStatusEffect.StatusEffectStackCollection : null;
            StatusEffectAttributes statusEffect = typedRequirement.StatusEffect != null ? typedRequirement.StatusEffect.Target : null;

            // Counts the stacks of the required status effect on the subject (one per commander
            // that applied it); a subject without status effects has none.
            int statusEffectCount = 0;
            if (statusEffects != null)
            {
                for (int i = 0; i < statusEffects.Count; i++)
                {
                    if (statusEffects[i] != null && statusEffects[i].Attributes == statusEffect)
                        statusEffectCount++;
                }
            }

            bool result = DoesMeetOperationType(statusEffectCount, typedRequirement.StackCount, typedRequirement.StackCountOperation);
            
            RecordResult(validator, requirementData, context.SubjectEntity, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesEntityCanHarvestNodeTypeRequirement<TEntity, THarvesterComponent>(
            RequirementValidator<TEntity> validator, 
            RequirementContext<TEntity> context,
            RequirementBase requirementData
            ) where TEntity : EntityType
            where THarvesterComponent : HarvesterComponentBase<TEntity, THarvesterComponent>, new()
        {
            EntityCanHarvestNodeTypeRequirement typedRequirement = (EntityCanHarvestNodeTypeRequirement)requirementData;
            THarvesterComponent harvesterComponent = context.SubjectEntity.GetComponent<THarvesterComponent>();

            // The requirement names no node type, so it is the Any case: it passes if the subject
            // is a harvester that can carry some node type's resource (it has a cargo inventory);
            // a subject that is no harvester yields false.
            bool result = typedRequirement switch
            {
                not null when harvesterComponent != null => harvesterComponent.Attributes?.Inventories != null && harvesterComponent.Attributes.Inventories.Count > 0,
                _ => false
            };

            RecordResult(validator, requirementData, context.SubjectEntity, result);
            return result;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesEntityHasCargoToReturnRequirement<TEntity, THarvesterComponent>(
            RequirementValidator<TEntity> validator, 
            RequirementContext<TEntity> context, 
            RequirementBase requirementData
            ) where TEntity : EntityType
            where THarvesterComponent : HarvesterComponentBase<TEntity, THarvesterComponent>, new()
        {
            THarvesterComponent harvesterComponent = context.SubjectEntity.GetComponent<THarvesterComponent>();
            // The harvested resource's inventory is the harvester's cargo of the type it carries
            // (none while it carries nothing, or for a subject that is no harvester).
            Inventory inventory = harvesterComponent != null && harvesterComponent.CurrentCargoType != InventoryAttributes.None
                ? StoreHelper<TEntity>.GetInventoryForEntity(context.SubjectEntity, harvesterComponent.CurrentCargoType)
                : null;
            // Any load is cargo to return.
            bool result = inventory != null && inventory.CurrentAmount > Real.Zero;
            RecordResult(validator, requirementData, context.SubjectEntity, result);
            return result;
        }

        /// <summary>
        /// This method returns without calling RecordResult, so its outcome is not recorded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesEntityHasWeaponRequirement<TEntity>(
            RequirementValidator<TEntity> validator,
            RequirementContext<TEntity> context,
            RequirementBase requirementData)
            where TEntity : EntityType
        {
            WeaponEntityArray<TEntity> weaponArray = context.SubjectEntity.GetComponent<WeaponEntityArray<TEntity>>();

            // A missing weapon array yields false.
            if (weaponArray == null) 
                return false;

            // Any weapon the subject holds counts, permanent or temporary.
            int containerCount = weaponArray.AllWeapons.Count;
            return containerCount > 0;
        }
        
        /// <summary>
        /// Checks whether the subject can load an occupant: it must be a host, diplomacy with the
        /// contextual commander must allow it, and the host must have a free slot.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesCanLoadTargetRequirement<TEntity, TComponent>(
            RequirementValidator<TEntity> validator,
            RequirementContext<TEntity> context,
            RequirementBase requirementData)
            where TEntity: EntityType
            where TComponent : HostComponentBase<TEntity, TComponent>, new()
        {
            Entity<TEntity> targetingEntity = context.SubjectEntity;
            TComponent hostComponent = targetingEntity.GetComponent<TComponent>();
            // With no host there is nothing to load into, so the result is recorded as false.
            if (hostComponent == null)
            {
                RecordResult(validator, requirementData, context.SubjectEntity, false);
                return false;
            }

            // Allied and neutral always pass; hostile would pass only for public transport, which
            // no host is here.
            bool yieldRelationshipResult = IsNotHostile(context.SubjectCommander, targetingEntity);
            if (!yieldRelationshipResult)
            {
                RecordResult(validator, requirementData, context.SubjectEntity, false);
                return yieldRelationshipResult;
            }

            // Loading also needs at least one vacant slot in the host.
            bool result = 
                HostHelper<TEntity, TComponent>.GetHostSlotsTaken(hostComponent) < hostComponent.Attributes.HostCapacity;
            RecordResult(validator, requirementData, context.SubjectEntity, result);
            return result;
        }
        
        /// <summary>
        /// Like the load check, from the occupant's side: the subject must be able to occupy a
        /// host (it has occupant attributes) and must not be in one already, and diplomacy with the
        /// contextual commander must allow it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesCanBeLoadedByTargetRequirement<TEntity, TComponent>(
            RequirementValidator<TEntity> validator,
            RequirementContext<TEntity> context,
            RequirementBase requirementData)
            where TEntity: EntityType
            where TComponent : HostComponentBase<TEntity, TComponent>, new()
        {
            Entity<TEntity> relationshipEntity = context.SubjectEntity;
            GarrisonOccupantAttributes occupantAttributes = relationshipEntity.IsValid ? relationshipEntity.GetBuffedElement<GarrisonOccupantAttributes, TEntity>() : null;
            if (occupantAttributes == null)
            {
                RecordResult(validator, requirementData, context.SubjectEntity, false);
                return false;
            }

            bool yieldRelationshipResult = IsNotHostile(context.SubjectCommander, relationshipEntity);
            if (!yieldRelationshipResult)
            {
                RecordResult(validator, requirementData, context.SubjectEntity, false);
                return yieldRelationshipResult;
            }

            // An occupant already in a host cannot be loaded again.
            bool result = !relationshipEntity.Has<OccupantComponent<TEntity>>();
            RecordResult(validator, requirementData, context.SubjectEntity, result);
            return result;
        }

        /// <summary>
        /// Instance wrapper that supplies this validator's pathfinding layer and grid.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SatisfiesCanUnloadTargetRequirement(
            RequirementValidator<Sim> validator,
            RequirementContext<Sim> context,
            RequirementBase requirementData)
        {
            return SatisfiesCanUnloadTargetRequirement<Sim, HostComponent>(
                validator,
                context,
                requirementData,
                mPathfindingGridLayer,
                mGridRect);
        }

        /// <summary>
        /// Unload succeeds when a cell beside the host, one cell width along +X, -X, +Y or -Y, is
        /// open to walkers, and the host still holds an occupant.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesCanUnloadTargetRequirement<TEntity, TComponent>(
            RequirementValidator<TEntity> validator,
            RequirementContext<TEntity> context,
            RequirementBase requirementData,
            PathfindingGridLayer pathfindingGridlayer,
            GridRect gridRect)
            where TEntity : EntityType
            where TComponent : HostComponentBase<TEntity, TComponent>, new()
        {
            // Picks the subject itself when it is a host, else the host it occupies.
            OccupantComponent<TEntity> occupantComponent = context.SubjectEntity.GetComponent<OccupantComponent<TEntity>>();
            Entity<TEntity> targetingEntity = context.SubjectEntity.Has<TComponent>() || occupantComponent == null
                ? context.SubjectEntity
                : occupantComponent.Host;

            TComponent hostComponent = targetingEntity.GetComponent<TComponent>();
            PositionComponent hostPosition = targetingEntity.GetComponent<PositionComponent>();
            if (hostComponent != null && hostPosition != null && gridRect != null)
            {
                // The four scans run in order: +X, -X, +Y, -Y, one cell width from the host's
                // position; the first pathable cell is enough.
                Vector2 scanPosition;
                Real cellWidth = gridRect.CellWidth;
                Vector2 northWestCoordinate = hostPosition.Position2;
                bool result = false;
                
                //Test if we can move to the southeast
                scanPosition = northWestCoordinate;
                scanPosition.X += cellWidth;
                result = SatisfiesUnitCanPath(scanPosition, ref pathfindingGridlayer, gridRect);

                //Test if we can move to the southwest
                if (!result)
                {
                    scanPosition = northWestCoordinate;
                    scanPosition.X -= cellWidth;
                    result = SatisfiesUnitCanPath(scanPosition, ref pathfindingGridlayer, gridRect);
                }

                //Test if we can move to the southeast by x axel
                if (!result)
                {
                    scanPosition = northWestCoordinate;
                    scanPosition.Y += cellWidth;
                    result = SatisfiesUnitCanPath(scanPosition, ref pathfindingGridlayer, gridRect);
                }

                //Test if we can move to the northeast
                if (!result)
                {
                    scanPosition = northWestCoordinate;
                    scanPosition.Y -= cellWidth;
                    result = SatisfiesUnitCanPath(scanPosition, ref pathfindingGridlayer, gridRect);
                }

                // A found path is not enough on its own; the host must also hold an occupant to
                // unload.
                result &= 
                    hostComponent.Occupants.Count > 0;

                RecordResult(validator, requirementData, context.SubjectEntity, result);
                return result;
            }

            RecordResult(validator, requirementData, context.SubjectEntity, false);
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SatisfiesInVisionRequirement(
            RequirementValidator<Sim> validator, 
            RequirementContext<Sim> context, 
            RequirementBase requirementData)
        {
            InVisionRequirement typedRequirement = (InVisionRequirement)requirementData;
            // The subject (or the context's position) is in vision when an observer of the
            // contextual commander sees where it stands; a commander without sight sees nothing.
            Entity<Sim> commander = context.SubjectCommander;
            bool result = commander.IsValid && mSightChecker.HasCommanderSight(commander)
                && TryGetSubjectPosition(context, context.HasPosition, out Vector2 position)
                && mSightChecker.CommanderOrVisionProvidersCanSeePosition(commander, position);
            
            RecordResult(validator, requirementData, context.SubjectEntity, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesEntityBlueprintRequirement(
            RequirementValidator<Sim> validator,
            RequirementContext<Sim> context,
            RequirementBase requirementData)
        {
            EntityBlueprintRequirement typedRequirement = (EntityBlueprintRequirement)requirementData;
            EntityInitializationComponent<Sim> entityBlueprintComponent = context.SubjectEntity == null ? null : context.SubjectEntity.GetComponent<EntityInitializationComponent<Sim>>();

            // The subject must be built from the required blueprint; an entity built from none
            // matches none.
            bool result = entityBlueprintComponent != null && entityBlueprintComponent.Blueprint != null
                && entityBlueprintComponent.Blueprint == typedRequirement.Blueprint.Target;
            
            RecordResult(validator, requirementData, context.SubjectEntity, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SatisfiesScriptRequirement(
            RequirementValidator<Sim> validator,
            RequirementContext<Sim> context,
            RequirementBase requirementData)
        {
            ScriptRequirement typedRequirement = (ScriptRequirement)requirementData;
            // The script is run for the subject by the scripts' actions module, which answers the
            // promise at once through sRecordResult; with no one to run it the result stays false.
            sScriptRequirementResult = false;
            mEventBroadcaster.Post(ScriptRequirementPromiseEvent.GetEvent(typedRequirement.Script, typedRequirement.ScriptModule, context.SubjectEntity, sRecordResult));

            RecordResult(validator, requirementData, context.SubjectEntity, sScriptRequirementResult);
            return sScriptRequirementResult;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesAdjacencyRequirement(
            RequirementValidator<Sim> validator,
            RequirementContext<Sim> context,
            RequirementBase requirementData)
        {
            AdjacencyRequirement typedRequirement = (AdjacencyRequirement)requirementData;
            AdjacencyComponent adjacencyComponent = context.SubjectEntity.GetComponent<AdjacencyComponent>();

            // Only the subject's adjacency of the required type counts: MustHave needs at least one
            // adjacent entity, MustNotHave none.
            bool hasAdjacentEntities = adjacencyComponent != null && typedRequirement.AdjacencyType != null
                && adjacencyComponent.Attributes == typedRequirement.AdjacencyType.Target
                && adjacencyComponent.AdjacencyEntityHashSet.Count > 0;
            bool result = typedRequirement.RequirementType == AdjacencyRequirementType.MustHave ? hasAdjacentEntities : !hasAdjacentEntities;

            RecordResult(validator, requirementData, context.SubjectEntity, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesStatusRequirement(
            RequirementValidator<Sim> validator,
            RequirementContext<Sim> context,
            RequirementBase requirementData)
        {
            // Each status set to True or False is checked on the subject's timer for it against
            // Duration; a status set to Either is not checked, and every checked one must hold.
            EntityStatusRequirement typedRequirement = (EntityStatusRequirement)requirementData;

            // Each maintained-time case passes a pair of timer types. The first type is read when
            // the status must hold, the second when it must not; its time must have reached the
            // duration.
            bool result = SatisfiesStatusWithMaintainedTime(
                    context.SubjectEntity,
                    typedRequirement.Stationary,
                    typedRequirement.Duration,
                    TimerType.TimeStationary,
                    TimerType.TimeMoving,
                    true,
                    false)
                && SatisfiesStatusWithMaintainedTime(
                    context.SubjectEntity,
                    typedRequirement.Attacking,
                    typedRequirement.Duration,
                    TimerType.TimeAttacking,
                    TimerType.TimeSinceLastAttack,
                    true,
                    false)
                && SatisfiesStatusWithMaintainedTime(
                    context.SubjectEntity,
                    typedRequirement.Active,
                    typedRequirement.Duration,
                    TimerType.TimeSinceActivated,
                    TimerType.TimeSinceDeactivated,
                    true,
                    false)
                // Being hit or torn down is checked within the duration: it happened within it,
                // or not for all of it.
                && SatisfiesStatusWithinTime(
                    context.SubjectEntity,
                    typedRequirement.BeingHitByDamage,
                    TimerType.TimeSinceLastHitByDamage,
                    typedRequirement.Duration)
                && SatisfiesStatusWithinTime(
                    context.SubjectEntity,
                    typedRequirement.BeingHitByHeal,
                    TimerType.TimeSinceLastHitByHeal,
                    typedRequirement.Duration)
                && SatisfiesStatusWithinTime(
                    context.SubjectEntity,
                    typedRequirement.BeingTornDown,
                    TimerType.TimeSinceTornDown,
                    typedRequirement.Duration);

            RecordResult(validator, requirementData, context.SubjectEntity, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SatisfiesEntitiesWithinProximityRequirement(
            RequirementValidator<Sim> validator,
            RequirementContext<Sim> context,
            RequirementBase requirementData)
        {
            EntitiesWithinProximityRequirement typedRequirement = (EntitiesWithinProximityRequirement)requirementData;
            int resultCount = 0;

            // The shape's radius around where the subject stands (or the context's position).
            Real proximity = typedRequirement.Shape != null ? typedRequirement.Shape.Radius : Real.Zero;
            bool hasPosition = TryGetSubjectPosition(context, context.HasPosition, out Vector2 position);

            // Every count criterion must hold; an entity counts for a criterion when its relation
            // to the subject (to the contextual commander for a position) shares a flag with the
            // criterion's diplomacy state and it passes the criterion's filter requirements.
            bool result = true;
            Collection<ProximityDataContainer> criteria = typedRequirement.ProximityDataContainerCollection;
            for (int c = 0; criteria != null && c < criteria.Count; c++)
            {
                ProximityDataContainer criterion = criteria[c];

                // Refills the shared scratch collection with entities in range.
                sEntityCollectionScratchpad.Clear();
                if (hasPosition)
                {
                    FillEntitiesInRange(context, position, proximity, criterion.DiplomacyState, sEntityCollectionScratchpad);
                }

                // A criterion without filter requirements counts every entity in range.
                resultCount = 0;
                if (criterion.FilterRequirements != null && criterion.FilterRequirements.Target != null)
                {
                    for (int i = 0; i < sEntityCollectionScratchpad.Count; i++)
                    {
                        Entity<Sim> entity = sEntityCollectionScratchpad[i];
                        if (!validator.CheckRequirementsSatisfied(new RequirementContext<Sim>(entity, context.SubjectCommander), criterion.FilterRequirements.Target)) continue;

                        ++resultCount;
                    }
                }
                else
                    resultCount += sEntityCollectionScratchpad.Count;

                if (!DoesMeetOperationType(resultCount, criterion.EntityCount, criterion.OperationType))
                {
                    result = false;
                    break;
                }
            }

            RecordResult(validator, requirementData, context.SubjectEntity, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SatisfiesAbilityOrderRequirement(
            RequirementValidator<Sim> validator,
            RequirementContext<Sim> context,
            RequirementBase requirementData)
        {
            Entity<Sim> targetingEntity = context.SubjectEntity;

            AbilityOrderRequirement typedRequirement = (AbilityOrderRequirement)requirementData;
            AbilityOrdersComponent abilityOrders = targetingEntity.GetComponent<AbilityOrdersComponent>();
            AbilityAttributes ability = typedRequirement.Ability != null ? typedRequirement.Ability.Target : null;
            // The subject must have an order of the ability in a status the filter selects: the
            // active ones it runs, the queued ones it has yet to run. A subject without ability
            // orders has none.
            bool result = abilityOrders != null
                && (((typedRequirement.OrderStatus & AbilityOrderStatusFilter.Active) != 0 && HasOrderOfAbility(abilityOrders.ActiveOrderStack, ability))
                    || ((typedRequirement.OrderStatus & AbilityOrderStatusFilter.Queued) != 0 && HasOrderOfAbility(abilityOrders.OrderQueue, ability)));

            RecordResult(validator, requirementData, context.SubjectEntity, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SatisfiesAbilityStateRequirement(
            RequirementValidator<Sim> validator,
            RequirementContext<Sim> context,
            RequirementBase requirementData)
        {
            Entity<Sim> targetingEntity = context.SubjectEntity;

            AbilityStateRequirement typedRequirement = (AbilityStateRequirement)requirementData;
            Ability ability = targetingEntity.IsValid && typedRequirement.Ability != null
                ? targetingEntity.GetAbilityMatchingAttributes(typedRequirement.Ability.Target)
                : null;

            // The ability's current state must be one of the required state flags; a subject
            // without the ability, or an ability with no state yet, is in none.
            bool result = ability != null && ability.CurrentState != null
                && (ability.CurrentState.GetStateFlag() & typedRequirement.AbilityState) != 0;

            RecordResult(validator, requirementData, context.SubjectEntity, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SatisfiesAIGroupStatusRequirement(
            RequirementValidator<Sim> validator,
            RequirementContext<Sim> context,
            RequirementBase requirementData)
        {
            AIGroupStatusRequirement typedRequirement = (AIGroupStatusRequirement)requirementData;

            bool result = false;

            // The subject's own AI group is checked, or the group it is a member of; each of the
            // target and destination checks set to Either is skipped. A missing group yields
            // false.
            AIGroupComponent<Sim> targetedGroupComponent = GetAIGroupComponent(context.SubjectEntity, out Entity<Sim> group);
            if (targetedGroupComponent != null)
            {
                result = SatisfiesAIGroupTargetRequirement(targetedGroupComponent, typedRequirement.HasTarget)
                         && SatisfiesAIGroupDestinationRequirement(targetedGroupComponent, typedRequirement.HasDestination);
            }

            RecordResult(validator, requirementData, context.SubjectEntity, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SatisfiesAIGroupMemberSpreadRequirement(
            RequirementValidator<Sim> validator,
            RequirementContext<Sim> context,
            RequirementBase requirementData)
        {
            // The subject is within the spread when the farthest member of its group is no more
            // than MaxSpread farther from its destination than the subject is from its own.
            AIGroupMemberSpreadRequirement typedRequirement = (AIGroupMemberSpreadRequirement)requirementData;

            AIGroupComponent<Sim> groupComponent = GetAIGroupComponent(context.SubjectEntity, out Entity<Sim> entity);
            // A missing group returns without RecordResult.
            if (groupComponent == null || entity == context.SubjectEntity)
                return false;

            Collection<Entity<Sim>> groupMembers = groupComponent.Members;
            Real farthestDistance = Real.Zero;

            for (int i = 0; i < groupMembers.Count; ++i)
            {
                Entity<Sim> member = groupMembers[i];
                Real memberDistance = GetDistanceToDestination(member, groupComponent);
                if (memberDistance > farthestDistance)
                    farthestDistance = memberDistance;
            }

            bool result = farthestDistance - GetDistanceToDestination(context.SubjectEntity, groupComponent) <= typedRequirement.MaxSpread;

            RecordResult(validator, requirementData, context.SubjectEntity, result);
            return result;

            // A member's destination is its own move target, else its group's; a member without
            // either, or off the map, is at its destination.
            static Real GetDistanceToDestination(Entity<Sim> member, AIGroupComponent<Sim> group)
            {
                AIGroupMemberComponent<Sim> memberComponent = member.GetComponent<AIGroupMemberComponent<Sim>>();
                Target<Sim> destination = memberComponent != null && memberComponent.MoveTarget.TargetIsValid ? memberComponent.MoveTarget : group.MoveTarget;
                PositionComponent memberPosition = member.GetComponent<PositionComponent>();
                if (!destination.TargetIsValid || memberPosition == null)
                    return Real.Zero;

                return Vector2.Distance(memberPosition.Position2, destination.TargetPosition.XZ);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SatisfiesAICommanderTechCountRequirement(
            RequirementValidator<Sim> validator,
            RequirementContext<Sim> context,
            RequirementBase requirementData)
        {
            AICommanderTechCountRequirement typedRequirement = (AICommanderTechCountRequirement)requirementData;

            Entity<Sim> friendlyCommander = GetCommander(context.SubjectEntity);
            TechTreeComponent<Sim> commanderTechTree = friendlyCommander.GetComponent<TechTreeComponent<Sim>>();

            // With no tech count rule, the commander must have zero techs.
            bool result = typedRequirement.TechToCheckCollection != null
                ? MeetsTechCounts(commanderTechTree, typedRequirement.TechToCheckCollection)
                : GetTechCount(commanderTechTree) == 0;

            RecordResult(validator, requirementData, context.SubjectEntity, result);
            return result;
        }

        /// <summary>
        /// The subject runs an ability order now (one it was given, not its automatic goal).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SatisfiesEntityIsExecutingAbilityOrderRequirement(
            RequirementValidator<Sim> validator,
            RequirementContext<Sim> context,
            RequirementBase requirementData)
        {
            Entity<Sim> targetingEntity = context.SubjectEntity;
            if (!targetingEntity.IsValid)
            {
                RecordResult(validator, requirementData, context.SubjectEntity, false);
                return false;
            }

            bool result =
                AbilityOrderHelper.IsExecutingAbilityOrder(targetingEntity);
            RecordResult(validator, requirementData, context.SubjectEntity, result);
            return result;
        }
        
        /// <summary>
        /// Strict comparisons; for example, 2 against 2 is true only for EqualTo.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DoesMeetOperationType(int baseValue, int compareValue, OperationType operation)
        {
            return operation switch
            {
                OperationType.LessThan => baseValue < compareValue,
                OperationType.GreaterThan => baseValue > compareValue,
                OperationType.EqualTo => baseValue == compareValue,
                OperationType.GreaterThanOrEqualTo => baseValue >= compareValue,
                OperationType.LessThanOrEqualTo => baseValue <= compareValue,
                OperationType.NotEqualTo => baseValue != compareValue,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DoesMeetOperationType(Real baseValue, Real compareValue, OperationType operation)
        {
            return operation switch
            {
                OperationType.LessThan => baseValue < compareValue,
                OperationType.GreaterThan => baseValue > compareValue,
                OperationType.EqualTo => baseValue == compareValue,
                OperationType.GreaterThanOrEqualTo => baseValue >= compareValue,
                OperationType.LessThanOrEqualTo => baseValue <= compareValue,
                OperationType.NotEqualTo => baseValue != compareValue,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Reads the timer the required state chooses: trueTimerType when the status must hold,
        /// falseTimerType when it must not, and compares its time with the duration. A status
        /// that may be either always passes; a missing or stopped timer returns
        /// falseTimerDefaultResult.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool SatisfiesStatusWithMaintainedTime(
            Entity<Sim> entity,
            EntityStatusState statusRequirement,
            Real durationRequirement,
            TimerType trueTimerType,
            TimerType falseTimerType,
            bool trueTimerDefaultResult,
            bool falseTimerDefaultResult)
        {
            if (statusRequirement == EntityStatusState.Either)
                return true;

            Timer timer = entity.IsValid
                ? TimerHelper<Sim>.GetTimer(entity, statusRequirement == EntityStatusState.True ? trueTimerType : falseTimerType)
                : null;
            // An entity with no timers, or without the required one active, gets the false
            // default.
            if (timer == null)
                return falseTimerDefaultResult;

            if (!timer.IsActive)
                return falseTimerDefaultResult;

            Real remainingTime = timer.Time;

            // The state must have been maintained for at least the duration.
            return SatisfiesAtLeast(remainingTime);

            [DebuggerHidden]
            bool SatisfiesAtLeast(Real remainingTime)
            {
                return remainingTime >= durationRequirement;
            }
        }

        /// <summary>
        /// True requires the event to have happened within the duration (its timer runs and is
        /// below it), False requires it not to have for the whole duration (no running timer, or
        /// one at or above it); Either always passes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool SatisfiesStatusWithinTime(
            Entity<Sim> entity,
            EntityStatusState statusRequirement,
            TimerType timerType,
            Real durationRequirement)
        {
            if (statusRequirement == EntityStatusState.Either)
                return true;

            Timer timer = entity.IsValid ? TimerHelper<Sim>.GetTimer(entity, timerType) : null;
            bool happenedWithinTime = timer != null && timer.IsActive && timer.Time < durationRequirement;

            return statusRequirement == EntityStatusState.True ? happenedWithinTime : !happenedWithinTime;
        }

        /// <summary>
        /// Either skips the check; True needs the group to have a destination, False needs it to
        /// have none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool SatisfiesAIGroupDestinationRequirement(
            AIGroupComponent<Sim> groupComponent,
            AIGroupStatusState statusRequiredState)
        {
            return statusRequiredState == AIGroupStatusState.Either
                   || (statusRequiredState == AIGroupStatusState.True) == groupComponent.MoveTarget.TargetIsValid;
        }

        /// <summary>
        /// Either skips the check; True needs the group to have a target to attack, False needs it
        /// to have none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool SatisfiesAIGroupTargetRequirement(
            AIGroupComponent<Sim> groupComponent,
            AIGroupStatusState statusRequiredState)
        {
            return statusRequiredState == AIGroupStatusState.Either
                   || (statusRequiredState == AIGroupStatusState.True) == groupComponent.AttackTarget.TargetIsValid;
        }

        /// <summary>
        /// Resolves the entity whose AI group is used: the subject when it is a group, else the
        /// group it is a member of. The resolved entity is also returned through the out
        /// parameter; an entity in no group gives null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AIGroupComponent<Sim> GetAIGroupComponent(Entity<Sim> entity, out Entity<Sim> group)
        {
            AIGroupMemberComponent<Sim> memberComponent = entity.GetComponent<AIGroupMemberComponent<Sim>>();
            group = entity.Has<AIGroupComponent<Sim>>() || memberComponent == null ? entity : memberComponent.AIGroupEntity;

            return group.GetComponent<AIGroupComponent<Sim>>();
        }

        /// <summary>
        /// Whether the queue or stack holds an order of the ability.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool HasOrderOfAbility(Collection<AbilityOrder> abilityOrders, AbilityAttributes ability)
        {
            for (int i = 0; i < abilityOrders.Count; ++i)
            {
                if (abilityOrders[i] != null && abilityOrders[i].Ability == ability)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Every listed tech count must hold on the tech tree; a missing tree holds no tech, so a
        /// count passes there only when it asks for none (as a missing tech in the tree does).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool MeetsTechCounts<TEntity>(TechTreeComponent<TEntity> techTree, IEnumerable<TechRequirement> techRequirements)
            where TEntity : EntityType
        {
            foreach (TechRequirement techRequirement in techRequirements)
            {
                bool meetsTechCount = techTree != null
                    ? TechTreeHelpers.MeetsTechCountRequirement(techTree, techRequirement)
                    : techRequirement.ValueToUse <= 0;
                if (!meetsTechCount)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The techs the tree holds, in every state.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int GetTechCount<TEntity>(TechTreeComponent<TEntity> techTree)
            where TEntity : EntityType
        {
            int techCount = 0;
            if (techTree != null)
            {
                foreach (KeyValuePair<TechState, SortedCollection<TechAttributes, int>> techsInState in techTree.TechStateToTechDictionary)
                {
                    techCount += techsInState.Value.Count;
                }
            }

            return techCount;
        }

        /// <summary>
        /// The commander an entity stands for: itself when it is a commander, else the one that
        /// owns it (none for an entity no commander owns).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Entity<TEntity> GetCommander<TEntity>(Entity<TEntity> entity)
            where TEntity : EntityType
        {
            return entity.Has<Commander<TEntity>>() ? entity : CommanderOwnershipHelper<TEntity>.GetCommanderEntityForEntity(entity);
        }

        /// <summary>
        /// The contextual commander's relation to the entity is not hostile; a context without a
        /// commander, or an entity of none, has no relation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsNotHostile<TEntity>(Entity<TEntity> commander, Entity<TEntity> entity)
            where TEntity : EntityType
        {
            return (CommanderRelationHelper.GetDiplomacyState(commander, entity) & DiplomacyState.Hostile) == 0;
        }

        /// <summary>
        /// The ground position a requirement reads: the context's position when asked for and the
        /// context has one, else where the subject stands; a subject without a position has
        /// none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryGetSubjectPosition(RequirementContext<Sim> context, bool useContextPosition, out Vector2 position)
        {
            if (useContextPosition && context.HasPosition)
            {
                position = context.SubjectPosition.XZ;
                return true;
            }

            PositionComponent positionComponent = context.SubjectEntity.GetComponent<PositionComponent>();
            position = positionComponent != null ? positionComponent.Position2 : Vector2.Zero;
            return positionComponent != null;
        }

        /// <summary>
        /// A unit can stand at the position: it lies on the map and its cell is open to walkers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool SatisfiesUnitCanPath(Vector2 position, ref PathfindingGridLayer pathfindingGridlayer, GridRect gridRect)
        {
            return pathfindingGridlayer != null && gridRect.Contains(position) && !pathfindingGridlayer.IsBlocked(gridRect.GetCellID(position));
        }

        /// <summary>
        /// Adds the entities of the target collections within the range of the position whose
        /// commander's relation to the subject's (to the contextual commander when the subject has
        /// none) shares a flag with the diplomacy state; the subject itself is not added.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FillEntitiesInRange(RequirementContext<Sim> context, Vector2 position, Real range, DiplomacyState diplomacyState, Collection<Entity<Sim>> entitiesInRange)
        {
            Entity<Sim> viewpoint = GetCommander(context.SubjectEntity.IsValid ? context.SubjectEntity : context.SubjectCommander);
            if (!viewpoint.IsValid || mEntityProximityService == null)
            {
                return;
            }

            mEntityProximityService.FindEntitiesWithinProximity(new Circle(position, Real.Zero), range, entitiesInRange, viewpoint, diplomacyState, default(AnyEntityPredicate));
            entitiesInRange.Remove(context.SubjectEntity);
        }

        /// <summary>
        /// Whether a targetable entity waits on something before it can be targeted again: its
        /// interaction takes effect at a lifetime stage it has not reached.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsBlockedByMissingDependency(Entity<Sim> entity)
        {
            EntityInitializationComponent<Sim> initialization = entity.GetComponent<EntityInitializationComponent<Sim>>();
            InteractionAttributes interaction = initialization?.Blueprint?.FindElement<InteractionAttributes>();
            return interaction != null && initialization.CurrentLifetimeStage < interaction.ActivationStage;
        }

        /// <summary>
        /// Takes every entity: the proximity search selects by relation alone.
        /// </summary>
        private struct AnyEntityPredicate : Carbon.Core.Algorithms.IPredicate<Entity<Sim>>
        {
            public bool Invoke(Entity<Sim> value) => true;
        }

        /// <summary>
        /// The proximity searches over the commanders' target collections.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<EntityProximityService>.Bind(EntityProximityService service)
        {
            mEntityProximityService = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<EntityProximityService>.Unbind(EntityProximityService service)
        {
            mEntityProximityService = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<SightChecker>.Bind(SightChecker service)
        {
            mSightChecker = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<SightChecker>.Unbind(SightChecker service)
        {
            mSightChecker = null;
        }

        /// <summary>
        /// The map's grid and the walkers' pathfinding layer on it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Bind(RTSGameMap service)
        {
            mGridRect = service.GridRect;
            mPathfindingGridLayer = service.GroundPathfindingGridLayer;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Unbind(RTSGameMap service)
        {
            mGridRect = null;
            mPathfindingGridLayer = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<IEventBroadcaster>.Bind(IEventBroadcaster service)
        {
            mEventBroadcaster = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<IEventBroadcaster>.Unbind(IEventBroadcaster service)
        {
            mEventBroadcaster = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<EntityProcess<Sim, SimCreationPayload>>.Bind(EntityProcess<Sim, SimCreationPayload> service)
        {
            mEntityProcess = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<EntityProcess<Sim, SimCreationPayload>>.Unbind(EntityProcess<Sim, SimCreationPayload> service)
        {
            mEntityProcess = null;
        }

        /// <summary>
        /// A failed requirement adds its failure reason, when it has one, to the reasons the caller
        /// reads before they are cleared.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RecordResult<TEntity>(RequirementValidator<TEntity> validator, RequirementBase requirementData, Entity<TEntity> subject, bool result)
            where TEntity : EntityType
        {
            if (!result && requirementData.FailureReason != null && requirementData.FailureReason.IsValid)
            {
                validator.FailureReasons.Add(requirementData.FailureReason.Target);
            }
        }
    }
}

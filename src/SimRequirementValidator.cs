using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Carbon.Attributes;
using Carbon.Audio;
using Carbon.ColonySim;
using Carbon.Common.Numerics;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pathfinding;
using Carbon.Core.Pipeline;
using Carbon.Core.Utility.Extensions;
using Carbon.Core.Utility.Optimization;
using Carbon.Core.Utility.Profiler;
using Carbon.Core.Utility.Registers;
using Carbon.GameObjects;
using Carbon.LuaScripting;
using Carbon.Network;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed partial class SimRequirementValidator : RequirementValidator<Sim>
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

        private readonly SightChecker mSightChecker;
        private readonly PathfindingGridLayer mPathfindingGridLayer;
        private readonly GridRect mGridRect;
        private readonly EntityProximityService mEntityProximityService;
        private readonly GameAttributes mGameAttributes;
        private readonly IEventBroadcaster mEventBroadcaster;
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
        /// Resolves which entity a relative requirement refers to. Sender is the subject itself;
        /// Target and Host return null when the subject lacks the optional component, so callers
        /// must check for null. Owner uses a required component and never returns null from a
        /// missing component.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Entity<Sim> FindRelativeEntity(Entity<Sim> subject, RequirementBase requirementData)
        {
            EntityRelativeRequirement entityRelativeRequirement = (EntityRelativeRequirement)requirementData;
            switch (entityRelativeRequirement.RelationenshipEntity)
            {
                case RelationshipEntity.Sender:
                    return subject;
                case RelationshipEntity.Target:
                    IEntityTargetComponent<Sim> entityTarget = subject.GetOptionalComponent<IEntityTargetComponent<Sim>>();
                    return entityTarget != null ? entityTarget.Target : null;
                case RelationshipEntity.Host:
                    HostComponent host = subject.GetOptionalComponent<HostComponent>();
                    return host != null ? host.Host : null;
                case RelationshipEntity.Owner:
                    EntityOwnerComponent ownerComponent = subject.GetComponent<EntityOwnerComponent>();
                    return ownerComponent.Owner;
                default:
                    // An unknown relationship value is a data error and throws rather than falling
                    // back to the subject.
                    throw new ArgumentOutOfRangeException(nameof(entityRelativeRequirement.RelationenshipEntity));
            }
        }

        /// <summary>
        /// Power grid states: None means the entity has no power inventory (capacity zero); Active
        /// and Inactive both require capacity, then split on whether any power units are stored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SatisfiesPowerGridRequirement(
            RequirementValidator<Sim> validator,
            RequirementContext<Sim> context,
            RequirementBase requirementData)
        {
            PowerGridRequirement typedRequirement = (PowerGridRequirement)requirementData;
            MonitoredInventoryComponent monitoredInventory = context.Entity.GetComponent<MonitoredInventoryComponent>();

            // An unknown grid state yields false instead of throwing.
            bool result = typedRequirement.PowerGridState switch
            {
                RequiredPowerGridState.None => monitoredInventory.Inventories[(int)EntityStorageCategory.Power].Capacity == 0,
                RequiredPowerGridState.RequireActive => monitoredInventory.Inventories[(int)EntityStorageCategory.Power].Capacity > 0 && monitoredInventory.Storages[EntityStorageCategory.Power].QuantityInUnits > 0,
                RequiredPowerGridState.RequireInactive => monitoredInventory.Inventories[(int)EntityStorageCategory.Power].Capacity > 0 && monitoredInventory.Storages[EntityStorageCategory.Power].QuantityInUnits == 0,
                _ => false
            };

            RecordResult(validator, requirementData, context.Entity, result);
            return result;
        }

        /// <summary>
        /// Checks the host's production inventory against the roster. Result is true if any single
        /// roster element matches, not all of them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesRosterRequirement<TEntity>(
            RequirementValidator<TEntity> validator,
            RequirementContext<TEntity> context,
            RequirementBase requirementData)
            where TEntity : EntityType
        {
            IEntityController<TEntity> entityController = context.EntityController;
            
            RosterTypeRequirement typedRequirement = (RosterTypeRequirement)requirementData;

            // The producing-units inventory belongs to the host, not to the controlled entity, so
            // this requires a host component with a host set.
            Inventory inventory = entityController.GetComponent<HostComponentBase<TEntity>>().Host
                .GetComponent<MonitoredInventoryComponent>().Inventories[(int)EntityStorageCategory.ProducingUnits];

            bool result;

            // With no specific blueprint, the requirement passes if the host has no production
            // capacity at all or still has room.
            if (typedRequirement.AnyOrNoBlueprint)
            {
                result = inventory.Capacity == 0
                         || !inventory.IsFull;

                RecordResult(validator, requirementData, context.Entity, result);
                return result;
            }

            result = false;

            int rosterElementCount = typedRequirement.RosterElements.Length;
            for (int i = 0; i < rosterElementCount; i++)
            {
                // Roster elements whose blueprint is not fully referenced by this entity's
                // blueprint are skipped, so they can never make the result true.
                entityController.GetComponent<EntityBlueprintComponent<TEntity>>().OtherBlueprints.GetFullReferences(
                    typedRequirement.RosterElements[i].BlueprintIdentifier,
                    out bool fullOtherBlueprintReferences);
                
                if (!fullOtherBlueprintReferences)
                    continue;

                // Comparison is strict for LessThan and GreaterThan; for example, count 3 against
                // capacity 3 only passes EqualTo.
                ushort currentBlueprintCount = inventory.FindContainerCount(typedRequirement.RosterElements[i].BlueprintIdentifier);
                bool meetsQualification;
                switch (typedRequirement.OperationType)
                {
                    case OperationType.LessThan:
                        meetsQualification = currentBlueprintCount < typedRequirement.RosterElements[i].Capacity;
                        break;
                    case OperationType.GreaterThan:
                        meetsQualification = currentBlueprintCount > typedRequirement.RosterElements[i].Capacity;
                        break;
                    case OperationType.EqualTo:
                        meetsQualification = currentBlueprintCount == typedRequirement.RosterElements[i].Capacity;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                if (!meetsQualification)
                    continue;

                // The first matching element is enough, so the loop stops here.
                result = true;
                break;
            }

            RecordResult(validator, requirementData, context.Entity, result);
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
            EntityModeComponentBase<TEntity> entityModeComponent = context.EntityController.GetComponent<EntityModeComponentBase<TEntity>>();

            bool result = typedRequirement.EntityMode == entityModeComponent.EntityMode;
            
            RecordResult(validator, requirementData, context.Entity, result);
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
            // Entities without a lifetime component never satisfy a stage requirement.
            EntityLifetimeComponent<TEntity> entityLifetime = context.EntityController.GetOptionalComponent<EntityLifetimeComponent<TEntity>>();

            bool result = entityLifetime != null && typedRequirement.EntityLifetimeStage == entityLifetime.EntityLifetimeStage;
            
            RecordResult(validator, requirementData, context.Entity, result);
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
            FogOfWarComponentBase<TEntity> fogOfWarComponent = context.EntityController.GetComponent<FogOfWarComponentBase<TEntity>>();

            // All bits of the required spot state must be set; extra bits on the entity are
            // allowed. A required value of zero always passes.
            bool result = (fogOfWarComponent.SpotState & typedRequirement.SpotState) == typedRequirement.SpotState;
            
            RecordResult(validator, requirementData, context.Entity, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesEntityAliveRequirement<TEntity>(
            RequirementValidator<TEntity> validator,
            RequirementContext<TEntity> context,
            RequirementBase requirementData)
            where TEntity : EntityType
        {
            bool result = context.Entity.IsAlive;
            
            RecordResult(validator, requirementData, context.Entity, result);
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
            bool result = typedRequirement.DiplomacyState switch
            {
                RelationshipState.Allied => context.EntityController.GetComponent<RelationshipComponentBase<TEntity>>().IsAllied(context.Entity),
                RelationshipState.Neutral => context.EntityController.GetComponent<RelationshipComponentBase<TEntity>>().IsNeutral(context.Entity),
                RelationshipState.Hostile => context.EntityController.GetComponent<RelationshipComponentBase<TEntity>>().IsHostile(context.Entity),
                _ => throw new ArgumentOutOfRangeException()
            };

            RecordResult(validator, requirementData, context.Entity, result);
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

            // A missing tech count rule means the entity must have no techs at all.
            bool result = !typedRequirement.TechCountRequirement.HasValue
                ? context.EntityController.GetComponent<TechComponentBase<TEntity>>().TechCount == 0
                : typedRequirement.TechCountRequirement.Value.Satisfied(context.EntityController.GetComponent<TechComponentBase<TEntity>>().TechCount);
            
            RecordResult(validator, requirementData, context.Entity, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesCommanderOwnerFactionRequirement<TEntity>(
            RequirementValidator<TEntity> validator,
            RequirementContext<TEntity> context,
            RequirementBase requirementData)
            where TEntity : EntityType
        {
            CommanderOwnerFactionRequirement typedRequirement = (CommanderOwnerFactionRequirement)requirementData;
            bool result = typedRequirement.CommanderAttributes.Identifier == context.EntityController.GetComponent<CommanderComponentBase<TEntity>>().CommanderAttributes.Identifier;

            RecordResult(validator, requirementData, context.Entity, result);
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

            MonitoredInventoryComponent monitoredInventory =
                context.Entity.GetComponent<MonitoredInventoryComponent>();

            Inventory owningInventory = monitoredInventory.Inventories[(int)typedRequirement.InventoryType];
            // ExpectEmpty inverts the check, so it passes when the blueprint has zero containers.
            bool result = owningInventory.FindContainerCount(typedRequirement.Blueprint.BlueprintIdentifier) > 0;
            if (typedRequirement.ExpectEmpty)
                result = !result;

            RecordResult(validator, requirementData, context.Entity, result);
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
            // IsFull selects which state of the logistics component is required: full or not full.
            bool result = typedRequirement.IsFull ? context.EntityController.GetComponent<LogisticsComponentBase<TEntity>>().IsFull : !context.EntityController.GetComponent<LogisticsComponentBase<TEntity>>().IsFull;
            
            RecordResult(validator, requirementData, context.Entity, result);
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
            TagComponentBase<TEntity> tagComponent = context.EntityController.GetComponent<TagComponentBase<TEntity>>();

            // The second argument is passed as false to HasTag.
            bool result = tagComponent.HasTag(typedRequirement.Tag, false);
            
            RecordResult(validator, requirementData, context.Entity, result);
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
            EntityStatusEffectComponent<TEntity> entityStatusEffect =
                context.EntityController.GetComponent<EntityStatusEffectComponent<TEntity>>();
            int statusEffectCount = entityStatusEffect.StatusEffects.Count;

            // Compares the number of active status effects, not which effects they are.
            bool result = typedRequirement.OperationType switch
            {
                OperationType.LessThan => statusEffectCount < typedRequirement.Count,
                OperationType.EqualTo => statusEffectCount == typedRequirement.Count,
                OperationType.GreaterThan => statusEffectCount > typedRequirement.Count,
                _ => throw new ArgumentOutOfRangeException()
            };
            
            RecordResult(validator, requirementData, context.Entity, result);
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
            HarvestRequirement typedRequirement = (HarvestRequirement)requirementData;
            THarvesterComponent harvesterComponent = context.EntityController.GetComponent<THarvesterComponent>();

            // Any passes if the harvester can mine either rich or poor resources; an unknown type
            // yields false.
            bool result = typedRequirement switch
            {
                {RequiredHarvestType: RequiredHarvestType.Rich} => harvesterComponent.HarvesterAttributes.RichResourceMining,
                {RequiredHarvestType: RequiredHarvestType.Poor} => harvesterComponent.HarvesterAttributes.PoorResourceMining,
                {RequiredHarvestType: RequiredHarvestType.Any} => harvesterComponent.HarvesterAttributes.PoorResourceMining || harvesterComponent.HarvesterAttributes.RichResourceMining,
                _ => false
            };

            RecordResult(validator, requirementData, context.Entity, result);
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
            THarvesterComponent harvesterComponent = context.EntityController.GetComponent<THarvesterComponent>();
            MonitoredInventoryComponent monitoredInventory = context.Entity.GetComponent<MonitoredInventoryComponent>();
            Inventory inventory = monitoredInventory.Inventories[(int)EntityStorageCategory.HarvestedResource];
            // Reads only the first container of the harvested-resource inventory, so the inventory
            // must hold at least one container or this indexing fails.
            bool result = inventory.Containers.Values[0].Quantity >= harvesterComponent.HarvesterAttributes.MinimumLoadForReturnToBase;
            RecordResult(validator, requirementData, context.Entity, result);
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
            WeaponTypeRequirement typedRequirement = (WeaponTypeRequirement)requirementData;
            MonitoredInventoryComponent monitoredInventory = context.Entity.GetComponent<MonitoredInventoryComponent>();

            InjectorComponent<TEntity> injector = context.EntityController.GetComponent<InjectorComponent<TEntity>>();
            // A missing injector yields false.
            if (injector == null) 
                return false;

            Inventory injectorInventory = monitoredInventory.Inventories[(int)EntityStorageCategory.Injector];
            int containerCount = injectorInventory.FindContainerCount(typedRequirement.Blueprint);
            return containerCount > 0;
        }
        
        /// <summary>
        /// Checks whether the subject can be loaded into the relative entity: the unit type must
        /// match the host's targeting schema, diplomacy must allow it both ways, and the host must
        /// have a free slot.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesCanLoadTargetRequirement<TEntity, TComponent>(
            RequirementValidator<TEntity> validator,
            RequirementContext<TEntity> context,
            RequirementBase requirementData)
            where TEntity: EntityType
            where TComponent : HostComponentBase<TEntity, TComponent>, new()
        {
            EntityRelativeRequirement typedRequirement = (EntityRelativeRequirement)requirementData;

            Entity<TEntity> targetingEntity = validator.FindRelativeEntity(context.Entity, requirementData);
            // With no relative entity there is nothing to load into, so the result is recorded as
            // false.
            if (targetingEntity == null)
            {
                RecordResult(validator, requirementData, context.Entity, false);
                return false;
            }

            IEntityController<TEntity> stackingComponentSchema = targetingEntity.EntityController;

            StackingComponent<Sim> stackingComponent = stackingComponentSchema.GetComponent<StackingComponent<Sim>>();
            // The unit type and targeting schema are bit sets; at least one shared bit is needed.
            if ((stackingComponent.StackingAttributes.TypeOfUnit & context.EntityController.HostTargetValidation.TargetingSchema) == 0)
            {
                RecordResult(validator, requirementData, context.Entity, false);
                return false;
            }

            // Diplomacy is checked twice with the roles swapped, once in each direction. Allied
            // and neutral always pass; hostile passes only for public transport.
            RelationshipState targetDiplomacy;
            RelationshipState hostDiplomacy;
            bool yieldRelationshipResult;
            switch (typedRequirement.RelationenshipEntity)
            {
                case RelationshipEntity.Sender:
                    targetDiplomacy = context.EntityController.GetComponent<RelationshipComponent>().GetRelationship(targetingEntity);
                    yieldRelationshipResult = targetDiplomacy switch
                    {
                        RelationshipState.Allied => true,
                        RelationshipState.Neutral => true,
                        RelationshipState.Hostile => stackingComponent.StackingAttributes.PublicTransport,
                        _ => throw new ArgumentOutOfRangeException()
                    };

                    // An early return on a failed diplomacy check skips RecordResult.
                    if (!yieldRelationshipResult)
                        return yieldRelationshipResult;

                    break;
                case RelationshipEntity.Target:
                    targetDiplomacy = targetingEntity.GetComponent<RelationshipComponent>().GetRelationship(context.Entity);
                    yieldRelationshipResult = targetDiplomacy switch
                    {
                        RelationshipState.Allied => true,
                        RelationshipState.Neutral => true,
                        RelationshipState.Hostile => stackingComponent.StackingAttributes.PublicTransport,
                        _ => throw new ArgumentOutOfRangeException()
                    };

                    if (!yieldRelationshipResult)
                        return yieldRelationshipResult;

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }


            // Second direction: the viewpoint is the opposite of the first switch.
            switch (typedRequirement.RelationenshipEntity)
            {
                case RelationshipEntity.Sender:
                    hostDiplomacy = targetingEntity.GetComponent<RelationshipComponent>().GetRelationship(context.Entity);
                    yieldRelationshipResult = hostDiplomacy switch
                    {
                        RelationshipState.Allied => true,
                        RelationshipState.Neutral => true,
                        RelationshipState.Hostile => stackingComponent.StackingAttributes.PublicTransport,
                        _ => throw new ArgumentOutOfRangeException()
                    };

                    if (!yieldRelationshipResult)
                        return yieldRelationshipResult;

                    break;
                case RelationshipEntity.Target:
                    hostDiplomacy = context.EntityController.GetComponent<RelationshipComponent>().GetRelationship(targetingEntity);
                    yieldRelationshipResult = hostDiplomacy switch
                    {
                        RelationshipState.Allied => true,
                        RelationshipState.Neutral => true,
                        RelationshipState.Hostile => stackingComponent.StackingAttributes.PublicTransport,
                        _ => throw new ArgumentOutOfRangeException()
                    };

                    if (!yieldRelationshipResult)
                        return yieldRelationshipResult;

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Diplomacy checks done...

            MonitoredInventoryComponent inventoryComponentSchema = targetingEntity.GetComponent<MonitoredInventoryComponent>();
            Inventory inventoryComponent = inventoryComponentSchema.Inventories[(int)EntityStorageCategory.ProducedUnits];

            // Loading also needs at least one vacant slot in the produced-units inventory of the
            // relative entity.
            bool result = 
                inventoryComponent.VacantSlots > 0;
            RecordResult(validator, requirementData, context.Entity, result);
            return result;
        }
        
        /// <summary>
        /// Like the load check, but AffectedEntity chooses whose stacking attributes and whose
        /// inventory are tested: Subject uses the subject's own, Target uses the relative entity's.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesCanBeLoadedByTargetRequirement<TEntity, TComponent>(
            RequirementValidator<TEntity> validator,
            RequirementContext<TEntity> context,
            RequirementBase requirementData)
            where TEntity: EntityType
            where TComponent : HostComponentBase<TEntity, TComponent>, new()
        {
            EntityRelativeRequirement typedRequirement = (EntityRelativeRequirement)requirementData;

            Entity<TEntity> relationshipEntity = validator.FindRelativeEntity(context.Entity, requirementData);
            // This null exit and the type, schema and diplomacy exits below return without
            // RecordResult.
            if (relationshipEntity == null)
                return false;

            // The subject's produced-units inventory is used in the Subject branch; the Target
            // branch reassigns it to the relative entity's.
            MonitoredInventoryComponent monitoredInventory = context.Entity.GetComponent<MonitoredInventoryComponent>();
            Inventory inventoryComponent = monitoredInventory.Inventories[(int)EntityStorageCategory.ProducedUnits];
            switch (typedRequirement.AffectedEntity)
            {
                case AffectedEntity.Subject:
                    StackingComponent<Sim> stackingComponent = context.Entity.GetComponent<StackingComponent<Sim>>();
                    if ((stackingComponent.StackingAttributes.TypeOfUnit & relationshipEntity.EntityController.HostTargetValidation.TargetingSchema) == 0)
                    {
                        RecordResult(validator, requirementData, context.Entity, false);
                        return false;
                    }

                    RelationshipState diplomacy;
                    switch (typedRequirement.RelationenshipEntity)
                    {
                        case RelationshipEntity.Sender:
                            diplomacy = context.EntityController.GetComponent<RelationshipComponent>().GetRelationship(relationshipEntity);
                            break;
                        case RelationshipEntity.Target:
                            diplomacy = relationshipEntity.GetComponent<RelationshipComponent>().GetRelationship(context.Entity);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    bool yieldRelationshipResult = diplomacy switch
                    {
                        RelationshipState.Allied => true,
                        RelationshipState.Neutral => true,
                        RelationshipState.Hostile => stackingComponent.StackingAttributes.PublicTransport,
                        _ => throw new ArgumentOutOfRangeException()
                    };

                    if (!yieldRelationshipResult)
                        return yieldRelationshipResult;


                    switch (typedRequirement.RelationenshipEntity)
                    {
                        case RelationshipEntity.Sender:
                            diplomacy = relationshipEntity.GetComponent<RelationshipComponent>().GetRelationship(context.Entity);
                            break;
                        case RelationshipEntity.Target:
                            diplomacy = context.EntityController.GetComponent<RelationshipComponent>().GetRelationship(relationshipEntity);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    // The second diplomacy direction also decides the result. A hostile relation
                    // needs both a free slot and public transport.
                    bool result = diplomacy switch
                    {
                        RelationshipState.Allied => inventoryComponent.VacantSlots > 0,
                        RelationshipState.Neutral => inventoryComponent.VacantSlots > 0,
                        RelationshipState.Hostile => inventoryComponent.VacantSlots > 0 && stackingComponent.StackingAttributes.PublicTransport,
                        _ => throw new ArgumentOutOfRangeException()
                    };


                    RecordResult(validator, requirementData, context.Entity, result);
                    return result;
                case AffectedEntity.Target:
                    inventoryComponent = relationshipEntity.GetComponent<MonitoredInventoryComponent>().Inventories[(int)EntityStorageCategory.ProducedUnits];
                    stackingComponent = relationshipEntity.GetComponent<StackingComponent<Sim>>();

                    if ((stackingComponent.StackingAttributes.TypeOfUnit & context.EntityController.HostTargetValidation.TargetingSchema) == 0)
                        return false;


                    switch (typedRequirement.RelationenshipEntity)
                    {
                        case RelationshipEntity.Sender:
                            diplomacy = relationshipEntity.GetComponent<RelationshipComponent>().GetRelationship(context.Entity);
                            break;
                        case RelationshipEntity.Target:
                            diplomacy = context.EntityController.GetComponent<RelationshipComponent>().GetRelationship(relationshipEntity);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    yieldRelationshipResult = diplomacy switch
                    {
                        RelationshipState.Allied => true,
                        RelationshipState.Neutral => true,
                        RelationshipState.Hostile => stackingComponent.StackingAttributes.PublicTransport,
                        _ => throw new ArgumentOutOfRangeException()
                    };

                    if (!yieldRelationshipResult)
                        return yieldRelationshipResult;


                    switch (typedRequirement.RelationenshipEntity)
                    {
                        case RelationshipEntity.Sender:
                            diplomacy = context.EntityController.GetComponent<RelationshipComponent>().GetRelationship(relationshipEntity);
                            break;
                        case RelationshipEntity.Target:
                            diplomacy = relationshipEntity.GetComponent<RelationshipComponent>().GetRelationship(context.Entity);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    result = diplomacy switch
                    {
                        RelationshipState.Allied => inventoryComponent.VacantSlots > 0,
                        RelationshipState.Neutral => inventoryComponent.VacantSlots > 0,
                        RelationshipState.Hostile => inventoryComponent.VacantSlots > 0 && stackingComponent.StackingAttributes.PublicTransport,
                        _ => throw new ArgumentOutOfRangeException()
                    };


                    RecordResult(validator, requirementData, context.Entity, result);
                    return result;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Instance wrapper that supplies the world's garrison position and this validator's
        /// pathfinding layer and grid.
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
                GameWorld.Instance.GarrisonLocatorServiceInstance.Position,
                mPathfindingGridLayer,
                mGridRect);
        }

        /// <summary>
        /// Unload succeeds when some cell scanned outward from the exit area's north-west corner
        /// can path to the exit position, and the inventory still has a vacant slot.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesCanUnloadTargetRequirement<TEntity, TComponent>(
            RequirementValidator<TEntity> validator,
            RequirementContext<TEntity> context,
            RequirementBase requirementData,
            Vector2 garrisonPosition,
            PathfindingGridLayer pathfindingGridlayer,
            GridRect gridRect)
            where TEntity : EntityType
            where TComponent : HostComponentBase<TEntity, TComponent>, new()
        {
            EntityRelativeRequirement typedRequirement = (EntityRelativeRequirement)requirementData;

            // Picks the subject itself or its host, depending on the relationship entity. This
            // requires a host component even when the subject is picked.
            Entity<TEntity> targetingEntity = VectorExtensions
                .FromValue(
                    typedRequirement.RelationenshipEntity,
                    context.Entity,
                    context.EntityController.GetComponent<HostComponentBase<TEntity>>().Host);

            if (targetingEntity != null)
            {
                ProductionComponentSchema productionComponentSchema =
                    targetingEntity.GetComponent<ProductionComponentSchema>();

                Inventory inventoryComponent =
                    productionComponentSchema.MonitoredInventory.Inventories[(int)EntityStorageCategory.ProducedUnits];

                // Subject unloads from its own position; Target unloads from the centre of the
                // exit area.
                Vector2 exitPosition = typedRequirement.AffectedEntity switch
                {
                    AffectedEntity.Subject => context.EntityController.GetComponent<EntityPositionComponent>().Position,
                    AffectedEntity.Target => productionComponentSchema.ExitGridLayer.AreaRect.CenterCoordinate,
                    _ => throw new ArgumentOutOfRangeException()
                };

                // The four scans run in order: +X, -X, +Y, -Y, each one cell width per step from
                // the corner. Each scan stops at the first pathable cell, or once the step leaves
                // the exit area's bounds on that axis.
                Vector2 scanPosition;
                Real cellWidth = gridRect.CellWidth;
                Vector2 northWestCoordinate = productionComponentSchema.ExitGridLayer.AreaRect.NorthWestCoordinate;
                bool result = false;
                
                //Test if we can move to the southeast
                scanPosition = northWestCoordinate;
                // do-while tests at least one step even if the first step already lies outside the
                // area.
                do
                {
                    scanPosition.X += cellWidth;
                    result = SatisfiesUnitCanPath(scanPosition, ref pathfindingGridlayer, exitPosition);
                } while (!result && productionComponentSchema.ExitGridLayer.AreaRect.IsInBoundsX(scanPosition));

                //Test if we can move to the southwest
                if (!result)
                {
                    scanPosition = northWestCoordinate;
                    do
                    {
                        scanPosition.X -= cellWidth;
                        result = SatisfiesUnitCanPath(scanPosition, ref pathfindingGridlayer, exitPosition);
                    } while (!result && productionComponentSchema.ExitGridLayer.AreaRect.IsInBoundsX(scanPosition));
                }

                //Test if we can move to the southeast by x axel
                if (!result)
                {
                    scanPosition = northWestCoordinate;
                    do
                    {
                        scanPosition.Y += cellWidth;
                        result = SatisfiesUnitCanPath(scanPosition, ref pathfindingGridlayer, exitPosition);
                    } while (!result && productionComponentSchema.ExitGridLayer.AreaRect.IsInBoundsY(scanPosition));
                }

                //Test if we can move to the northeast
                if (!result)
                {
                    scanPosition = northWestCoordinate;
                    do
                    {
                        scanPosition.Y -= cellWidth;
                        result = SatisfiesUnitCanPath(scanPosition, ref pathfindingGridlayer, exitPosition);
                    } while (!result && productionComponentSchema.ExitGridLayer.AreaRect.IsInBoundsY(scanPosition));
                }

                // A found path is not enough on its own; the produced-units inventory must also
                // have a vacant slot.
                result &= 
                    inventoryComponent.VacantSlots > 0;

                RecordResult(validator, requirementData, context.Entity, result);
                return result;
            }

            RecordResult(validator, requirementData, context.Entity, false);
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SatisfiesInVisionRequirement(
            RequirementValidator<Sim> validator, 
            RequirementContext<Sim> context, 
            RequirementBase requirementData)
        {
            InVisionRequirement typedRequirement = (InVisionRequirement)requirementData;
            // Enemy and ally line-of-sight checks use the fog-of-war sight range. In-vision and
            // not-in-vision only test whether any spot state bit is set.
            bool result = typedRequirement.VisionState switch
            {
                RequiredVisionState.IsInEnemyLOS => mSightChecker.IsVisibleToAnyEnemy(context.Entity, FogOfWar.LineOfSightRange),
                RequiredVisionState.IsInAllyLOS => mSightChecker.IsVisibleToAnyAlly(context.Entity, FogOfWar.LineOfSightRange),
                RequiredVisionState.IsInVision => context.Entity.GetComponent<EntityFogOfWarComponent>().SpotState > 0,
                RequiredVisionState.IsNotInVision => context.Entity.GetComponent<EntityFogOfWarComponent>().SpotState == 0,
                _ => false
            };
            
            RecordResult(validator, requirementData, context.Entity, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesEntityBlueprintRequirement(
            RequirementValidator<Sim> validator,
            RequirementContext<Sim> context,
            RequirementBase requirementData)
        {
            EntityBlueprintRequirement typedRequirement = (EntityBlueprintRequirement)requirementData;
            EntityBlueprintComponent entityBlueprintComponent = context.Entity.GetComponent<EntityBlueprintComponent>();

            // Without a specific blueprint, the requirement compares lookup tables. An entity with
            // no lookup component gives null, so it only matches a requirement whose table is also
            // null.
            bool result = typedRequirement.RequireSpecificBlueprint
                ? typedRequirement.Blueprint.BlueprintIdentifier == entityBlueprintComponent.Blueprint.BlueprintIdentifier
                : typedRequirement.LookupTable == entityBlueprintComponent.GetOptionalComponent<EntityLookupComponent>()?.LookupTable;
            
            RecordResult(validator, requirementData, context.Entity, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesScriptRequirement(
            RequirementValidator<Sim> validator,
            RequirementContext<Sim> context,
            RequirementBase requirementData)
        {
            LuaScriptRequirement typedRequirement = (LuaScriptRequirement)requirementData;
            // The getter picks which script to run for this entity; the delegate runs it and
            // returns the requirement result.
            LuaScript luaScript = typedRequirement.LuaScriptGetter(context.Entity);
            sScriptRequirementResult = typedRequirement.SatisfiesRequirementDelegate(luaScript);

            RecordResult(validator, requirementData, context.Entity, sScriptRequirementResult);
            return sScriptRequirementResult;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesAdjacencyRequirement(
            RequirementValidator<Sim> validator,
            RequirementContext<Sim> context,
            RequirementBase requirementData)
        {
            AdjacencyRequirement typedRequirement = (AdjacencyRequirement)requirementData;

            bool result = context.Entity.Access.UserData.AdjacentEntities.Contains(typedRequirement.Blueprint.BlueprintIdentifier);

            RecordResult(validator, requirementData, context.Entity, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesStatusRequirement(
            RequirementValidator<Sim> validator,
            RequirementContext<Sim> context,
            RequirementBase requirementData)
        {
            // All minute values are converted into sim time using the ticks-per-real-minute rate,
            // so the same number of minutes scales with that rate.
            TimedStatusRequirement typedRequirement = (TimedStatusRequirement)requirementData;
            RealSimTimeComponent simTimeComponent = GameWorld.Instance.SimulationController.GetComponent<RealSimTimeComponent>();

            // Each maintained-time case passes a pair of timer types. The first type chooses which
            // timer to read; the second chooses the comparison in
            // SatisfiesStatusWithMaintainedTime.
            bool result = typedRequirement.TimerType switch
            {
                TimerType.MaintainedTime => SatisfiesStatusWithMaintainedTime(
                    context.Entity,
                    typedRequirement.StatusState,
                    typedRequirement.MinutesTime.ToSimQ64(simTimeComponent.TicksInRealMinute),
                    TimerType.MaintainedTime,
                    TimerType.RemainingTime,
                    true,
                    false),
                TimerType.RemainingTime => SatisfiesStatusWithMaintainedTime(
                    context.Entity,
                    typedRequirement.StatusState,
                    typedRequirement.MinutesTime.ToSimQ64(simTimeComponent.TicksInRealMinute),
                    TimerType.RemainingTime,
                    TimerType.MaintainedTime,
                    true,
                    false),
                TimerType.TimeWithinMaintainedTimeWindow => SatisfiesStatusWithMaintainedTime(
                    context.Entity,
                    typedRequirement.StatusState,
                    typedRequirement.MinutesTime.ToSimQ64(simTimeComponent.TicksInRealMinute),
                    TimerType.TimeWithinMaintainedTimeWindow,
                    TimerType.TimeBeforeMaintainedTimeWindow,
                    true,
                    false),
                TimerType.TimeBeforeMaintainedTimeWindow => SatisfiesStatusWithMaintainedTime(
                    context.Entity,
                    typedRequirement.StatusState,
                    typedRequirement.MinutesTime.ToSimQ64(simTimeComponent.TicksInRealMinute),
                    TimerType.TimeBeforeMaintainedTimeWindow,
                    TimerType.TimeWithinMaintainedTimeWindow,
                    true,
                    false),
                TimerType.TimeDuringMaintainedTimeWindow => SatisfiesStatusWithMaintainedTime(
                    context.Entity,
                    typedRequirement.StatusState,
                    typedRequirement.MinutesTime.ToSimQ64(simTimeComponent.TicksInRealMinute),
                    TimerType.TimeDuringMaintainedTimeWindow,
                    TimerType.TimeBeforeMaintainedTimeWindow,
                    true,
                    false),
                TimerType.TimeToAccumulate => SatisfiesStatusWithinTime(
                    context.Entity,
                    typedRequirement.StatusState,
                    TimerType.TimeToAccumulate,
                    typedRequirement.MinutesTime.ToSimQ64(simTimeComponent.TicksInRealMinute)),
                TimerType.TimeExpended => SatisfiesStatusWithinTime(
                    context.Entity,
                    typedRequirement.StatusState,
                    TimerType.TimeExpended,
                    typedRequirement.MinutesTime.ToSimQ64(simTimeComponent.TicksInRealMinute)),
                _ => throw new ArgumentOutOfRangeException()
            };

            RecordResult(validator, requirementData, context.Entity, result);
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

            // A positive override radius wins; zero or a negative value falls back to the entity's
            // default RVO radius.
            MFixed proximity = typedRequirement.ProximityRadiusOverride.Sign() > 0
                ? typedRequirement.ProximityRadiusOverride
                : context.Entity.GetComponent<UnitSizeComponent>().RvoSettings.DefaultRvoRadius;

            // Sender compares against allied units and Target against enemy units.
            Entity<Sim>[] comparingEntities = typedRequirement.RelationenshipEntity switch
            {
                RelationshipEntity.Sender => context.Entity.GetComponent<RelationshipComponent>().AllAlliedUnits,
                RelationshipEntity.Target => context.Entity.GetComponent<RelationshipComponent>().AllEnemyUnits,
                _ => throw new ArgumentOutOfRangeException()
            };

            // Refills the shared scratch collection with entities in range.
            mEntityProximityService.FillEntitiesInRange(context.Entity, comparingEntities, proximity, sEntityCollectionScratchpad);

            // A blueprint identifier of zero means any blueprint counts, so the whole in-range
            // count is used.
            if (typedRequirement.BlueprintIdentifier != 0)
            {
                for (int i = 0; i < sEntityCollectionScratchpad.Count; i++)
                {
                    Entity<Sim> entity = sEntityCollectionScratchpad[i];
                    if (entity.GetComponent<EntityBlueprintComponent>().Blueprint.BlueprintIdentifier !=
                        typedRequirement.BlueprintIdentifier) continue;

                    // Counting stops once the required count is reached, because more matches
                    // cannot change the result.
                    if (++resultCount >= typedRequirement.CountRequired)
                        break;
                }
            }
            else
                resultCount += sEntityCollectionScratchpad.Count;

            bool result = resultCount >= typedRequirement.CountRequired;
            RecordResult(validator, requirementData, context.Entity, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SatisfiesAbilityOrderRequirement(
            RequirementValidator<Sim> validator,
            RequirementContext<Sim> context,
            RequirementBase requirementData)
        {
            Entity<Sim> targetingEntity = context.Entity;

            AbilityOrderRequirement typedRequirement = (AbilityOrderRequirement)requirementData;
            ProductionComponentSchema productionComponentSchema = targetingEntity.GetComponent<ProductionComponentSchema>();
            // Chooses between the subject and the owning entity of its production schema; requires
            // a production component on the subject.
            Entity<Sim> producingEntity = VectorExtensions
                .FromValue(typedRequirement.RelationenshipEntity, targetingEntity, productionComponentSchema.OwningEntity);

            bool result =
                producingEntity.GetComponent<EntityAbilityComponent>().HasQueuedAbilityCommand;

            RecordResult(validator, requirementData, context.Entity, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SatisfiesAbilityStateRequirement(
            RequirementValidator<Sim> validator,
            RequirementContext<Sim> context,
            RequirementBase requirementData)
        {
            Entity<Sim> targetingEntity = context.Entity;

            AbilityStateRequirement typedRequirement = (AbilityStateRequirement)requirementData;
            ProductionComponentSchema productionComponentSchema = targetingEntity.GetComponent<ProductionComponentSchema>();

            Entity<Sim> producingEntity = VectorExtensions
                .FromValue(typedRequirement.RelationenshipEntity, targetingEntity, productionComponentSchema.OwningEntity);

            // IsProducing is defined here as not idle; an unknown state yields false.
            bool result = typedRequirement.AbilityState switch
            {
                RequiredAbilityState.IsIdle => producingEntity.GetComponent<EntityAbilityComponent>().IsIdle,
                RequiredAbilityState.IsProducing => !producingEntity.GetComponent<EntityAbilityComponent>().IsIdle,
                _ => false
            };

            RecordResult(validator, requirementData, context.Entity, result);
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

            // Subject checks the subject's own AI group. Otherwise the subject's target is used,
            // and only when its target identifier shares a bit with the requirement. A missing
            // group yields false.
            if (typedRequirement.AffectedEntity == AffectedEntity.Subject)
            {
                AIGroupComponent<Sim> targetedGroupComponent = context.Entity.GetOptionalComponent<AIGroupComponent<Sim>>();
                if (targetedGroupComponent != null)
                {
                    result = DoesMeetOperationType(
                        targetedGroupComponent.Group.SelectedMembers.Count,
                        typedRequirement.AmountToGroup,
                        typedRequirement.OperationType);
                }

                RecordResult(validator, requirementData, context.Entity, result);
                return result;
            }

            // This is a required component, so the subject must have a target component and a
            // non-null target on this path.
            IEntityTargetComponent<Sim> entityTarget = context.Entity.GetRequiredComponent<IEntityTargetComponent<Sim>>();
            if ((entityTarget.Target.Access.UserData.TargetIdentifier & typedRequirement.TargetIdentifier) != 0)
            {
                AIGroupComponent<Sim> targetableGroupComponent = entityTarget.Target.GetOptionalComponent<AIGroupComponent<Sim>>();
                if (targetableGroupComponent != null)
                {
                    result = DoesMeetOperationType(
                        targetableGroupComponent.Group.SelectedMembers.Count,
                        typedRequirement.AmountToGroup,
                        typedRequirement.OperationType);
                }
            }

            RecordResult(validator, requirementData, context.Entity, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SatisfiesAIGroupMemberSpreadRequirement(
            RequirementValidator<Sim> validator,
            RequirementContext<Sim> context,
            RequirementBase requirementData)
        {
            // Every selected group member must pass the spread check. The loop stops at the first
            // failure, and an empty group stays false.
            AIGroupMemberSpreadRequirement typedRequirement = (AIGroupMemberSpreadRequirement)requirementData;

            AIGroupComponent<Sim> groupComponent = GetFromScopeOfControl(context.Entity, typedRequirement.ScopeOfControl, out Entity<Sim> entity);
            // A missing group returns without RecordResult.
            if (groupComponent == null)
                return false;

            GridFrustumComponent groupFrustumComponent = entity.GetComponent<GridFrustumComponent>();
            Vector2 groupDestination = entity.GetComponent<UnitFormationComponent>().DestinationCoordinates;
            // The spread area is computed from the scope entity, not from each member.
            AIFrustum areaOfSpread = groupFrustumComponent.AreaOfSpread(entity);

            Collection<Entity<Sim>> groupMembers = groupComponent.Group.SelectedMembers;
            bool result = false;

            for (int i = 0; i < groupMembers.Count; ++i)
            {
                Entity<Sim> member = groupMembers[i];
                Vector2 memberPos = member.GetComponent<EntityPositionComponent>().Position;
                // MustBeWithin tests the member inside the area or near the destination; otherwise
                // the test is inverted. For Aggregate, within means distance less than the check
                // distance and outside means greater than or equal to it.
                if (typedRequirement.MemberCheck == AIMemberCheck.MustBeWithin)
                {
                    result = typedRequirement.SpreadRequested switch
                    {
                        AIGroupSpread.Unspecified => false, // well this should never happen - just put it here so never leave anything returning
                        AIGroupSpread.Spread => areaOfSpread.InsideFrustum(memberPos),
                        AIGroupSpread.Tight => areaOfSpread.InsideFrustumExact(memberPos),
                        AIGroupSpread.Loose => areaOfSpread.InsideFrustum(memberPos),
                        AIGroupSpread.Aggregate => Vector2.Distance(memberPos, groupDestination).LessThan(typedRequirement.AggregateCheckDistance),
                        _ => throw new ArgumentOutOfRangeException()
                    };
                }
                else
                {
                    result = typedRequirement.SpreadRequested switch
                    {
                        AIGroupSpread.Unspecified => false, // well this should never happen - just put it here so never leave anything returning
                        AIGroupSpread.Spread => !areaOfSpread.InsideFrustum(memberPos),
                        AIGroupSpread.Tight => !areaOfSpread.InsideFrustumExact(memberPos),
                        AIGroupSpread.Loose => !areaOfSpread.InsideFrustum(memberPos),
                        AIGroupSpread.Aggregate => Vector2.Distance(memberPos, groupDestination).GreaterThanOrEqualTo(typedRequirement.AggregateCheckDistance),
                        _ => throw new ArgumentOutOfRangeException()
                    };
                }

                if (!result)
                    break;
            }


            RecordResult(validator, requirementData, context.Entity, result);
            return result;

            // Resolves the entity whose AI group is used: the subject, its representative if it
            // has one, or its owning commander. The resolved entity is also returned through the
            // out parameter.
            static AIGroupComponent<Sim> GetFromScopeOfControl(
                Entity<Sim> entity,
                ScopeOfControl scopeOfControl,
                out Entity<Sim> group)
            {
                Entity<Sim> representative = null;
                switch (scopeOfControl)
                {
                    case ScopeOfControl.Subject:
                        group = entity;
                        break;
                    case ScopeOfControl.Representative:
                        EntityOwnerComponent ownerComponent = entity.GetComponent<EntityOwnerComponent>();
                        if (ownerComponent.HasRepresentative)
                        { // Units that are grouped, have a semi representative

                            representative = ownerComponent.Representative;
                            group = representative;
                        }
                        else
                        {
                            group = entity;
                        }

                        break;
                    case ScopeOfControl.Commander:
                        group = entity.GetComponent<EntityOwnerComponent>().Owner;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                return group.GetOptionalComponent<AIGroupComponent<Sim>>();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SatisfiesAIGroupMemberAbilityToExecuteRequirement(
            RequirementValidator<Sim> validator,
            RequirementContext<Sim> context,
            RequirementBase requirementData)
        {
            AIGroupMemberAbilityToExecuteRequirement typedRequirement = (AIGroupMemberAbilityToExecuteRequirement)requirementData;

            // The group execution check uses the nested requirement, not this requirement.
            bool groupIsExecuting = this.SatisfiesEntityIsExecutingAbilityOrderRequirement(validator, context, typedRequirement.AIGroupIsExecutingRequirment);
            // Attack, SeekAndDestroy and TakeAndHold need both group and member to be executing.
            // Defend, HoldPosition and unknown modes always pass, and Regroup never does.
            bool modeAllows = typedRequirement.AIMode switch
            {
                AIMode.Attack => groupIsExecuting && this.SatisfiesEntityIsExecutingAbilityOrderRequirement(validator, context, typedRequirement.MemberIsExecutingMustBe),
                AIMode.Defend => true,
                AIMode.Regroup => false,
                AIMode.SeekAndDestroy => groupIsExecuting && this.SatisfiesEntityIsExecutingAbilityOrderRequirement(validator, context, typedRequirement.MemberIsExecutingMustBe),
                AIMode.TakeAndHold => groupIsExecuting && this.SatisfiesEntityIsExecutingAbilityOrderRequirement(validator, context, typedRequirement.MemberIsExecutingMustBe),
                AIMode.HoldPosition => true,
                _ => true
            };

            RecordResult(validator, requirementData, context.Entity, modeAllows);
            return modeAllows;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SatisfiesAIBuildTrackerRequirement(
            RequirementValidator<Sim> validator,
            RequirementContext<Sim> context,
            RequirementBase requirementData)
        {
            Faction<Sim> friendlyFaction = context.Entity.GetComponent<EntityOwnerComponent>().OwningFaction;
            AIBuildingTracker activeAIBuildTracker = friendlyFaction.AIBuildingTracker;

            AIBuildTrackerRequirement typedRequirement = (AIBuildTrackerRequirement)requirementData;
            // A buildable preference matches on either the blueprint identifier or the lookup
            // table; the entry is skipped only when both differ.
            foreach (AIBuildPreference element in activeAIBuildTracker.BuildablePreferences)
            {
                if (
                    typedRequirement.BlueprintIdentifier != element.Attributes.EntityBlueprintIdentifier &&
                    typedRequirement.LookupTable != element.Attributes.LookupTable)
                    continue;

                RecordResult(validator, requirementData, context.Entity, true);
                return true;
            }

            RecordResult(validator, requirementData, context.Entity, false);
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SatisfiesAICommanderTechCountRequirement(
            RequirementValidator<Sim> validator,
            RequirementContext<Sim> context,
            RequirementBase requirementData)
        {
            AICommanderTechCountRequirement typedRequirement = (AICommanderTechCountRequirement)requirementData;

            Faction<Sim> friendlyFaction = context.Entity.GetComponent<EntityOwnerComponent>().OwningFaction;
            Commander<Sim> friendlyCommander = friendlyFaction.CommanderForAI;

            // With no tech count rule, the commander must have zero techs.
            bool result = typedRequirement.TechCountRequirement.HasValue
                ? typedRequirement.TechCountRequirement.Value.Satisfied(friendlyCommander.TechCount)
                : friendlyCommander.TechCount == 0;

            RecordResult(validator, requirementData, context.Entity, result);
            return result;
        }

        /// <summary>
        /// Relative entity is resolved first, then the production owner of it, so the relative
        /// entity needs a production component.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SatisfiesEntityIsExecutingAbilityOrderRequirement(
            RequirementValidator<Sim> validator,
            RequirementContext<Sim> context,
            RequirementBase requirementData)
        {
            Entity<Sim> targetingEntity = validator.FindRelativeEntity(context.Entity, requirementData);
            if (targetingEntity == null)
            {
                RecordResult(validator, requirementData, context.Entity, false);
                return false;
            }

            AbilityOrderRequirement typedRequirement = (AbilityOrderRequirement)requirementData;
            ProductionComponentSchema productionComponentSchema = targetingEntity.GetComponent<ProductionComponentSchema>();
            Entity<Sim> producingEntity = VectorExtensions
                .FromValue(typedRequirement.RelationenshipEntity, targetingEntity, productionComponentSchema.OwningEntity);

            bool result =
                producingEntity.EntityController.GetComponent<EntityAbilityComponent>().HasQueuedAbilityCommand;
            RecordResult(validator, requirementData, context.Entity, result);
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
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DoesMeetOperationType(Real baseValue, Real compareValue, OperationType operation)
        {
            return operation switch
            {
                OperationType.LessThan => baseValue.LessThan(compareValue),
                OperationType.GreaterThan => baseValue.GreaterThan(compareValue),
                OperationType.EqualTo => baseValue == compareValue,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Finds the first status element matching the required state and compares the timer chosen
        /// by trueTimerType with the duration. Missing statuses return falseTimerDefaultResult.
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
            EntityStatusComponent entityStatusComponent = entity.GetComponent<EntityStatusComponent>();

            int statusCount = entityStatusComponent.StatusStates.Count;
            // An entity with no statuses, or without the required one active, gets the false
            // default.
            if (statusCount == 0)
                return falseTimerDefaultResult;

            if (!entityStatusComponent.CurrentStates.Contains(statusRequirement))
                return falseTimerDefaultResult;

            for (int i = 0; i < statusCount; i++)
            {
                EntityStatusElement element = entityStatusComponent.StatusStates[i];
                if (statusRequirement != element.StatusState)
                    continue;

                Real remainingTime = element.Timers[(int)trueTimerType];

                // The comparison is chosen by falseTimerType. Maintained and remaining use at
                // least, before-window uses greater-than, and the within or during windows use
                // less-than.
                return falseTimerType switch
                {
                    TimerType.MaintainedTime => SatisfiesAtLeast(remainingTime),
                    TimerType.RemainingTime => SatisfiesAtLeast(remainingTime),
                    TimerType.TimeWithinMaintainedTimeWindow => SatisfiesLessThan(remainingTime),
                    TimerType.TimeBeforeMaintainedTimeWindow => SatisfiesGreaterThan(remainingTime),
                    TimerType.TimeDuringMaintainedTimeWindow => SatisfiesLessThan(remainingTime),
                    _ => throw new ArgumentOutOfRangeException()
                };
            }

            return false;

            [DebuggerHidden]
            bool SatisfiesAtLeast(Real remainingTime)
            {
                return remainingTime >= durationRequirement;
            }

            [DebuggerHidden]
            bool SatisfiesLessThan(Real remainingTime)
            {
                return remainingTime.LessThan(durationRequirement);
            }

            [DebuggerHidden]
            bool SatisfiesGreaterThan(Real remainingTime)
            {
                return remainingTime.GreaterThan(durationRequirement);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool SatisfiesStatusWithinTime(
            Entity<Sim> entity,
            EntityStatusState statusRequirement,
            TimerType timerType,
            Real durationRequirement)
        {
            // Currently returns false whether or not statuses exist.
            EntityStatusComponent entityStatusComponent = entity.GetComponent<EntityStatusComponent>();

            int statusCount = entityStatusComponent.StatusStates.Count;
            if (statusCount == 0)
                return false;

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool SatisfiesAIGroupDestinationRequirement(
            AIGroupComponent<Sim> groupComponent,
            AIGroupStatusState statusRequiredState)
        {
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool SatisfiesAIGroupTargetRequirement(
            AIGroupComponent<Sim> groupComponent,
            AIGroupStatusState statusRequiredState)
        {
            return false;
        }
    }
}

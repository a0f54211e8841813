using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pathfinding;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The simulation's requirement validator: the handlers of the requirement kinds whose state
    /// this version keeps on its entities (tags, inventories, blueprint, mode, lifetime stage,
    /// being alive, diplomacy towards the contextual commander), beside the And/Or/Not/None
    /// composites of the base. A kind with no handler here counts as satisfied (see
    /// RequirementValidator). The other kinds' handlers of the first commit read another game's
    /// data (power storages, rosters, fog of war and sight, relationship and logistics
    /// components, harvesters, injectors, loading, timed statuses, Lua script requirements,
    /// production schemas, AI groups and build trackers) and are not kept.
    /// </summary>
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

        private readonly PathfindingGridLayer mPathfindingGridLayer;
        private readonly GridRect mGridRect;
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
            SupportedRequirements.Add(typeof(TagRequirement), SatisfiesTagRequirement<Sim>);
            SupportedRequirements.Add(typeof(InventoryRequirement), SatisfiesInventoryRequirement<Sim>);
            SupportedRequirements.Add(typeof(EntityBlueprintRequirement), SatisfiesEntityBlueprintRequirement);
            SupportedRequirements.Add(typeof(EntityModeRequirement), SatisfiesEntityModeRequirement<Sim, EntityModeComponent>);
            SupportedRequirements.Add(typeof(EntityLifetimeStageRequirement), SatisfiesEntityLifetimeStageRequirement<Sim>);
            SupportedRequirements.Add(typeof(EntityAliveRequirement), SatisfiesEntityAliveRequirement<Sim>);
            SupportedRequirements.Add(typeof(EntityDiplomacyStateRequirement), SatisfiesEntityDiplomacyStateRequirement<Sim>);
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

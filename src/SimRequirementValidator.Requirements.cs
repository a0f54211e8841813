using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// The simulation's requirement validator: the handlers of the requirement kinds whose state
    /// this version keeps on its entities (tags, inventories, blueprint, mode, lifetime stage),
    /// beside the And/Or/Not/None composites of the base. A kind with no handler here counts as
    /// satisfied (see RequirementValidator).
    /// </summary>
    public sealed class SimRequirementValidator : RequirementValidator<Sim>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SimRequirementValidator()
        {
            SupportedRequirements.Add(typeof(TagRequirement), SatisfiesTagRequirement);
            SupportedRequirements.Add(typeof(InventoryRequirement), SatisfiesInventoryRequirement);
            SupportedRequirements.Add(typeof(EntityBlueprintRequirement), SatisfiesEntityBlueprintRequirement);
            SupportedRequirements.Add(typeof(EntityModeRequirement), SatisfiesEntityModeRequirement);
            SupportedRequirements.Add(typeof(EntityLifetimeStageRequirement), SatisfiesEntityLifetimeStageRequirement);
        }

        /// <summary>
        /// The relation description is walked from the subject; a walk that finds nothing gives
        /// null, so the check fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Entity<Sim> FindRelativeEntity(Entity<Sim> subject, RequirementBase requirementData)
        {
            Entity<Sim> relativeEntity;
            return EntityRelationHelper<Sim>.TryFindRelativeEntity(subject, requirementData.RelativeEntity, out relativeEntity) ? relativeEntity : null;
        }

        /// <summary>
        /// Every filter must hold: a Required tag must be on the subject, an Excluded one must not.
        /// A subject without tags has none of them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool SatisfiesTagRequirement(RequirementValidator<Sim> validator, RequirementContext<Sim> context, RequirementBase requirementData)
        {
            TagRequirement typedRequirement = (TagRequirement)requirementData;
            TagsComponent<Sim> tags = context.SubjectEntity == null ? null : context.SubjectEntity.GetComponent<TagsComponent<Sim>>();
            bool result = true;
            if (typedRequirement.TagsFilter != null)
            {
                foreach (TagFilter filter in typedRequirement.TagsFilter)
                {
                    bool hasTag = tags != null && tags.Contains(filter.Tag.Target);
                    if (hasTag != (filter.FilterState == TagFilterState.Required))
                    {
                        result = false;
                        break;
                    }
                }
            }
            return RecordResult(validator, requirementData, result);
        }

        /// <summary>
        /// The subject's inventory of the given kind compared with Value: its amount, or its fill
        /// in percent of its cap. A subject without that inventory has nothing to measure and
        /// fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool SatisfiesInventoryRequirement(RequirementValidator<Sim> validator, RequirementContext<Sim> context, RequirementBase requirementData)
        {
            InventoryRequirement typedRequirement = (InventoryRequirement)requirementData;
            Inventory inventory = context.SubjectEntity == null ? null : StoreHelper<Sim>.GetInventoryForEntity(context.SubjectEntity, typedRequirement.Inventory.Target);
            bool result = false;
            if (inventory != null)
            {
                Real amount = typedRequirement.ValueMode == InventoryRequirement.ValueType.PercentageOfMaximum
                    ? inventory.PercentFull * 100
                    : inventory.CurrentAmount;
                result = Compare(amount, typedRequirement.Value, typedRequirement.ComparisonMode);
            }
            return RecordResult(validator, requirementData, result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool SatisfiesEntityBlueprintRequirement(RequirementValidator<Sim> validator, RequirementContext<Sim> context, RequirementBase requirementData)
        {
            EntityBlueprintRequirement typedRequirement = (EntityBlueprintRequirement)requirementData;
            EntityInitializationComponent<Sim> initialization = context.SubjectEntity == null ? null : context.SubjectEntity.GetComponent<EntityInitializationComponent<Sim>>();
            bool result = initialization != null && initialization.Blueprint != null && initialization.Blueprint == typedRequirement.Blueprint.Target;
            return RecordResult(validator, requirementData, result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool SatisfiesEntityModeRequirement(RequirementValidator<Sim> validator, RequirementContext<Sim> context, RequirementBase requirementData)
        {
            EntityModeRequirement typedRequirement = (EntityModeRequirement)requirementData;
            EntityModeComponent mode = context.SubjectEntity == null ? null : context.SubjectEntity.GetComponent<EntityModeComponent>();
            bool result = mode != null && mode.EntityMode == typedRequirement.Mode;
            return RecordResult(validator, requirementData, result);
        }

        /// <summary>
        /// The stages are ordered, so the subject's current stage is compared with the required one
        /// by the requirement's operation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool SatisfiesEntityLifetimeStageRequirement(RequirementValidator<Sim> validator, RequirementContext<Sim> context, RequirementBase requirementData)
        {
            EntityLifetimeStageRequirement typedRequirement = (EntityLifetimeStageRequirement)requirementData;
            EntityInitializationComponent<Sim> initialization = context.SubjectEntity == null ? null : context.SubjectEntity.GetComponent<EntityInitializationComponent<Sim>>();
            bool result = initialization != null && Compare((int)initialization.CurrentLifetimeStage, (int)typedRequirement.LifetimeStage, typedRequirement.Operation);
            return RecordResult(validator, requirementData, result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool Compare(Real value, Real reference, OperationType operation)
        {
            switch (operation)
            {
                case OperationType.EqualTo:
                    return value == reference;
                case OperationType.GreaterThan:
                    return value > reference;
                case OperationType.LessThan:
                    return value < reference;
                case OperationType.GreaterThanOrEqualTo:
                    return value >= reference;
                case OperationType.LessThanOrEqualTo:
                    return value <= reference;
                case OperationType.NotEqualTo:
                    return value != reference;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A failed requirement adds its failure reason, when it has one, to the reasons the caller
        /// reads before they are cleared.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool RecordResult(RequirementValidator<Sim> validator, RequirementBase requirementData, bool result)
        {
            if (!result && requirementData.FailureReason != null && requirementData.FailureReason.IsValid)
            {
                validator.FailureReasons.Add(requirementData.FailureReason.Target);
            }
            return result;
        }
    }
}

using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pathfinding;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Whether a target passes a target filter (TargetFilterAttributes): the kind of target, the
    /// alliance between the targeting entity's commander and the target, the target being
    /// targetable (alive, with vitals, not suspended) and damaged where asked, the filter's
    /// requirements, and for a position the pathable, in-bounds and buildable filters.
    /// </summary>
    public static class TargetHelper<TEntity> where TEntity : EntityType
    {
        /// <summary>
        /// These fields are shared per TEntity and are set by Initialize. sInitialized is written
        /// but never read here.
        /// </summary>
        static GameAttributes sGameAttributes;
        static RequirementValidator<TEntity> sRequirementValidator;
        static PathfindingGridLayer sPathfindingGridLayer;
        static GridRect sGridRect;

        static bool sInitialized;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initialize(
            GameAttributes gameAttributes,
            RequirementValidator<TEntity> requirementValidator,
            PathfindingGridLayer pathfindingGridLayer,
            GridRect gridRect)
        {
            sGameAttributes = gameAttributes;
            sRequirementValidator = requirementValidator;
            sPathfindingGridLayer = pathfindingGridLayer;
            sGridRect = gridRect;
            sInitialized = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Shutdown()
        {
            sInitialized = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TargetMeetsRequirements<TWeaponComponent>(
            Entity<TEntity> targetingEntity,
            Entity<TEntity> targetingCommander,
            Target<TEntity> target,
            TargetFilterAttributes targetFilter,
            TargetRequirements neededRequirements,
            bool clearFailureReasonsOnCompletion = true)
            where TWeaponComponent : WeaponComponentBase<TEntity, TWeaponComponent>, new()
        {
            if (!target.TargetIsValid)
            {
                return false;
            }

            if ((neededRequirements & TargetRequirements.TargetType) != 0 && !DoesTargetPassTargetTypeFilter(targetFilter, target))
            {
                return false;
            }

            if (target.UseTargetEntity)
            {
                var targetEntity = target.TargetEntity;

                if (!targetEntity.IsAlive)
                {
                    // A target is invalid if it is not alive.

                    return false;
                }

                return TargetEntityMeetsRequirements<TWeaponComponent>(
                    targetingEntity,
                    targetingCommander,
                    targetEntity,
                    targetFilter,
                    neededRequirements,
                    clearFailureReasonsOnCompletion);
            }
            else
            {
                return TargetPositionMeetsRequirements(
                    targetingEntity,
                    targetingCommander,
                    target.TargetPosition,
                    targetFilter,
                    clearFailureReasonsOnCompletion);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TargetEntityMeetsRequirements<TWeaponComponent>(
            Entity<TEntity> targetingEntity,
            Entity<TEntity> targetingCommander,
            Entity<TEntity> targetEntity,
            TargetFilterAttributes targetFilter,
            TargetRequirements neededRequirements,
            bool clearFailureReasonsOnCompletion = true)
            where TWeaponComponent : WeaponComponentBase<TEntity, TWeaponComponent>, new()
        {
            // The filters run from cheapest to most expensive, and the first failure ends the
            // check.
            if ((neededRequirements & TargetRequirements.Alliance) != 0 && !DoesEntityPassAllianceFilter(targetFilter, targetEntity, targetingCommander))
            {
                return false;
            }

            if ((neededRequirements & TargetRequirements.Targetability) != 0 && !DoesEntityPassTargetabilityFilter(targetFilter, targetingEntity, targetEntity))
            {
                return false;
            }

            if (!DoesEntityPassDamageFilter(targetFilter, targetEntity))
            {
                return false;
            }

            // With no validator or no requirement, the filters above decide the result.
            RequirementBase targetEntityRequirement = targetFilter.TargetEntityRequirement;
            if (sRequirementValidator == null || targetEntityRequirement == null)
            {
                return true;
            }

            if (!RequirementHelper<TEntity>.CheckRequirements(
                    sRequirementValidator,
                    new RequirementContext<TEntity>(targetEntity, targetingCommander),
                    targetEntityRequirement,
                    true,
                    clearFailureReasonsOnCompletion))
            {
                return false;
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TargetPositionMeetsRequirements(
            Entity<TEntity> targetingEntity,
            Entity<TEntity> targetingCommander,
            Vector3 targetPosition,
            TargetFilterAttributes targetFilter,
            bool clearFailureReasonsOnCompletion = true)
        {
            // The cell is worked out from the ground plane only, so the height of the target is
            // ignored.
            var position = new Vector2(targetPosition.X, targetPosition.Z);

            if (sGridRect != null && !targetFilter.AllowOutOfBoundsPosition && !sGridRect.Contains(position))
            {
                return false;
            }

            var cellID = sGridRect != null ? sGridRect.GetCellID(position) : default;

            if (!DoesPositionPassUnpathableFilter(position, cellID, targetFilter) ||
                !DoesPositionPassBuildableFilter(position, cellID, targetFilter))
            {
                return false;
            }

            RequirementBase targetPositionRequirement = targetFilter.TargetPositionRequirement;
            if (sRequirementValidator == null || targetPositionRequirement == null)
            {
                return true;
            }

            return RequirementHelper<TEntity>.CheckRequirements(
                sRequirementValidator,
                new RequirementContext<TEntity>(targetingEntity, targetingCommander),
                targetPositionRequirement,
                true,
                clearFailureReasonsOnCompletion);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DoesPositionPassUnpathableFilter(
            Vector2 position,
            GridCellID cellID,
            TargetFilterAttributes targetFilter)
        {
            // The filter is off when the filter allows unpathable positions, or there is no
            // pathfinding grid.
            if (targetFilter.AllowUnpathablePosition || sPathfindingGridLayer == null)
            {
                return true;
            }

            return !sPathfindingGridLayer.IsBlocked(cellID);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DoesPositionPassBuildableFilter(
            Vector2 position,
            GridCellID cellID,
            TargetFilterAttributes targetFilter)
        {
            // The filter is off unless the filter names a layer to build on. The ground that can
            // be built on is the ground the pathfinding grid does not block (a building standing
            // there blocks it too, as it marks the map's UnbuildableGridLayer, which the
            // construction check reads).
            if (targetFilter.LayerMustAbleToBuildOn == ConstructionLayer.None || sPathfindingGridLayer == null)
            {
                return true;
            }

            return !sPathfindingGridLayer.IsBlocked(cellID);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DoesEntityPassAllianceFilter(
            TargetFilterAttributes targetFilterAttributes,
            Entity<TEntity> targetEntity,
            Entity<TEntity> targetingCommander)
        {
            // The relation of the targeting commander to the target's commander decides which
            // flag applies: self, friendly, neutral or hostile. Without a commander on either side
            // there is no relation, and no flag applies.
            var diplomacyState = targetingCommander is Entity<Sim> commander && targetEntity is Entity<Sim> target
                ? CommanderRelationHelper.GetDiplomacyState(commander, target)
                : DiplomacyState.None;

            return (targetFilterAttributes.AllianceTargetingFlags & diplomacyState) != 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DoesTargetPassTargetTypeFilter(TargetFilterAttributes targetFilterAttributes, Target<TEntity> target)
        {
            // An entity target needs the Entity flag, and a position target needs the Position
            // flag.
            if (!targetFilterAttributes.TargetType.HasFlag(TargetType.Entity) && target.UseTargetEntity)
            {
                return false;
            }

            return targetFilterAttributes.TargetType.HasFlag(TargetType.Position) || target.UseTargetEntity;
        }

        /// <summary>
        /// The attacker's own entity (its weapon's holder) is a target only when the filter says
        /// so. A dead or suspended entity, or one without vitals to damage, is not targetable
        /// unless the filter takes non-targetable entities.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DoesEntityPassTargetabilityFilter(TargetFilterAttributes targetFilterAttributes, Entity<TEntity> targetingEntity, Entity<TEntity> targetEntity)
        {
            if (!targetFilterAttributes.CanTargetSelf && (targetEntity == targetingEntity || IsAttackerOf(targetEntity, targetingEntity)))
            {
                return false;
            }

            if (targetFilterAttributes.CanTargetNonTargetable)
            {
                return true;
            }

            if (!(targetEntity is Entity<Sim> target) || !target.IsAlive || VitalsProcessor.IsFlaggedForDeletion(target) || target.Has<SuspendedFlag>())
            {
                return false;
            }

            // Only entities with vitals can be attacked.
            return VitalsHelper.GetMostCriticalVital(target, sGameAttributes) != null;
        }

        /// <summary>
        /// Whether the entity holds the targeting weapon.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsAttackerOf(Entity<TEntity> entity, Entity<TEntity> targetingEntity)
        {
            return targetingEntity is Entity<Sim> weaponEntity && entity is Entity<Sim> holder && WeaponHelper.GetWeaponHolderFromWeapon(weaponEntity) == holder && holder.IsValid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DoesEntityPassTagsFilter(BoolArray requiredTags, BoolArray excludedTags, Entity<TEntity> entity)
        {
            if (!DoesEntityPassTagsFilter(requiredTags, entity))
            {
                return false;
            }

            return !HasAnyEntityTag(excludedTags, entity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DoesEntityPassTagsFilter(BoolArray requiredTags, Entity<TEntity> entity)
        {
            // A required-tags set must match at least one tag, so an empty set passes no entity.
            return HasAnyEntityTag(requiredTags, entity);
        }

        /// <summary>
        /// Whether the entity's live tags hold any tag of the set; an entity without tags holds
        /// none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool HasAnyEntityTag(BoolArray tags, Entity<TEntity> entity)
        {
            if (!entity.TryGetComponent(out TagsComponent<TEntity> tagsComponent))
            {
                return false;
            }

            int length = tags.Length < tagsComponent.LiveTagsFlags.Length ? tags.Length : tagsComponent.LiveTagsFlags.Length;
            for (int i = 0; i < length; i++)
            {
                if (tags[i] && tagsComponent.LiveTagsFlags[i])
                {
                    return true;
                }
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DoesEntityPassDamageFilter(TargetFilterAttributes targetFilterAttributes, Entity<TEntity> targetEntity)
        {
            // Only a target with a vital below its full amount counts as damaged.
            if (!targetFilterAttributes.TargetMustBeDamaged)
            {
                return true;
            }

            var mostCriticalVital = VitalsHelper.GetMostCriticalVital(targetEntity, sGameAttributes);
            return mostCriticalVital != null && mostCriticalVital.PercentFull < Real.One;
        }

        /// <summary>
        /// What a targeting entity needs to know of a target: whether its filter lets it attack
        /// the target (checking the needed requirements), whether the target is in its range (a
        /// weapon's range; anything else reaches every target), and the squared distance between
        /// them on the ground plane.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ConstructTargetFilterContext(
            Entity<Sim> targetingEntity,
            Entity<Sim> targetEntity,
            TargetFilterAttributes targetFilterAttributes,
            TargetRequirements neededRequirements,
            out bool targetIsAttackable,
            out bool targetInRange,
            out Real targetDistanceSq)
        {
            var target = Target<Sim>.Create(targetEntity);
            var targetingCommander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(targetingEntity);

            targetIsAttackable = targetEntity.IsAlive && (targetFilterAttributes == null || TargetHelper<Sim>.TargetMeetsRequirements<Weapon>(
                targetingEntity, targetingCommander, target, targetFilterAttributes, neededRequirements));

            var weapon = targetingEntity.GetComponent<Weapon>();
            targetInRange = targetIsAttackable && (weapon == null || WeaponHelper.IsTargetInWeaponRange(targetingEntity, weapon, target));

            var from = weapon != null ? WeaponHelper.GetWeaponPosition2(targetingEntity) : PositionComponent.GetPosition2(targetingEntity);
            var to = targetEntity.IsAlive && targetEntity.HasComponent<PositionComponent>() ? PositionComponent.GetPosition2(targetEntity) : from;
            targetDistanceSq = Vector2.SqrDistance(from, to);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveInvalidTargets(Collection<Target<TEntity>> targets)
        {
            // We remove from highest to lowest so that the indices of the remaining items continue being valid.

            for (var i = targets.Count - 1; i >= 0; i--)
            {
                if (!targets[i].TargetIsValid)
                {
                    targets.RemoveAt(i);
                }
            }
        }
    }
}

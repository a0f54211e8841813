using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Grid;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Numerics.Q64.Util;
using Carbon.Core.Pathfinding;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public static class TargetHelper<TEntity> where TEntity : EntityType
    {
        /// <summary>
        /// These fields are shared per TEntity and are set by Initialize. sInitialized is written
        /// but never read here.
        /// </summary>
        static GameAttributes sGameAttributes;
        static RequirementValidator<TEntity> sRequirementValidator;
        static PathfindingGridLayer sPathfindingGridLayer;
        static UnbuildableGridLayer<TEntity> sUnbuildableGridLayer;
        static GridRect sGridRect;

        static bool sInitialized;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initialize(
            GameAttributes gameAttributes,
            RequirementValidator<TEntity> requirementValidator,
            PathfindingGridLayer pathfindingGridLayer,
            UnbuildableGridLayer<TEntity> unbuildableGridLayer,
            GridRect gridRect)
        {
            sGameAttributes = gameAttributes;
            sRequirementValidator = requirementValidator;
            sPathfindingGridLayer = pathfindingGridLayer;
            sUnbuildableGridLayer = unbuildableGridLayer;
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
            var targetPosition = target.TargetPosition;

            // The cell is worked out from the XZ plane only, so the height of the target is
            // ignored.
            var subCellPosition = sGridRect.GetPositionFractionFromAbsolutePosition(targetPosition.XZ);

            var cellID = sGridRect.GetCellIDFromGridPositionFraction(new CellPositionFractionInt(subCellPosition.X, subCellPosition.Y));

            // The unpathable and buildable terrain filters apply only when the targeting entity is
            // a Sim.
            if (targetingEntity.IsSim())
            {
                if (!DoesPositionPassUnpathableFilter(target.TargetPosition.XZ, cellID, targetFilter) ||
                    !DoesPositionPassBuildableFilter(target.TargetPosition.XZ, cellID, targetFilter))
                {
                    return false;
                }
            }

            if (target.UseTargetEntity)
            {
                var targetEntity = target.TargetEntity;

                if (!targetEntity.IsAlive)
                {
                    // The cached target results of the targeting entity are cleared when its
                    // target has died.
                    targetingEntity.ClearAllTargetResults();

                    // A target is invalid if it is not alive.

                    return false;
                }

                // This throws if the targeting entity has no Weapon component, so TWeaponComponent
                // alone does not make the call safe.
                var weaponAttributes = targetingEntity.Get<Weapon>().Attributes;

                var dbId = weaponAttributes.TargetDatabaseId;

                if (targetingEntity.IsSim() && dbId.HasValue)
                {
                    if (!targetingEntity.TargetIsValidFromDatabase(dbId.Value, targetEntity))
                    {
                        return false;
                    }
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
            if (!DoesEntityPassAllianceFilter(targetFilter, targetEntity, targetingCommander))
            {
                return false;
            }

            if (!DoesEntityPassTargetabilityFilter(targetEntity))
            {
                return false;
            }

            if (!DoesEntityPassTagsFilter(targetFilter.RequiredTags, targetFilter.ExcludedTags, targetEntity))
            {
                return false;
            }

            if (!DoesEntityPassDamageFilter(targetFilter, targetEntity))
            {
                return false;
            }

            // With no commander, only the fallback required tags decide the result, and the
            // requirement validator is skipped.
            if (!targetingCommander.HasReference())
            {
                return DoesEntityPassTagsFilter(targetFilter.RequiredTagsIfCommanderNotPresent, targetEntity);
            }

            if (!sRequirementValidator.ValidateAllRequirements(
                    targetingEntity,
                    targetEntity,
                    sGameAttributes,
                    (int)TargetRequirementsHelpers.GetWeaponID<TWeaponComponent, TEntity>(),
                    neededRequirements,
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
            var subCellPosition = sGridRect.GetPositionFractionFromAbsolutePosition(targetPosition.XZ);

            var cellID = sGridRect.GetCellIDFromGridPositionFraction(new CellPositionFractionInt(subCellPosition.X, subCellPosition.Y));

            // A position that fails the buildable filter can still pass if the cached Buildable
            // requirement validates.
            if (!DoesPositionPassBuildableFilter(targetPosition.XZ, cellID, targetFilter))
            {
                if (!sRequirementValidator.ValidateRequirementsIfChecksumUnknown(
                        targetingEntity,
                        Entity<TEntity>.None,
                        sGameAttributes,
                        TargetRequirementsBit.Buildable,
                        targetingEntity.Get<TargetTrackerGroup>().Cache))
                {
                    return false;
                }
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DoesPositionPassUnpathableFilter(
            Vector2 position,
            GridCellID cellID,
            TargetFilterAttributes targetFilter)
        {
            var requirements = TargetRequirementsBit.Unpathable;

            // The filter is off unless ExcludeUnpathability is set. A failing position passes only
            // if the requirement was already checked and found valid.
            if (!targetFilter.ExcludeUnpathability)
            {
                return true;
            }

            if (!sPathfindingGridLayer.IsPositionPathable(position.ToVec2f(), cellID))
            {
                if (!sRequirementValidator.HasCheckedRequirementAndIsValid(requirements))
                {
                    return false;
                }
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DoesPositionPassBuildableFilter(
            Vector2 position,
            GridCellID cellID,
            TargetFilterAttributes targetFilter)
        {
            var requirements = TargetRequirementsBit.Buildable;

            if (!targetFilter.ExcludeStatics)
            {
                return true;
            }

            if (!sUnbuildableGridLayer.IsPositionBuildable(position, cellID))
            {
                if (!sRequirementValidator.HasCheckedRequirementAndIsValid(requirements))
                {
                    return false;
                }
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DoesEntityPassAllianceFilter(
            TargetFilterAttributes targetFilterAttributes,
            Entity<TEntity> targetEntity,
            Entity<TEntity> targetingCommander)
        {
            // IsEnemy decides which accept flag applies. Allies are every non-enemy, including
            // neutral entities and the commander itself.
            switch (targetingCommander.IsEnemy(targetEntity))
            {
                case false:
                    if (!targetFilterAttributes.AcceptsAllies)
                    {
                        return false;
                    }

                    break;

                case true:
                    if (!targetFilterAttributes.AcceptsEnemies)
                    {
                        return false;
                    }

                    break;
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DoesTargetPassTargetTypeFilter(TargetFilterAttributes targetFilterAttributes, Target<TEntity> target)
        {
            // An entity target needs AcceptsTargetTypeEntity, and a position target needs
            // AcceptsTargetTypePosition.
            if (!targetFilterAttributes.AcceptsTargetTypeEntity && target.UseTargetEntity)
            {
                return false;
            }

            return targetFilterAttributes.AcceptsTargetTypePosition || target.UseTargetEntity;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DoesEntityPassTargetabilityFilter(Entity<TEntity> targetEntity)
        {
            var targetable = targetEntity.Get<TargetableBase>();

            // Only the concrete Targetable type passes. Other TargetableBase subclasses and a
            // missing component both fail.
            return targetable is Targetable;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DoesEntityPassTagsFilter(BoolArray requiredTags, BoolArray excludedTags, Entity<TEntity> entity)
        {
            if (!DoesEntityPassTagsFilter(requiredTags, entity))
            {
                return false;
            }

            return !entity.HasAnyEntityTag(excludedTags);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DoesEntityPassTagsFilter(BoolArray requiredTags, Entity<TEntity> entity)
        {
            // A required-tags set must match at least one tag. Whether an empty set passes depends
            // on HasAnyEntityTag.
            return entity.HasAnyEntityTag(requiredTags);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DoesEntityPassDamageFilter(TargetFilterAttributes targetFilterAttributes, Entity<TEntity> targetEntity)
        {
            // A DeathProgression component marks an entity for death.
            var isMarkedForDeath = targetEntity.GetOrNull<DeathProgression>() != null;

            return targetFilterAttributes.AcceptsMarkedForDeath || !isMarkedForDeath;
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

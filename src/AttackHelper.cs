using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Algorithms;
using Carbon.Core.CollisionDetection;
using Carbon.Core.Collections;
using Carbon.Core.Controllers.Simulation;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;


namespace Carbon.Simulation
{
    public static partial class AttackHelper
    {
        /// <summary>
        /// Largest MaxRange among primary weapons that pass the predicate, plus the temporary
        /// weapon if requested. The value starts at -1 so "no matching weapon" can be detected; for
        /// example, ranges 4 and 7 give 7.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Real GetMaxWeaponRange<TWeaponPredicate>(Entity<Sim> targetingEntity, TWeaponPredicate weaponPredicate, bool includeTemporaryWeapons = false) where TWeaponPredicate : IPredicate<Entity<Sim>>
        {
            Real maxWeaponRange = -1;
            WeaponCollection sWeapons = targetingEntity.Simulation<Sim>().GetSystem<WeaponSystem>().Weapons;
            Collection<Entity<Sim>> weapons = sWeapons.GetPrimaryWeapons(targetingEntity, out Entity<Sim> tempWeapon);

            if (weapons is not null)
            {
                for (int i = 0; i < weapons.Count; i++)
                {
                    Entity<Sim> weaponEntity = weapons[i];
                    if (!weaponPredicate.Invoke(weaponEntity))
                        continue;
                    
                    WeaponComponent weaponComponent = weaponEntity.GetComponent<WeaponComponent>();
                    maxWeaponRange = Real.Max(maxWeaponRange, weaponComponent.WeaponAttributes.MaxRange);
                }
            }

            if (includeTemporaryWeapons && tempWeapon != default && weaponPredicate.Invoke(tempWeapon))
            {
                WeaponComponent weaponComponent = tempWeapon.GetComponent<WeaponComponent>();
                maxWeaponRange = Real.Max(maxWeaponRange, weaponComponent.WeaponAttributes.MaxRange);
            }

            // Throws when no weapon matched, including when the entity has no primary weapons,
            // rather than returning a meaningless range.
            if (maxWeaponRange < 0)
                throw new Exception("Max Weapon Range was invalid!");
            
            return maxWeaponRange;
        }
        
        
        
        /// <summary>
        /// Smallest MinRange among matching weapons. For example, min ranges 2 and 0 give 0.
        /// Real.MaxValue is used as the marker for "none matched".
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Real GetMinWeaponRange<TWeaponPredicate>(Entity<Sim> targetingEntity, TWeaponPredicate weaponPredicate, bool includeTemporaryWeapons = false) where TWeaponPredicate : IPredicate<Entity<Sim>>
        {
            Real minWeaponRange = Real.MaxValue;
            WeaponCollection sWeapons = targetingEntity.Simulation<Sim>().GetSystem<WeaponSystem>().Weapons;
            Collection<Entity<Sim>> weapons = sWeapons.GetPrimaryWeapons(targetingEntity, out Entity<Sim> tempWeapon);
            
            if (weapons is not null)
            {
                for (int i = 0; i < weapons.Count; i++)
                {
                    Entity<Sim> weaponEntity = weapons[i];
                    if (!weaponPredicate.Invoke(weaponEntity))
                        continue;
                    
                    WeaponComponent weaponComponent = weaponEntity.GetComponent<WeaponComponent>();
                    minWeaponRange = Real.Min(minWeaponRange, weaponComponent.WeaponAttributes.MinRange);
                }
            }
            
            if (includeTemporaryWeapons && tempWeapon != default && weaponPredicate.Invoke(tempWeapon))
            {
                WeaponComponent weaponComponent = tempWeapon.GetComponent<WeaponComponent>();
                minWeaponRange = Real.Min(minWeaponRange, weaponComponent.WeaponAttributes.MinRange);
            }

            // Throws when nothing matched. A weapon whose MinRange is exactly Real.MaxValue is
            // also treated as "none matched".
            if (minWeaponRange == Real.MaxValue)
                throw new Exception("Min Weapon Range was invalid!");
            
            return minWeaponRange;
        }


        /// <summary>
        /// True as soon as any matching weapon reaches the target. Only entity and tile targets are
        /// handled; any other TargetType throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool TargetInRangeOfWeapons<TWeaponPredicate>(Entity<Sim> targetingEntity, Target<Sim> target, TWeaponPredicate weaponPredicate, bool includeTemporaryWeapons = false) where TWeaponPredicate : IPredicate<Entity<Sim>>
        {
            Simulation<Sim> sim = targetingEntity.Simulation<Sim>();
            WeaponCollection sWeapons = sim.GetSystem<WeaponSystem>().Weapons;
            
            Vector2 startPosition2 = sim.GetSystem<SpatialMap2DSystem>().GetPosition2(targetingEntity);
            if (target.TargetType == TargetType.Entity)
            {
                Entity<Sim> targetEntity = target.ToEntity();
                Vector2 endPosition2 = sim.GetSystem<SpatialMap2DSystem>().GetPosition2(targetEntity);
                
                // Unlike the range helpers, this branch has no null check on primaryWeapons.
                Collection<Entity<Sim>> primaryWeapons = sWeapons.GetPrimaryWeapons(targetingEntity, out Entity<Sim> tempWeapon);
                for (int i = 0; i < primaryWeapons.Count; i++)
                {
                    Entity<Sim> weapon = primaryWeapons[i];
                    if (!weaponPredicate.Invoke(weapon))
                        continue;
                    
                    if (TargetInRangeOfWeapon(weapon, target, startPosition2, endPosition2))
                        return true;
                }
                
                if (includeTemporaryWeapons && tempWeapon != default && weaponPredicate.Invoke(tempWeapon))
                {
                    if (TargetInRangeOfWeapon(tempWeapon, target, startPosition2, endPosition2))
                        return true;
                }

                return false;
            }
            
            else if (target.TargetType == TargetType.Tile)
            {
                CollisionCircle2 targetCollision2;
                targetCollision2.Center = target.ToTileCenterPosition();
                // Tile targets are treated as a circle of radius 5/10, that is 0.5, around the
                // tile centre, assuming Real(5, 10) means the ratio 5/10.
                targetCollision2.Radius = new Real(5, 10);
                
                Collection<Entity<Sim>> primaryWeapons = sWeapons.GetPrimaryWeapons(targetingEntity, out Entity<Sim> tempWeapon);
                for (int i = 0; i < primaryWeapons.Count; i++)
                {
                    Entity<Sim> weapon = primaryWeapons[i];
                    if (!weaponPredicate.Invoke(weapon))
                        continue;
                    
                    if (TargetInRangeOfWeapon(weapon, target, startPosition2, targetCollision2))
                        return true;
                }
                
                if (includeTemporaryWeapons && tempWeapon != default && weaponPredicate.Invoke(tempWeapon))
                {
                    if (TargetInRangeOfWeapon(tempWeapon, target, startPosition2, targetCollision2))
                        return true;
                }
                
                return false;
            }
            
            // Reached only for a TargetType other than Entity or Tile.
            throw new System.Exception("Unexpected Path!");
        }
        
        
        /// <summary>
        /// Searches candidates within the maximum range of the matching weapons, then picks among
        /// them using the minimum range. Both calls throw if no weapon matches.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Target<Sim> GetBestTargetInRangeOfWeapons(Entity<Sim> targetingEntity, TargetFilterAttributes targetFilterAttributes, WeaponMatchesTargetingEntityPredicate weaponPredicate, byte minTargetPriority, ScopeBasedProfiler<SimProfilerCategory> profiler, bool includeTemporaryWeapons = false)
        {
            TargetingSystem sTargeting = targetingEntity.Simulation<Sim>().GetSystem<TargetingSystem>();
            
            Real maxWeaponRange = GetMaxWeaponRange(targetingEntity, weaponPredicate, includeTemporaryWeapons);
            Collection<Target<Sim>> potentialTargets = sTargeting.GetPotentialTargets(targetingEntity, maxWeaponRange, targetFilterAttributes.LineOfSightFlags, profiler);
            
            return GetBestTargetFromCollectionInRangeOfWeapons(targetingEntity, potentialTargets, targetFilterAttributes, weaponPredicate, minTargetPriority, profiler, includeTemporaryWeapons);
        }
        
        
        /// <summary>
        /// Same choice as above, but uses a caller-supplied candidate list instead of querying
        /// TargetingSystem.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Target<Sim> GetBestTargetFromCollectionInRangeOfWeapons(Entity<Sim> targetingEntity, Collection<Target<Sim>> targets, TargetFilterAttributes targetFilterAttributes, WeaponMatchesTargetingEntityPredicate weaponPredicate, byte minTargetPriority, ScopeBasedProfiler<SimProfilerCategory> profiler, bool includeTemporaryWeapons = false)
        {
            TargetingSystem sTargeting = targetingEntity.Simulation<Sim>().GetSystem<TargetingSystem>();
            
            Real minWeaponRange = GetMinWeaponRange(targetingEntity, weaponPredicate, includeTemporaryWeapons);
            Target<Sim> bestTarget = sTargeting.GetBestTarget(targetingEntity, targets, targetFilterAttributes, minWeaponRange, minTargetPriority, profiler);
            
            return bestTarget;
        }


        /// <summary>
        /// Passes 0 as the minimum range, so no near-range exclusion is applied.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Target<Sim> GetBestTargetFromCollection(Entity<Sim> targetingEntity, Collection<Target<Sim>> targets, TargetFilterAttributes targetFilterAttributes, byte minTargetPriority, ScopeBasedProfiler<SimProfilerCategory> profiler)
        {
            TargetingSystem sTargeting = targetingEntity.Simulation<Sim>().GetSystem<TargetingSystem>();

            Target<Sim> bestTarget = sTargeting.GetBestTarget(targetingEntity, targets, targetFilterAttributes, 0, minTargetPriority, profiler);

            return bestTarget;
        }

        
        /// <summary>
        /// Re-runs the full filter pipeline on a single target. It returns true only if the target
        /// survives the filter with the current weapon ranges, facing and line-of-sight rules.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool ValidateCurrentAttackTarget(Entity<Sim> targetingEntity, Target<Sim> attackTarget, TargetFilterAttributes targetFilterAttributes, WeaponMatchesTargetingEntityPredicate weaponPredicate, ScopeBasedProfiler<SimProfilerCategory> profiler, bool includeTemporaryWeapons = false)
        {
            Simulation<Sim> sim = targetingEntity.Simulation<Sim>();
            TargetingSystem sTargeting = sim.GetSystem<TargetingSystem>();
            
            Real minWeaponRange = GetMinWeaponRange(targetingEntity, weaponPredicate, includeTemporaryWeapons);
            Real maxWeaponRange = GetMaxWeaponRange(targetingEntity, weaponPredicate, includeTemporaryWeapons);
            Collection<Target<Sim>> targets = new Collection<Target<Sim>> { attackTarget };
            
            Real targetingEntityRadius = GetTargetingEntityRadius(targetingEntity);
            // The distance is measured from the targeting entity's edge to the target's exterior.
            // It is passed as both distance bounds to FilterPotentialTargets below.
            Real targetingEntityDistanceToTarget = attackTarget.DistanceToTargetExterior(targetingEntity.Simulation<Sim>(), GetTargetingEntityPosition2(targetingEntity), targetingEntityRadius, out _);
            IPredicate<Target<Sim>> awayFromTargetPredicate = attackTarget.AwayFromTargetPredicate(targetingEntityDistanceToTarget);
            IPredicate<Target<Sim>> engagedFromFacingPredicates = sTargeting.CreateEngagedFromFacingPredicateAggregate(targetingEntity);
            IPredicate<Target<Sim>>[] engagedFromFacingPredicateAggregate = new IPredicate<Target<Sim>>[] { awayFromTargetPredicate, engagedFromFacingPredicates };
            
            CollisionCircle2 targetingEntityCollision2;
            targetingEntityCollision2.Center = GetTargetingEntityPosition2(targetingEntity);
            targetingEntityCollision2.Radius = GetTargetingEntityRadius(targetingEntity);
            
            targets = sTargeting.FilterPotentialTargets(targetingEntity, targets, targetingEntityDistanceToTarget, targetingEntityDistanceToTarget, targetingEntityCollision2, minWeaponRange, maxWeaponRange, targetFilterAttributes.TargetCategoryFlags, targetFilterAttributes.HeightConstraints, targetFilterAttributes.TargetType, targetFilterAttributes.LineOfSightFlags, true, false, engagedFromFacingPredicateAggregate, profiler, profilerName: SimProfilerCategory.ValidateTargetExists);

            if (targets.Count <= 0)
                return false;

            return true;
        }


        /// <summary>
        /// Passes zero positions to the four-argument overload.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool TargetInRangeOfWeapon(Entity<Sim> weaponEntity, Target<Sim> target)
        {
            return TargetInRangeOfWeapon(weaponEntity, target, Vector2.Zero, Vector2.Zero);
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector2 GetTargetingEntityPosition2(Entity<Sim> targetingEntity)
        {
            return targetingEntity.Simulation<Sim>().GetSystem<SpatialMap2DSystem>().GetPosition2(targetingEntity);
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Real GetTargetingEntityRadius(Entity<Sim> targetingEntity)
        {
            Simulation<Sim> sim = targetingEntity.Simulation<Sim>();
            GroundCollisionVolumeSystem sGroundCollisionVolume = sim.GetSystem<GroundCollisionVolumeSystem>();
            
            // Entities without a collision volume, or simulations without the ground collision
            // system, get a zero radius.
            if (sGroundCollisionVolume is not null && sim.HasComponent<CollisionVolume2Component>(targetingEntity))
            {
                CollisionVolume2Component collisionVolume2Component = targetingEntity.GetComponent<CollisionVolume2Component>();
                CollisionCircle2 collision2 = new CollisionCircle2(0, collisionVolume2Component.BaseRadius);
                return collision2.Radius;
            }

            return default;
        }
    }
}

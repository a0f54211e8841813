/*
 * Answers attack questions for an entity from the weapons it carries: the greatest and least
 * weapon range, whether any weapon reaches a target, and which of several targets to pick. Every
 * weapon query starts from GetPrimaryWeapons, which reads the entity's weapon array, keeps its
 * live permanent weapons and reports the first temporary weapon on its own. The caller's predicate
 * then decides which weapons count, and the temporary one counts only when includeTemporaryWeapons
 * is set. Target selection checks filter attributes through TargetHelper with the entity's
 * commander, then keeps the nearest survivor on the ground plane.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Algorithms;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;


namespace Carbon.Simulation
{
    /// <summary>
    /// What an attacking entity can reach with its weapons: the weapons it holds for good (its
    /// primary weapons) and the temporary one it may hold as well, each filtered by a weapon
    /// predicate.
    /// </summary>
    public static partial class AttackHelper
    {
        /// <summary>
        /// Takes the largest MaxRange among matching weapons. The sentinel -1 lies below any
        /// non-negative range, so it survives only when no weapon matched. For example, matching
        /// ranges 10 and 25 give 25, while an entity with no weapon array or only rejected weapons
        /// throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Real GetMaxWeaponRange<TWeaponPredicate>(Entity<Sim> targetingEntity, TWeaponPredicate weaponPredicate, bool includeTemporaryWeapons = false) where TWeaponPredicate : IPredicate<Entity<Sim>>
        {
            Real maxWeaponRange = -1;
            Collection<Entity<Sim>> weapons = GetPrimaryWeapons(targetingEntity, out Entity<Sim> tempWeapon);

            if (weapons is not null)
            {
                for (int i = 0; i < weapons.Count; i++)
                {
                    Entity<Sim> weaponEntity = weapons[i];
                    if (!weaponPredicate.Invoke(weaponEntity))
                        continue;
                    
                    Weapon weaponComponent = weaponEntity.GetComponent<Weapon>();
                    maxWeaponRange = Real.Max(maxWeaponRange, weaponComponent.Attributes.MaxRange);
                }
            }

            // tempWeapon is default when the entity has no weapon array or no temporary weapon,
            // and the short-circuit keeps the predicate from being called on that empty entity.
            if (includeTemporaryWeapons && tempWeapon != default && weaponPredicate.Invoke(tempWeapon))
            {
                Weapon weaponComponent = tempWeapon.GetComponent<Weapon>();
                maxWeaponRange = Real.Max(maxWeaponRange, weaponComponent.Attributes.MaxRange);
            }

            if (maxWeaponRange < 0)
                throw new Exception("Max Weapon Range was invalid!");
            
            return maxWeaponRange;
        }
        
        
        
        /// <summary>
        /// Mirrors GetMaxWeaponRange but takes the smallest MinRange, with Real.MaxValue as the
        /// sentinel. Matching minimum ranges 2 and 0 give 0; if no weapon matches, the sentinel is
        /// left and the method throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Real GetMinWeaponRange<TWeaponPredicate>(Entity<Sim> targetingEntity, TWeaponPredicate weaponPredicate, bool includeTemporaryWeapons = false) where TWeaponPredicate : IPredicate<Entity<Sim>>
        {
            Real minWeaponRange = Real.MaxValue;
            Collection<Entity<Sim>> weapons = GetPrimaryWeapons(targetingEntity, out Entity<Sim> tempWeapon);
            
            if (weapons is not null)
            {
                for (int i = 0; i < weapons.Count; i++)
                {
                    Entity<Sim> weaponEntity = weapons[i];
                    if (!weaponPredicate.Invoke(weaponEntity))
                        continue;
                    
                    Weapon weaponComponent = weaponEntity.GetComponent<Weapon>();
                    minWeaponRange = Real.Min(minWeaponRange, weaponComponent.Attributes.MinRange);
                }
            }
            
            if (includeTemporaryWeapons && tempWeapon != default && weaponPredicate.Invoke(tempWeapon))
            {
                Weapon weaponComponent = tempWeapon.GetComponent<Weapon>();
                minWeaponRange = Real.Min(minWeaponRange, weaponComponent.Attributes.MinRange);
            }

            if (minWeaponRange == Real.MaxValue)
                throw new Exception("Min Weapon Range was invalid!");
            
            return minWeaponRange;
        }


        /// <summary>
        /// True as soon as any matching weapon reaches the target, an entity or a position.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool TargetInRangeOfWeapons<TWeaponPredicate>(Entity<Sim> targetingEntity, Target<Sim> target, TWeaponPredicate weaponPredicate, bool includeTemporaryWeapons = false) where TWeaponPredicate : IPredicate<Entity<Sim>>
        {
            // Checked first, so an invalid target never reaches a weapon range test.
            if (!target.TargetIsValid)
                return false;

            Collection<Entity<Sim>> primaryWeapons = GetPrimaryWeapons(targetingEntity, out Entity<Sim> tempWeapon);
            if (primaryWeapons is not null)
            {
                for (int i = 0; i < primaryWeapons.Count; i++)
                {
                    Entity<Sim> weapon = primaryWeapons[i];
                    if (!weaponPredicate.Invoke(weapon))
                        continue;
                    
                    // Returns on the first weapon that reaches, so later weapons are never tested;
                    // the order of the weapons affects only the cost.
                    if (TargetInRangeOfWeapon(weapon, target))
                        return true;
                }
            }
                
            if (includeTemporaryWeapons && tempWeapon != default && weaponPredicate.Invoke(tempWeapon))
            {
                if (TargetInRangeOfWeapon(tempWeapon, target))
                    return true;
            }

            return false;
        }
        
        
        /// <summary>
        /// Picks among the candidates, using the minimum range of the matching weapons. Throws if
        /// no weapon matches.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Target<Sim> GetBestTargetFromCollectionInRangeOfWeapons(Entity<Sim> targetingEntity, Collection<Target<Sim>> targets, TargetFilterAttributes targetFilterAttributes, WeaponMatchesTargetingEntityPredicate weaponPredicate, byte minTargetPriority, ScopeBasedProfiler<SimProfilerCategory> profiler, bool includeTemporaryWeapons = false)
        {
            // Throws when no weapon matches, before any target is looked at. The result becomes a
            // lower bound: in GetBestTarget, a candidate nearer than the smallest minimum range of
            // the matching weapons is skipped.
            Real minWeaponRange = GetMinWeaponRange(targetingEntity, weaponPredicate, includeTemporaryWeapons);
            Target<Sim> bestTarget = GetBestTarget(targetingEntity, targets, targetFilterAttributes, minWeaponRange);
            
            return bestTarget;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Target<Sim> GetBestTargetFromCollection(Entity<Sim> targetingEntity, Collection<Target<Sim>> targets, TargetFilterAttributes targetFilterAttributes, byte minTargetPriority, ScopeBasedProfiler<SimProfilerCategory> profiler)
        {
            // A minimum range of 0 makes the nearness cut in GetBestTarget drop nothing, since no
            // squared distance is below 0. Only validity, the filter and distance decide.
            Target<Sim> bestTarget = GetBestTarget(targetingEntity, targets, targetFilterAttributes, 0);

            return bestTarget;
        }

        
        /// <summary>
        /// Re-runs the filter on a single target. It returns true only if the target passes the
        /// filter and a matching weapon reaches it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool ValidateCurrentAttackTarget(Entity<Sim> targetingEntity, Target<Sim> attackTarget, TargetFilterAttributes targetFilterAttributes, WeaponMatchesTargetingEntityPredicate weaponPredicate, ScopeBasedProfiler<SimProfilerCategory> profiler, bool includeTemporaryWeapons = false)
        {
            Entity<Sim> commander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(targetingEntity);
            // A null filter skips the requirements check, so only the weapon range test decides.
            if (targetFilterAttributes != null && !TargetHelper<Sim>.TargetMeetsRequirements<Weapon>(targetingEntity, commander, attackTarget, targetFilterAttributes, TargetRequirements.All))
                return false;

            return TargetInRangeOfWeapons(targetingEntity, attackTarget, weaponPredicate, includeTemporaryWeapons);
        }


        /// <summary>
        /// Whether the weapon's targeting lets it attack the target, and, when asked, whether the
        /// target is in its range.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool CanWeaponAttackTarget(Entity<Sim> weaponEntity, Target<Sim> target, bool requireTargetInRange)
        {
            // The filter comes from the weapon's own targeting state machine. If that component or
            // its attributes are missing, the null-conditional chain yields null and the filter
            // step is skipped.
            TargetFilterAttributes targetFilterAttributes = weaponEntity.GetComponent<TargetingStateMachine>()?.Attributes?.TargetFilters;
            Entity<Sim> commander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(weaponEntity);
            if (targetFilterAttributes != null && !TargetHelper<Sim>.TargetMeetsRequirements<Weapon>(weaponEntity, commander, target, targetFilterAttributes, TargetRequirements.All))
                return false;

            // With requireTargetInRange false, passing the filter is enough and the range is never
            // computed.
            return !requireTargetInRange || TargetInRangeOfWeapon(weaponEntity, target);
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool TargetInRangeOfWeapon(Entity<Sim> weaponEntity, Target<Sim> target)
        {
            Weapon weapon = weaponEntity.GetComponent<Weapon>();
            // An entity without a Weapon component reaches nothing, and WeaponHelper is not called
            // for it.
            return weapon != null && WeaponHelper.IsTargetInWeaponRange(weaponEntity, weapon, target);
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector2 GetTargetingEntityPosition2(Entity<Sim> targetingEntity)
        {
            // A weapon entity is measured from its weapon position and any other entity from its
            // position component. GetBestTarget uses this point as the origin for all distances.
            return targetingEntity.HasComponent<Weapon>() ? WeaponHelper.GetWeaponPosition2(targetingEntity) : PositionComponent.GetPosition2(targetingEntity);
        }


        /// <summary>
        /// This version gives entities no collision volume, so every targeting entity has a zero
        /// radius.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Real GetTargetingEntityRadius(Entity<Sim> targetingEntity)
        {
            return default;
        }


        /// <summary>
        /// The weapons the entity holds for good, and its first temporary weapon (default when it
        /// has none); none at all without a weapon array.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static Collection<Entity<Sim>> GetPrimaryWeapons(Entity<Sim> targetingEntity, out Entity<Sim> tempWeapon)
        {
            tempWeapon = default;
            // Without a weapon array both outputs are empty: null for the list and default for
            // tempWeapon, and the callers test each one separately.
            WeaponEntityArray<Sim> weaponEntityArray = targetingEntity.GetComponent<WeaponEntityArray<Sim>>();
            if (weaponEntityArray == null)
                return null;

            // Only the first temporary weapon is reported; callers never see a second one.
            if (weaponEntityArray.TemporaryWeapons.Count > 0)
                tempWeapon = weaponEntityArray.TemporaryWeapons[0].WeaponEntity;

            // A new list is built on every call, sized to the permanent weapons. Permanent weapons
            // whose entity is no longer alive are left out, so the count can be smaller than that
            // size.
            var weapons = new Collection<Entity<Sim>>(weaponEntityArray.PermanentWeapons.Count);
            foreach (WeaponEntityArrayItem<Sim> item in weaponEntityArray.PermanentWeapons)
            {
                if (item.WeaponEntity.IsAlive)
                    weapons.Add(item.WeaponEntity);
            }
            return weapons;
        }


        /// <summary>
        /// The closest target the filter lets the entity attack, not nearer than the minimum
        /// range; none when no target qualifies.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static Target<Sim> GetBestTarget(Entity<Sim> targetingEntity, Collection<Target<Sim>> targets, TargetFilterAttributes targetFilterAttributes, Real minWeaponRange)
        {
            // The commander and the origin are computed once for the whole scan rather than per
            // target.
            Entity<Sim> commander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(targetingEntity);
            Vector2 position = GetTargetingEntityPosition2(targetingEntity);
            Target<Sim> bestTarget = Target<Sim>.None;
            Real bestDistanceSq = Real.MaxValue;
            for (int i = 0; i < targets.Count; i++)
            {
                Target<Sim> target = targets[i];
                if (!target.TargetIsValid || (targetFilterAttributes != null && !TargetHelper<Sim>.TargetMeetsRequirements<Weapon>(targetingEntity, commander, target, targetFilterAttributes, TargetRequirements.All)))
                    continue;

                Vector3 targetPosition = target.TargetPosition;
                // Distances are squared to avoid a square root and are taken on the X-Z plane, so
                // height is ignored; the target's Z becomes the second coordinate of the 2D
                // vector.
                Real distanceSq = Vector2.SqrDistance(position, new Vector2(targetPosition.X, targetPosition.Z));
                // Two cuts in one test. The first drops a target nearer than the minimum range: a
                // range of 3 squares to 9, so a target at distance 2, squared 4, is skipped. The
                // second drops a target no closer than the best so far, and because the test is
                // >=, the earlier target in the collection wins a tie.
                if (distanceSq < minWeaponRange * minWeaponRange || distanceSq >= bestDistanceSq)
                    continue;

                bestDistanceSq = distanceSq;
                bestTarget = target;
            }

            return bestTarget;
        }
    }
}

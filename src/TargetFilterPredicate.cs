/*
 * Decides whether a candidate entity is a valid target for a targeting entity and its commander.
 * Invoke applies its checks in a fixed order and returns false at the first one that fails. First
 * comes a block from the targeting entity's own conditional buffs, then each check chosen by the
 * TargetRequirements flags, then every requirement operation listed in the filter attributes. Each
 * check runs inside a profiler sample, and every early return ends the sample it started, so
 * starts and ends stay paired. The private helpers hold the rules for hostility, support, life
 * state, suppression and neutrality.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Algorithms;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;
using System.Collections.Generic;

namespace Carbon.Simulation
{
    public partial struct TargetFilterPredicate : ITargetFilterPredicate<Sim>, IPredicate<Entity<Sim>>
    {
        private readonly ScopeBasedProfiler<SimProfilerCategory> mProfiler;

        public Entity<Sim> TargetingEntity { get; private set; }
        public Entity<Sim> TargetingCommander { get; private set; }

        public TargetFilterAttributes FilterAttributes { get; private set; }
        public TargetRequirements TargetRequirements { get; private set; }

        public TargetFilterPredicate(Entity<Sim> targetingEntity, 
                                     Entity<Sim> targetingCommander, 
                                     TargetFilterAttributes filterAttributes,
                                     TargetRequirements targetRequirements,
                                     ScopeBasedProfiler<SimProfilerCategory> profiler)
        {
            TargetingEntity = targetingEntity;
            TargetingCommander = targetingCommander;

            FilterAttributes = filterAttributes;
            TargetRequirements = targetRequirements;

            mProfiler = profiler;
        }

        /// <summary>
        /// HasFlag is true only when every bit of flag is set, and only then are those bits
        /// cleared. With Hostile|Alive set, turning off Alive leaves Hostile, while turning off
        /// Alive|Dead clears nothing. Because this is a struct, the change reaches only this copy
        /// of the predicate.
        /// </summary>
        public void TurnOffRequirementFlag(TargetRequirements flag)
        {
            if (TargetRequirements.HasFlag(flag))
            {
                TargetRequirements &= ~flag;
            }
        }

        // filtering entities: returns true if entity is valid
        public bool Invoke(Entity<Sim> entity)
        {
            // This test looks at the targeting entity, not the candidate, so when it fails every
            // candidate is rejected.
            if (TargetingEntity.Has<BuffComponent>())
            {
                ProfileStart(SimProfilerCategory.TargetingProcessPredicate, "ConditionalBufflingService.HasConditionalModifierThatCantBeBuffled");

                if (ConditionalBufflingService.HasConditionalModifierThatCantBeBuffled(TargetingEntity, ConditionalBuffType.Target))
                {
                    ProfileEnd();
                    return false;
                }

                ProfileEnd();
            }

            // Flags are tested one by one, so every set flag must pass.
            if ((TargetRequirements & TargetRequirements.Hostile) != 0)
            {
                ProfileStart(SimProfilerCategory.TargetingProcessPredicate, "TargetRequirements.Hostile");
                // ShouldAttack gets both the targeting entity and its commander, while the
                // friendly check below uses only the commander.
                if (!ShouldAttack(TargetingEntity, TargetingCommander, entity))
                {
                    ProfileEnd();
                    return false;
                }

                ProfileEnd();
            }

            if ((TargetRequirements & TargetRequirements.Friendly) != 0)
            {
                ProfileStart(SimProfilerCategory.TargetingProcessPredicate, "TargetRequirements.Friendly");
                if (!ShouldSupport(TargetingCommander, entity))
                {
                    ProfileEnd();
                    return false;
                }

                ProfileEnd();
            }

            if ((TargetRequirements & TargetRequirements.Alive) != 0)
            {
                ProfileStart(SimProfilerCategory.TargetingProcessPredicate, "TargetRequirements.Alive");
                if (!IsAlive(entity))
                {
                    ProfileEnd();
                    return false;
                }

                ProfileEnd();
            }

            if ((TargetRequirements & TargetRequirements.Dead) != 0)
            {
                ProfileStart(SimProfilerCategory.TargetingProcessPredicate, "TargetRequirements.Dead");
                if (!IsDead(entity))
                {
                    ProfileEnd();
                    return false;
                }

                ProfileEnd();
            }

            if ((TargetRequirements & TargetRequirements.Suppression) != 0)
            {
                // if only Suppressed, then entity must be suppressed and alive,
                // but if Dead is included in flag suppressed entities & dead entities are valid

                ProfileStart(SimProfilerCategory.TargetingProcessPredicate, "TargetRequirements.Suppression");
                // With Dead in the mask, only suppression is checked here, since the Dead check
                // above has already run. Without Dead, the target must also be alive.
                if (TargetRequirements.HasFlag(TargetRequirements.Dead))
                {
                    if (!IsSuppressed(entity))
                    {
                        ProfileEnd();
                        return false;
                    }
                }
                else
                {
                    if (!IsSuppressed(entity) || !IsAlive(entity))
                    {
                        ProfileEnd();
                        return false;
                    }
                }

                ProfileEnd();
            }


            // filtering groups: returns true if entity is valid
            if ((TargetRequirements & TargetRequirements.Player) != 0)
            {
                ProfileStart(SimProfilerCategory.TargetingProcessPredicate, "TargetRequirements.Player");

                // Rejects only a target that has an ownership component naming a different
                // commander. A null targeting commander, or a target with no ownership component,
                // passes.
                if (!TargetingCommander.IsNull &&
                    entity.TryGetNow(out OwnershipComponent os) &&
                    os.Commander != TargetingCommander)
                {
                    ProfileEnd();
                    return false;
                }

                ProfileEnd();
            }

            if ((TargetRequirements & TargetRequirements.Neutral) != 0)
            {
                ProfileStart(SimProfilerCategory.TargetingProcessPredicate, "TargetRequirements.Neutral");

                if (!FilterNeutral(entity))
                {
                    ProfileEnd();
                    return false;
                }

                ProfileEnd();
            }

            // Operations run in list order after all flag checks. None, IsWithinDistance and Count
            // do nothing in this switch.
            List<RequirementOperationAttributes> targetRequirementOperations = FilterAttributes.TargetRequirementOperations;
            for (int i = 0, iMax = targetRequirementOperations.Count; i < iMax; i++)
            {
                RequirementOperationAttributes attribute = targetRequirementOperations[i];

                switch (attribute.TargetRequirementOperation)
                {
                    case TargetRequirementOperation.None:
                        break;
                    case TargetRequirementOperation.IsEntityType:
                        ProfileStart(SimProfilerCategory.TargetingProcessPredicate, "TargetRequirementOperation.IsEntityType");

                        // The stored value is cast with as, so a value of another type reaches Is
                        // as null.
                        if (!entity.TypeInfo.Is(attribute.ValueOrCallback as EntityType))
                        {
                            ProfileEnd();
                            return false;
                        }

                        ProfileEnd();
                        break;
                    case TargetRequirementOperation.HasAllAttributes:
                        ProfileStart(SimProfilerCategory.TargetingProcessPredicate, "TargetRequirementOperation.HasAllAttributes");

                        IAttribute[] attributes = attribute.ValueOrCallback as IAttribute[];

                        if (!entity.Has(attributes))
                        {
                            ProfileEnd();
                            return false;
                        }

                        ProfileEnd();
                        break;
                    case TargetRequirementOperation.DoesNotHaveAttribute:
                        ProfileStart(SimProfilerCategory.TargetingProcessPredicate, "TargetRequirementOperation.DoesNotHaveAllAttributes");

                        IAttribute targetAttribute = attribute.ValueOrCallback as IAttribute;

                        // This is the reverse test: having the attribute rejects the candidate.
                        if (entity.Has(targetAttribute))
                        {
                            ProfileEnd();
                            return false;
                        }

                        ProfileEnd();
                        break;
                    case TargetRequirementOperation.IsWithinDistance:
                        break;
                    case TargetRequirementOperation.HasAllFlags:
                        ProfileStart(SimProfilerCategory.TargetingProcessPredicate, "TargetRequirementOperation.HasAllFlags");

                        // The operation's own flags are matched against the candidate's type info.
                        if (!attribute.HasFlag(entity.TypeInfo))
                        {
                            ProfileEnd();
                            return false;
                        }

                        ProfileEnd();
                        break;
                    case TargetRequirementOperation.Count:
                        break;
                }
            }

            // Reached only when every applicable check passed.
            return true;
        }

        /// <summary>
        /// With TargetStrength.Player, any candidate counts as one to attack. Every other strength
        /// leaves the decision to AttackByCombatService.
        /// </summary>
        private bool ShouldAttack(Entity<Sim> targetingEntity, Entity<Sim> targetingCommander, Entity<Sim> target)
        {
            // detect none: any friendliness
            if (FilterAttributes.TargetStrength == TargetStrength.Player)
            {
                return true;
            }

            return AttackByCombatService.ShouldAttack(targetingEntity, targetingCommander, target, FilterAttributes.TargetStrength);
        }

        private bool ShouldSupport(Entity<Sim> fromCommander, Entity<Sim> target)
        {
            // A candidate with no commander to support, or with no target type, is never
            // supported.
            if (fromCommander.IsNull ||
                target.TargetTypeComponent == null)
            {
                return false;
            }

            // A friendly filter accepts a friendly target whose hostility is not set, without
            // further checks.
            if (FilterAttributes.TargetType == TargetType.Friendly && target.TargetTypeComponent.Type == TargetType.Friendly && !target.HostilityIsSet)
            {
                return true;
            }

            // Once hostility is set, the hostility component alone decides.
            if (target.HostilityIsSet)
            {
                return target.Get<HostilityComponent>().IsTargetableByPlayer(fromCommander);
            }

            bool result = false;

            target.TryGetFromComponent(in fromCommander, out HostilityComponent hostility);
            result |= (hostility != null) && hostility.IsTargetableByPlayer(fromCommander);


            // Ownership is required: without an ownership component the result is false even if
            // hostility allowed the target. With one, being owned by the commander also passes it.
            if (target.TryGetFromComponent(in fromCommander, out OwnershipComponent owner))
            {
                result |= (owner != null) && (owner.Commander == fromCommander);
            }
            else
            {
                return false;
            }

            // Structures stop at the hostility and ownership result. Other constructs also pass
            // when their target type is Hostile.
            if (target.Construct.Type.HasFlag(ConstructType.Structure))
            {
                return result;
            }

            result |= target.TargetTypeComponent.Type == TargetType.Hostile;

            return result;
        }

        private bool IsSuppressed(Entity<Sim> target)
        {
            // A null target is never suppressed.
            if (target.IsNull)
            {
                return false;
            }

            return target.BuffComponent.HasEffect(BuffEffects.Suppression);
        }

        private bool IsAlive(Entity<Sim> target)
        {
            // is it fully dead? (not staling - not actually dead)
            if (target.IsNull)
            {
                return false;
            }

            // An entity marked Dead counts as not alive whether or not it is also Stale.
            if (target.HasAllBuffEffects(BuffEffects.Dead, BuffEffects.Stale))
            {
                return false;
            }

            return !target.BuffComponent.HasEffect(BuffEffects.Dead);
        }

        private bool IsDead(Entity<Sim> target)
        {
            if (target.IsNull)
            {
                return false;
            }

            // Dead alone, or Dead together with Stale, both count as dead.
            if (target.HasAllBuffEffects(BuffEffects.Dead, BuffEffects.Stale))
            {
                return true;
            }

            return target.BuffComponent.HasEffect(BuffEffects.Dead);
        }

        private bool FilterNeutral(Entity<Sim> target)
        {
            // A target without a construct is rejected. Otherwise it passes if its target type is
            // hostile to the player, or if its construct is flagged Neutral or Environment.
            if (target.Construct == null)
            {
                return false;
            }

            bool isHostile = target.TargetTypeComponent != null && 
                             HealthSystem.IsHostileToPlayer(target.TargetTypeComponent.Type, null);

            bool isNeutral = target.Construct.Type.Has(ConstructType.Neutral) || 
                             target.Construct.Type.Has(ConstructType.Environment);

            return isHostile || isNeutral;
        }
    }
}

/*
 * Works out which ability an AI entity should use and at what target, from one of three sources
 * chosen by ExecuteAbilitySourceType. The sources are an assigned-ability component whose keys are
 * resolved through the simulation database, the orders held by the entity's group-member
 * component, and a task source that yields nothing. Every path returns an AbilityResult, falling
 * back to the empty None value when the source has no usable ability or target.
 * IsValidAbilityTarget is a separate check that rejects a living entity as the target of an
 * ability aimed at dead ones.
 */
using Carbon.Attributes;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Entities.Attributes;
using Carbon.Core.Resolve;
using Carbon.Simulation.Data;

namespace Carbon.Simulation.BehaviourTree
{
    public static class ExecuteAbilityNodeHelper
    {
        public struct AbilityResult
        {
            /// <summary>
            /// Default struct value: null Ability and a default target, returned whenever no source
            /// applies.
            /// </summary>
            public static AbilityResult None = new AbilityResult();

            public AbilityAttributes Ability;
            public Target<Sim> AbilityTarget;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static AbilityResult GetAbilityFromAssignedAbility(Entity<Sim> entity, TeamMap teamMap)
        {
            var assignedAbility = entity.Get<AIAssignedAbilityComponentAttributes>();
            // Both keys must be non-empty; a component with only one of them gives None.
            if (assignedAbility != null && !string.IsNullOrEmpty(assignedAbility.AbilityKey) &&
                !string.IsNullOrEmpty(assignedAbility.TargetKey))
            {
                // Keys are resolved by reference in a context built from the simulation database,
                // the entity and the team map; the resolved object is then turned into a target
                // relative to the entity.
                var context = new DataResolveContext(Database<Sim>.Instance, entity, teamMap);
                {
                    var ability = context.ResolveReference<AbilityAttributes>(new ReferenceSource(assignedAbility.AbilityKey));
                    var target = context.ResolveReference<GameObjectAttributes>(
                        new ReferenceSource(assignedAbility.TargetKey));
                    return new AbilityResult {Ability = ability, AbilityTarget = target.GetTarget(entity)};
                }
            }

            return AbilityResult.None;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool IsValidAbilityTarget(AbilityAttributes ability, Target<Sim> target)
        {
            // Only this combination fails: an entity target, an ability whose affected types
            // include Dead, and a target entity without a death component; e.g. a non-entity
            // target passes whatever the ability's flags.
            if ((target.Type & TargetType.Entity) != 0
                && ability.AffectedTargetTypes.HasFlagFast(AffectedTargetType.Dead)
                && !target.TargetEntity.Has<DeathComponentAttributes>())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A group member's active ability, at its attack target when it has one, else at its move
        /// target; None outside a group or without an active ability.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static AbilityResult GetAbilityFromGroupMember(Entity<Sim> entity)
        {
            if (!entity.TryGetComponent(out AIGroupMemberComponent<Sim> member))
            {
                return AbilityResult.None;
            }

            // The targets the member was given, or those its group's orders gave it.
            Target<Sim> attackTarget = member.AttackTarget.TargetIsValid ? member.AttackTarget : member.UnitController.AttackTarget.Value;
            Target<Sim> moveTarget = member.MoveTarget.TargetIsValid ? member.MoveTarget : member.UnitController.MoveTarget.Value;
            Target<Sim> target = attackTarget.TargetIsValid ? attackTarget : moveTarget;
            // Ability order: the member's active ability, else an Attack ability when there is a
            // valid attack target, else a Move ability; e.g. no active ability and only a valid
            // move target gives the Move ability at the move target. When an attack target is
            // valid but no Attack ability is found, the Move ability is returned aimed at the
            // attack target.
            AbilityAttributes ability = member.ActiveAbility
                ?? (attackTarget.TargetIsValid ? AIGroupService.FindAbilityOfType(entity, AbilityType.Attack) : null)
                ?? AIGroupService.FindAbilityOfType(entity, AbilityType.Move);
            if (ability == null || !target.TargetIsValid)
            {
                return AbilityResult.None;
            }

            return new AbilityResult
            {
                Ability = ability,
                AbilityTarget = target,
            };
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static AbilityResult GetAbilityFromTask(Entity<Sim> entity)
        {
            // This source yields None for every entity.
            return AbilityResult.None;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static AbilityResult GetAbility(Entity<Sim> entity, TeamMap teamMap, ExecuteAbilitySourceType type)
        {
            var result = AbilityResult.None;
            // A type that matches no case leaves None.
            switch (type)
            {
                case ExecuteAbilitySourceType.AssignedAbility:
                    result = GetAbilityFromAssignedAbility(entity, teamMap);
                    break;
                case ExecuteAbilitySourceType.Task:
                    result = GetAbilityFromTask(entity);
                    break;
                case ExecuteAbilitySourceType.Ability:
                    result = GetAbilityFromGroupMember(entity);
                    break;
            }

            return result;
        }
    }
}

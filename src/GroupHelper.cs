using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// How a group attack went: at least one member was ordered at the target, or none could be.
    /// </summary>
    public enum GroupAttackResult
    {
        Success,
        Failure,
    }

    /// <summary>
    /// What the group behaviour asks of an AI group's members: where a member heads to attack,
    /// whether it is a member, the group's attacks (each member ordered to use its ability of the
    /// kind at the target) and when the members of a kind of order are done with it.
    /// </summary>
    public static class GroupHelper
    {
        /// <summary>
        /// Where the member heads to attack the target: the target's position (the member's own
        /// when the target has none).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector2 DetermineMemberAttackDestination(Entity<Sim> member, Entity<Sim> target, AbilityAttributes ability)
        {
            if (target.IsValid && target.TryGetComponent(out PositionComponent targetPosition))
            {
                return targetPosition.Position2;
            }
            return member.TryGetComponent(out PositionComponent position) ? position.Position2 : Vector2.Zero;
        }

        /// <summary>
        /// The entity is a member of a group that still stands.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsGroupMember(Entity<Sim> entity, out AIGroupMemberComponent<Sim> memberComponent)
        {
            return entity.TryGetComponent(out memberComponent) && memberComponent.AIGroupEntity.IsValid && memberComponent.AIGroupEntity.HasComponent<AIGroupComponent<Sim>>();
        }

        /// <summary>
        /// The members attack the target with their ability of the attack order's kind.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static GroupAttackResult ExecuteGroupAttack(Entity<Sim> groupEntity, Collection<Entity<Sim>> members, AttackOrderComponent attackOrder, Entity<Sim> target)
        {
            return OrderMembers(members, attackOrder != null && attackOrder.Type != AbilityType.None ? attackOrder.Type : AbilityType.Attack, target);
        }

        /// <summary>
        /// The members attack the group's target with their attack ability.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static GroupAttackResult ExecuteGroupAttack(Entity<Sim> groupEntity, Collection<Entity<Sim>> members, bool activated)
        {
            return OrderMembers(members, AbilityType.Attack, GroupTarget(groupEntity));
        }

        /// <summary>
        /// The members attack the target in melee.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ExecuteGroupMeleeAttack(Entity<Sim> groupEntity, Collection<Entity<Sim>> members, Entity<Sim> target)
        {
            OrderMembers(members, AbilityType.MeleeAttack, target);
        }

        /// <summary>
        /// The members attack the group's target in melee.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ExecuteGroupMeleeAttack(Entity<Sim> groupEntity, Collection<Entity<Sim>> members)
        {
            OrderMembers(members, AbilityType.MeleeAttack, GroupTarget(groupEntity));
        }

        /// <summary>
        /// The unit should use its ability of the kind at the target: it has one and the target is
        /// valid (an entity target when one is required).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ShouldUnitExecuteAbilityTowardsTarget(Entity<Sim> unit, AbilityType type, Target<Sim> target, bool requireTargetEntity)
        {
            if (!target.TargetIsValid || (requireTargetEntity && !target.TargetEntity.IsValid))
            {
                return false;
            }
            return AIGroupService.FindAbilityOfType(unit, type) != null;
        }

        /// <summary>
        /// The member is the group's for orders of the kind: the ability it is set to use is of it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsGroupMemberDesignatedForAbility(Entity<Sim> entity, AbilityType type)
        {
            return IsGroupMember(entity, out AIGroupMemberComponent<Sim> member) && member.ActiveAbility != null && member.ActiveAbility.Type == type;
        }

        /// <summary>
        /// The group's members set to use an ability of the kind are all done with it (none has an
        /// order of it active or queued): they are the ones to move on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool AreGroupMembersReadyForSwitch(AIGroupComponent<Sim> group, AbilityType type, out Collection<Entity<Sim>> membersToMove)
        {
            membersToMove = new Collection<Entity<Sim>>();
            bool ready = true;
            for (int i = 0; i < group.Members.Count; ++i)
            {
                Entity<Sim> member = group.Members[i];
                if (!IsGroupMemberDesignatedForAbility(member, type))
                {
                    continue;
                }
                if (HasOrderOfType(member, type))
                {
                    ready = false;
                    continue;
                }
                membersToMove.Add(member);
            }
            return ready;
        }

        private static Entity<Sim> GroupTarget(Entity<Sim> groupEntity)
        {
            AIGroupComponent<Sim> group = groupEntity.GetComponent<AIGroupComponent<Sim>>();
            return group != null && group.AttackTarget.TargetIsValid ? group.AttackTarget.TargetEntity : Entity<Sim>.Invalid;
        }

        /// <summary>
        /// Each member with an ability of the kind that has no order of it yet is ordered to use it
        /// at the target (issued by its commander).
        /// </summary>
        private static GroupAttackResult OrderMembers(Collection<Entity<Sim>> members, AbilityType type, Entity<Sim> target)
        {
            if (members == null || !target.IsValid)
            {
                return GroupAttackResult.Failure;
            }
            GroupAttackResult result = GroupAttackResult.Failure;
            for (int i = 0; i < members.Count; ++i)
            {
                Entity<Sim> member = members[i];
                AbilityAttributes ability = member.IsAlive ? AIGroupService.FindAbilityOfType(member, type) : null;
                if (ability == null)
                {
                    continue;
                }
                result = GroupAttackResult.Success;
                if (HasOrderOfType(member, type))
                {
                    continue;
                }
                Entity<Sim> commander = member.TryGetComponent(out CommanderOwnership<Sim> ownership) ? ownership.CommanderEntity : member;
                member.SendEvent(EnqueueAbilityOrderEvent.GetEvent(commander, ability, member, Target<Sim>.Create(target), OrderQueueOption.ClearAndEnqueue));
            }
            return result;
        }

        private static bool HasOrderOfType(Entity<Sim> member, AbilityType type)
        {
            if (!member.TryGetComponent(out AbilityOrdersComponent orders))
            {
                return false;
            }
            for (int i = 0; i < orders.ActiveOrderStack.Count; ++i)
            {
                if (orders.ActiveOrderStack[i].Ability?.Type == type)
                {
                    return true;
                }
            }
            for (int i = 0; i < orders.OrderQueue.Count; ++i)
            {
                if (orders.OrderQueue[i].Ability?.Type == type)
                {
                    return true;
                }
            }
            return false;
        }
    }
}

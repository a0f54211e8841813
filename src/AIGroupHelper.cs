/*
 * Static helpers over AI groups: adding and removing members with the matching group events,
 * picking the ability a group member should run, and checking which type of group a member belongs
 * to. Removing the last member empties the group's ability lists and posts a disband event in
 * place of a member-removed event. The ability choice weighs the group's aggro candidates and the
 * member's own abilities by behaviour-tree priority, then falls back to a default tree.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Algorithms;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.KeyValue;
using Carbon.Core.Events;
using Carbon.Core.Services;
using Carbon.AI;
using Carbon.Simulation.BehaviourTree;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public static class AIGroupHelper<TEntity> where TEntity : EntityType
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static AIGroupComponent<TEntity> GetAIGroupComponent(Entity<TEntity> entity)
		{
			return entity.GetComponent<AIGroupComponent<TEntity>>();
		}


		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void AddGroupMember(Entity<TEntity> aiGroup, Entity<TEntity> newMember, IEventSystem eventSystem)
		{
			// The member list is updated before the added event is handed to the event system.
			aiGroup.GetComponent<AIGroupComponent<TEntity>>().Members.Add(newMember);

			eventSystem.AddEvent(GroupMemberAddedEvent.GetEvent(aiGroup, newMember, false));
		}


		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void RemoveGroupMember(Entity<TEntity> aiGroupEntity, Entity<TEntity> groupMember, IEventSystem eventSystem)
		{
			AIGroupComponent<TEntity> aiGroupComponent = 
				aiGroupEntity.GetComponent<AIGroupComponent<TEntity>>();

			// Only a group that still has members gets a member-removed event; the last removal
			// skips it and disbands the group instead.
			aiGroupComponent.Members.Remove(groupMember);

			if (aiGroupComponent.Members.Count > 0)
			{
				eventSystem.AddEvent(GroupMemberRemovedEvent.GetEvent(aiGroupEntity, groupMember, false));
				return;
			}

			// The ability lists are emptied but not removed, so their keys stay on the group.
			foreach (var pair in aiGroupComponent.Abilities)
				pair.Value.Clear();

			foreach (var pair in aiGroupComponent.DisabledAbilities)
				pair.Value.Clear();

			eventSystem.AddEvent(GroupDisbandedEvent.GetEvent(aiGroupEntity));
		}


		[MethodImpl(MethodImplOptions.NoInlining)]
		public static GroupMemberAbility GetHighestPriorityAbility(AIGroupMemberComponent<TEntity> groupMemberComponent)
		{
			AIGroupComponent<TEntity> aigroupComponent = groupMemberComponent.AIGroupEntity.GetComponent<AIGroupComponent<TEntity>>();

			BehaviourTreeLibrary<AIContext> aiActions = BehaviourTreeHelper.Library;

			GroupMemberAbility groupMemberAbility = GroupMemberAbility.None;

			// Direct combat and move abilities skip the priority search: the member's first listed
			// ability is used as is.
			switch (groupMemberComponent.ActiveAbility.Type)
			{
				case AbilityType.MeleeAttack:
				case AbilityType.Attack:
				case AbilityType.Move:
				case AbilityType.RangeAttack:
				case AbilityType.Siege:
				case AbilityType.AreaOfEffect:
					return groupMemberComponent.GroupMemberAbilities[0];
			}

			// With a single ability there is nothing to compare, so it is returned without the
			// default-tree fallback below, and its tree may be null.
			if (groupMemberComponent.GroupMemberAbilities.Count == 1)
				return groupMemberComponent.GroupMemberAbilities[0];

			BehaviourTreeType defaultBehaviorTree = BehaviourTreeType.Default;

			// For aggro, the candidates are the group's aggro-list entities for the current attack
			// order's type; each one's busy-order behaviour tree is resolved, and candidates whose
			// tree cannot be resolved are skipped.
			if (groupMemberComponent.ActiveAbility.Type == AbilityType.Aggro)
			{
				defaultBehaviorTree = BehaviourTreeType.DefaultAggro;

				var attackOrderComponent = groupMemberComponent.AIGroupEntity.GetCurrentOrder<AttackOrderComponent>();
				var aggroAbilityCollection = aigroupComponent.Abilities.Get(AggroAbilityActivationMapStrategy.Get(true).CreateAbilityActivationMap(attackOrderComponent.Type));
				if (aggroAbilityCollection != null)
				{
					foreach (var _aggroAbilityEntity in aggroAbilityCollection)
					{
						var aggroAbilityEntity = EntityKey.FromEntity(_aggroAbilityEntity);

						var behaviourTreeComponent = aggroAbilityEntity.GetComponent<OrderBusyComponent>().BehaviourTree;

						if (!aiActions.TryResolveBehaviourTree(behaviourTreeComponent.BehaviourTreeType, out var behaviourTree))
							continue;

						// The >= lets a later candidate of equal priority replace an earlier one.
						if (groupMemberAbility.BehaviourTree == null || behaviourTree.Priority >= groupMemberAbility.BehaviourTree.Priority)
						{
							groupMemberAbility = new GroupMemberAbility(
								aggroAbilityEntity.GetComponent<AbilityOrderComponent>().Ability,
								groupMemberComponent.AttackTarget,
								Target<Sim>.None,
								behaviourTree,
								false
							);
						}
					}
				}
			}
			else
			{
				if (groupMemberComponent.ActiveAbility.Type == AbilityType.Move)
					defaultBehaviorTree = BehaviourTreeType.DefaultMove;
			}

			// The member's own abilities then compete with the aggro winner on the same terms.
			// With an aggro priority of 3 and member priorities [2, 3], the member's second
			// ability wins (3 >= 3). While no tree is chosen yet, the first entry is taken
			// whatever its priority.
			for (int i = 0; i < groupMemberComponent.GroupMemberAbilities.Count; i++)
			{
				GroupMemberAbility groupMemberAbilityAtIndex = groupMemberComponent.GroupMemberAbilities[i];
				if (groupMemberAbility.BehaviourTree == null || groupMemberAbilityAtIndex.BehaviourTree.Priority >= groupMemberAbility.BehaviourTree.Priority)
				{
					groupMemberAbility = groupMemberAbilityAtIndex;
				}
			}

			IBehaviourTree<AIContext> defaultBehaviorTree2;
			// Only when no candidate carried a tree is the default tree (plain, aggro or move)
			// resolved and attached; if that lookup fails, the result keeps a null tree.
			if (groupMemberAbility.BehaviourTree == null && 
				aiActions.TryResolveBehaviourTree(defaultBehaviorTree, out defaultBehaviorTree2))
				groupMemberAbility.BehaviourTree = defaultBehaviorTree2;

			return groupMemberAbility;
		}


		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Boolean IsEntityMemberOfGroupOfType(Entity<Sim> entity, AIGroupType type)
		{
			// A member whose group link is null belongs to no group, so the answer is false;
			// otherwise the group's Type is compared.
			var _aigroupEntity = entity.GetComponent<AIGroupMemberComponent<Sim>>().AIGroupEntity;
			if (_aigroupEntity.IsNull())
				return false;

			var aigroupEntity = EntityKey.FromEntity(_aigroupEntity);
			return aigroupEntity.GetComponent<AIGroupComponent<Sim>>().Type == type;
		}
	}
}

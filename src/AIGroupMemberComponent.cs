using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Algorithms;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Utility;
using Carbon.AI;
using Carbon.Simulation.BehaviourTree;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public struct GroupMemberAbility
	{
		public static readonly GroupMemberAbility None;
		
		public AbilityAttributes Ability;
		
		public Target<Sim> AbilityTarget;

		public Target<Sim> AbilityExecutionPosition;
		
		public IBehaviourTree<AIContext> BehaviourTree;
		
		public Boolean IsAOE;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public GroupMemberAbility(AbilityAttributes ability, Target<Sim> target, Target<Sim> executionPosition, IBehaviourTree<AIContext> behaviourTree, Boolean isAOE)
		{
			this.Ability = ability;
			this.AbilityTarget = target;
			this.AbilityExecutionPosition = executionPosition;
			this.BehaviourTree = behaviourTree;
			this.IsAOE = isAOE;
		}

		/// <summary>
		/// Only Ability and AbilityTarget take part, so values differing just in execution
		/// position, tree or AOE flag compare equal.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Boolean Equals(GroupMemberAbility other)
		{
			return object.Equals(this.Ability, other.Ability) && this.AbilityTarget.Equals(other.AbilityTarget);
		}


		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Boolean operator ==(GroupMemberAbility a, GroupMemberAbility b)
		{
			return a.Equals(b);
		}


		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Boolean operator !=(GroupMemberAbility a, GroupMemberAbility b)
		{
			return !a.Equals(b);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static GroupMemberAbility()
		{
			// None has null ability and tree and no targets. Its null BehaviourTree is what marks
			// "nothing chosen yet".
			None = new GroupMemberAbility(null, Target<Sim>.None, Target<Sim>.None, null, false);
		}
	}
	
	public sealed class AIGroupMemberComponent<TEntity> : PooledComponentBase<TEntity, AIGroupMemberComponent<TEntity>> where TEntity : EntityType
	{
		private const Int32 kExpectedNumberOfAbilities = 2;
		
		public readonly Collection<GroupMemberAbility> GroupMemberAbilities;
		
		public Entity<TEntity> AIGroupEntity;
	
		public AbilityAttributes ActiveAbility;
	
		public Target<Sim> MoveTarget;
	
		public Target<Sim> AttackTarget;

		/// <summary>
		/// The target the group's members follow (the follow node orders its follow ability at it).
		/// </summary>
		public Target<Sim> FollowTarget;

		private const Int32 kAbilitySlotCount = 6;

		/// <summary>
		/// The member's ability slots (an empty slot holds null), the influence fields of its
		/// group, what its group tells it, the group it links to and itself.
		/// </summary>
		public readonly AIGroupAbilityActivationMap[] Abilities = new AIGroupAbilityActivationMap[kAbilitySlotCount];

		public readonly Collection<Entity<TEntity>> HealthPotentialFields = new Collection<Entity<TEntity>>();

		public readonly UnitController UnitController = new UnitController();

		public Entity<TEntity> LinkedGroup;

		/// <summary>
		/// Whether the member took its group's default values (as a worker does).
		/// </summary>
		public bool DefaultValuesSet;

		/// <summary>
		/// Whether the member left its group's strafe list to attack the group's target in melee.
		/// </summary>
		public bool StrafeAbilityActive;

		public Entity<TEntity> Self;

		public AIGroupMemberComponent()
		{
			this.GroupMemberAbilities = new Collection<GroupMemberAbility>(kExpectedNumberOfAbilities);
		}

		/// <summary>
		/// Release resets every field so a pooled member reused later starts with no group, ability
		/// or targets.
		/// </summary>
		protected override void OnPoolObjectReleased()
		{
			this.GroupMemberAbilities.Clear();
			this.AIGroupEntity = Entity<TEntity>.Null;
			this.ActiveAbility = null;
			this.MoveTarget = Target<Sim>.None;
			this.AttackTarget = Target<Sim>.None;
			this.FollowTarget = Target<Sim>.None;
			System.Array.Clear(this.Abilities, 0, this.Abilities.Length);
			this.HealthPotentialFields.Clear();
			this.UnitController.MoveTarget.UpdateValues(Target<Sim>.None);
			this.UnitController.AttackTarget.UpdateValues(Target<Sim>.None);
			this.UnitController.GroupMoveTarget.UpdateValues(Target<Sim>.None);
			this.LinkedGroup = Entity<TEntity>.Null;
			this.Self = Entity<TEntity>.Null;
		}
	}
}

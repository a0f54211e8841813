using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Algorithms;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// A unit's aggro: a unit with an AggroComponent that picks a target by itself (its weapons'
	/// idle targeting, or a reaction to a hit on an ally) begins aggro on it, remembering where it
	/// stood (its leash position); it keeps the aggro while the target lives within its aggro
	/// range, leashes once it went farther than its leash range from there, and after the aggro
	/// ends cannot begin another one for its leash cooldown.
	/// </summary>
	public static partial class AggroHelper
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Boolean IsAggroTargetValidForWeapons<TWeaponPredicate>(Entity<Sim> targetingEntity, Target<Sim> aggroTarget, TWeaponPredicate weaponPredicate) where TWeaponPredicate : IPredicate<Entity<Sim>>
		{
			// Liveness is judged on the target alone. The weapon predicate takes no part in the
			// result.
			return aggroTarget.TargetIsValid && aggroTarget.UseTargetEntity && aggroTarget.TargetEntity.IsAlive && !VitalsProcessor.IsFlaggedForDeletion(aggroTarget.TargetEntity);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Boolean IsInAggroRange(Entity<Sim> targetingEntity, Target<Sim> target)
		{
			// Squared distances are compared, and a target exactly at aggro range counts as in
			// range.
			Vector3 targetPosition = target.TargetPosition;
			return Vector2.SqrDistance(PositionComponent.GetPosition2(targetingEntity), new Vector2(targetPosition.X, targetPosition.Z)) <= GetAggroRange(targetingEntity) * GetAggroRange(targetingEntity);
		}

		
		/// <summary>
		/// Uses the aggro component's range. Without one it returns 0, so only a target at zero
		/// distance is in range.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real GetAggroRange(Entity<Sim> targetingEntity)
		{
			AggroComponent aggroComponent;
			if (TryGetAggroComponentForEntity(targetingEntity, out aggroComponent))
				return aggroComponent.Attributes.Range;

			return (Real)0;
		}


		/// <summary>
		/// The unit aggroes on the target from where it stands, which becomes its leash position,
		/// then broadcasts AggroBegun.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void BeginAggro(Entity<Sim> aggroEntity, Target<Sim> aggroTarget, IEventBroadcaster eventBroadcaster)
		{
			AggroComponent aggroComponent = aggroEntity.GetComponent<AggroComponent>();

			aggroComponent.CurrentAggroState = AggroState.InAggro;
			aggroComponent.AggroReactionTarget = aggroTarget;
			aggroComponent.LeashPosition2D = PositionComponent.GetPosition2(aggroEntity);

			eventBroadcaster.Post(AggroBegunEvent.GetEvent(aggroEntity));
		}


		/// <summary>
		/// The unit gives up its target and heads back to its leash position; its weapons go back
		/// to their idle targeting.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void BeginLeash(Entity<Sim> aggroEntity, IEventBroadcaster eventBroadcaster)
		{
			AggroComponent aggroComponent = aggroEntity.GetComponent<AggroComponent>();

			aggroComponent.CurrentAggroState = AggroState.RetreatMove;
			aggroComponent.AggroReactionTarget = Target<Sim>.None;

			WeaponTargetingRequestHelper.RequestDefaultTargetingState(aggroEntity, TargetingRequestType.Idle, eventBroadcaster);
		}


		/// <summary>
		/// Clears the target and starts the leash cooldown, during which the unit begins no aggro.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void EndAggro(Entity<Sim> aggroEntity)
		{
			AggroComponent aggroComponent = aggroEntity.GetComponent<AggroComponent>();

			aggroComponent.CurrentAggroState = AggroState.NotInAggro;
			aggroComponent.AggroReactionTarget = Target<Sim>.None;
			aggroComponent.LeashTimer = aggroComponent.Attributes.LeashCooldown;
		}


		/// <summary>
		/// Compares the leash position with the entity's position against the squared leash range;
		/// an entity without a position never counts as outside.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Boolean IsOutsideLeashRange(Entity<Sim> aggroEntity, AggroComponent aggroComponent)
		{
			PositionComponent positionComponent;
			if (!aggroEntity.TryGetComponent(out positionComponent))
				return false;

			Real leashRange = aggroComponent.Attributes.LeashRange;
			return Vector2.SqrDistance(aggroComponent.LeashPosition2D, positionComponent.Position2) > leashRange * leashRange;
		}


		/// <summary>
		/// Looks first at the entity's own aggro component, then, for a weapon, at its holder's.
		/// Sets the component to null when none is found.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Boolean TryGetAggroComponentForEntity(Entity<Sim> targetingEntity, out AggroComponent aggroComponent)
		{
			if (targetingEntity.TryGetComponent(out aggroComponent))
				return true;

			aggroComponent = WeaponHelper.GetWeaponAggroComponent(targetingEntity);
			return aggroComponent != null;
		}


		/// <summary>
		/// Returns Target.None for entities outside any group. Members get their group's attack
		/// target.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Target<Sim> GetGroupAggroTarget(Entity<Sim> targetingEntity)
		{
			AIGroupMemberComponent<Sim> aigroupMemberComponent;
			if (targetingEntity.TryGetComponent(out aigroupMemberComponent) && aigroupMemberComponent.AIGroupEntity.TryGetComponent(out AIGroupComponent<Sim> aigroupComponent))
				return aigroupComponent.AttackTarget;
			return Target<Sim>.None;
		}
	}
}

using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Algorithms;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Events;
using Carbon.Core.Services;
using Carbon.Core.Utility;
using Carbon.Main;
using Carbon.Physics;
using Carbon.Simulation.BehaviourTree;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public static partial class AggroHelper
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Boolean IsAggroTargetValidForWeapons<TWeaponPredicate>(Entity<Sim> targetingEntity, Target<Sim> aggroTarget, TWeaponPredicate weaponPredicate) where TWeaponPredicate : IPredicate<Entity<Sim>>
		{
			// Liveness is judged with the targeting entity's group-leader status. The weapon
			// predicate takes no part in the result.
			return aggroTarget.IsTargetEntityTargetLive(targetingEntity.IsGroupLeader<Sim>(true));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Boolean IsInAggroRange(Entity<Sim> targetingEntity, Target<Sim> target)
		{
			// Squared distances are compared, and a target exactly at aggro range counts as in
			// range.
			return target.TargetEntity.DistanceSquared(targetingEntity) <= GetAggroRange(targetingEntity).Squared;
		}

		
		/// <summary>
		/// Uses the aggro component's range first, then the unit's vision range. Without either it
		/// returns 0, so only a target at zero distance is in range.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Real GetAggroRange(Entity<Sim> targetingEntity)
		{
			AggroComponent aggroComponent;
			if (TryGetAggroComponentForEntity(targetingEntity, out aggroComponent))
				return aggroComponent.AggroRange;

			UnitComponent unitComponent;
			if (targetingEntity.GetComponent(out unitComponent))
				return unitComponent.VisionRange;

			return (Real)0;
		}


		/// <summary>
		/// Restores the pre-aggro target, and copies the aggro range onto the unit. Adds the
		/// relative-updating component with the leash range, then broadcasts AggroBegun.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void BeginAggro(Entity<Sim> aggroEntity, IEventBroadcaster eventBroadcaster)
		{
			AggroComponent aggroComponent = aggroEntity.GetComponent<AggroComponent>();

			Target<Sim> preAggroTarget = aggroComponent.PreAggroTarget;
			UnitComponent unitComponent = aggroEntity.GetComponent<UnitComponent>();
			unitComponent.Target = preAggroTarget;
			unitComponent.AggroRange = aggroComponent.AggroRange;


			aggroEntity.DecipherEntityAs(out Entity<Sim> entity);

			entity.AddComponent<AggroRelativeUpdatingComponent<Sim>, AggroRelativeUpdatingComponent<Sim>>(
				new AggroRelativeUpdatingComponent<Sim>(
					new Optional<Entity<Sim>>(aggroEntity), new Optional<TNode<EntityKey, Int32>.Iterator>(),
					aggroComponent.LeashRange));

			eventBroadcaster.AddEvent(AggroBegunEvent.GetEvent(aggroEntity));
		}


		/// <summary>
		/// Restores the pre-aggro target and drops relative updating. The current order is cleared
		/// only when an attack order component is present.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void BeginLeash(Entity<Sim> aggroEntity)
		{
			AggroComponent aggroComponent = aggroEntity.GetComponent<AggroComponent>();

			Target<Sim> preAggroTarget = aggroComponent.PreAggroTarget;
			UnitComponent unitComponent = aggroEntity.GetComponent<UnitComponent>();
			unitComponent.Target = preAggroTarget;


			aggroEntity.DecipherEntityAs(out Entity<Sim> entity);

			entity.ReleaseComponent<Sim, AggroRelativeUpdatingComponent<Sim>>();

			AttackOrderComponent attackOrderComponent;
			if (!aggroEntity.GetComponent(out attackOrderComponent)) 
				return;

			aggroEntity.ClearCurrentOrder();
		}


		/// <summary>
		/// Zeroes the unit's aggro range and releases the three aggro-related components. A
		/// still-valid attack order whose ability target can be recomputed is then cancelled and
		/// set again as current.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void EndAggro(Entity<Sim> aggroEntity)
		{
			AggroComponent aggroComponent = aggroEntity.GetComponent<AggroComponent>();

			Target<Sim> preAggroTarget = aggroComponent.PreAggroTarget;
			UnitComponent unitComponent = aggroEntity.GetComponent<UnitComponent>();
			unitComponent.Target = preAggroTarget;
			unitComponent.AggroRange = (Real)0;


			aggroEntity.DecipherEntityAs(out Entity<Sim> entity);

			entity.ReleaseComponent<Sim, AggroRelativeUpdatingComponent<Sim>>();
			entity.ReleaseComponent<Sim, AggroComponent>();
			entity.ReleaseComponent<Sim, RecursiveVisibilityOverrideRangeComponent>();

			var attackOrder = aggroEntity.GetCurrentOrder<AttackOrderComponent>();
			if (!attackOrder.RuntimeIsValid)
				return;

			Entity<Sim> orderEntity = aggroEntity.GetCurrentOrderEntity();
			if (!attackOrder.CalculateAndSetAbilityTarget(orderEntity))
				return;

			Order<Sim>.CancelCurrentOrder(aggroEntity);

			aggroEntity.SetCurrentOrder(attackOrder);
		}


		/// <summary>
		/// Missing transform data never counts as outside. The check compares the spawn point with
		/// the entity's origin against the squared leash range.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Boolean IsOutsideLeashRange(Entity<Sim> aggroEntity, AggroComponent aggroComponent)
		{
			FixedLocalTransformComponent fixedLocalTransformComponent;
			if (!aggroEntity.GetComponent(out fixedLocalTransformComponent))
				return false;

			TransformQ<Sim> transformQ;
			if (!Sim.GetService(out transformQ))
				return false;

			TransformQComponent component = aggroComponent.SpawnEntity.GetComponent<TransformQComponent>();
			Vector2 vector = transformQ.TransformPoint(
				SpaceRemotenessQ.FromState(component.Reality, component.Motion), Vector2.Zero);
			Vector2 vector2 = transformQ.TransformPoint(fixedLocalTransformComponent.Origin, Vector2.Zero);
			return vector.DistanceSquared(vector2) > aggroComponent.LeashRangeSquared;
		}


		/// <summary>
		/// Looks first at the entity's own current order, then at the parent's user-data entity,
		/// then at de-ordered aggro types. Sets the component to null when none is valid.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Boolean TryGetAggroComponentForEntity(Entity<Sim> targetingEntity, out AggroComponent aggroComponent)
		{
			Entity<Sim> aggroEntity;
			if (targetingEntity.TryGetCurrentOrderEntity(AggroTypes.All, out aggroEntity, out aggroComponent) && 
				IsValidAggroEntityForAggroComponent(aggroEntity, aggroComponent))
				return true;

			Entity<Sim> userData;
			if (targetingEntity.GetComponent<TransformComponent>().Parent.TryGetUserData(out userData) && 
				userData.TryGetCurrentOrderEntity(AggroTypes.All, out aggroEntity, out aggroComponent) && 
				IsValidAggroEntityForAggroComponent(aggroEntity, aggroComponent))
				return true;

			if (targetingEntity.TryGetCurrentOrderEntity(AggroTypes.DeOrdered, out aggroEntity, out aggroComponent) && 
				IsValidAggroEntityForAggroComponent(aggroEntity, aggroComponent))
				return true;

			aggroComponent = null;
			return false;
		}


		/// <summary>
		/// Returns Target.None for entities outside any group. Members get their group's attack
		/// target.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Target<Sim> GetGroupAggroTarget(Entity<Sim> targetingEntity)
		{
			AIGroupMemberComponent<Sim> aigroupMemberComponent;
			if (targetingEntity.GetComponent(out aigroupMemberComponent))
				return AIGroupHelper<Sim>.GetAIGroupComponent(aigroupMemberComponent.AIGroupEntity).AttackTarget;
			return Target.None;
		}
	}
}

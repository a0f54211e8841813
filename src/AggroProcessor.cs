using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Collections;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Each tick decides, for every entity with aggro state, whether aggro begins, ends, leashing
	/// starts, or nothing changes.
	/// </summary>
	public sealed class AggroProcessor : SimProcessorBase
	{
		// Fields
		private readonly Action<Entity<Sim>, IEventBroadcaster> mProcessAggroDelegate;
		private Real mDeltaTime;

		// Methods

		public AggroProcessor()
		{
			this.mProcessAggroDelegate = this.ProcessAggro;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
		{
			this.mDeltaTime = ((SimulationBase)entityProcess).Settings.DeltaTime;
		}

		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
		{
		}

		
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
		{
			IEventBroadcaster eventBroadcaster = entityProcess;

			var collection = new Collection<Entity<Sim>>();
			foreach (Entity<Sim> entity in entityProcess.EntitySystem.Query().HasAll<AggroComponent>())
			{
				collection.Add(entity);
			}

			foreach (var _entity in collection)
			{
				if (!_entity.IsAlive || VitalsProcessor.IsFlaggedForDeletion(_entity) || !_entity.HasComponent<PositionComponent>())
					continue;

				var aggroComponent = _entity.GetComponent<AggroComponent>();

				// The leash cooldown runs down while the unit waits to aggro again.
				if (aggroComponent.LeashTimer > Real.Zero)
				{
					aggroComponent.LeashTimer = Real.Max(Real.Zero, aggroComponent.LeashTimer - this.mDeltaTime);
				}

				if (aggroComponent.CurrentAggroState == AggroState.NotInAggro)
				{
					// A unit whose weapons picked a target by themselves within its aggro range
					// begins aggro on it, unless its leash cooldown still runs.
					Target<Sim> weaponTarget = GetWeaponsTarget(_entity);
					if (aggroComponent.LeashTimer <= Real.Zero &&
						AggroHelper.IsAggroTargetValidForWeapons(_entity, weaponTarget, new WeaponIsEnabledPredicate()) &&
						AggroHelper.IsInAggroRange(_entity, weaponTarget))
					{
						AggroHelper.BeginAggro(_entity, weaponTarget, eventBroadcaster);
					}
					continue;
				}

				Target<Sim> target = aggroComponent.AggroReactionTarget;
				if (aggroComponent.CurrentAggroState == AggroState.InAggro && !AggroHelper.IsAggroTargetValidForWeapons(_entity, target, new WeaponIsEnabledPredicate()))
				{
					this.mProcessAggroDelegate(_entity, eventBroadcaster);
					continue;
				}

				// Aggro ends when the target is out of range and no weapon of the unit still
				// targets it.
				if (aggroComponent.CurrentAggroState == AggroState.InAggro &&
					!AggroHelper.IsInAggroRange(_entity, target) &&
					GetWeaponsTarget(_entity) != target)
				{
					this.mProcessAggroDelegate(_entity, eventBroadcaster);
					continue;
				}

				// A member of a group ends its own aggro while its group holds an attack target.
				if (AggroHelper.GetGroupAggroTarget(_entity).TargetIsValid)
				{
					this.mProcessAggroDelegate(_entity, eventBroadcaster);
					continue;
				}

				// BeginLeash starts the leash once. Aggro then ends only after the entity is
				// back inside leash range.
				if (aggroComponent.CurrentAggroState != AggroState.InAggro)
				{
					if (AggroHelper.IsOutsideLeashRange(_entity, aggroComponent)) 
						continue;

					this.mProcessAggroDelegate(_entity, eventBroadcaster);
				}
				else
				{
					// Outside leash range the unit gives up its target and heads back. Moving
					// back is the movement part's (not built yet): a unit that does not move is
					// back at once.
					if (AggroHelper.IsOutsideLeashRange(_entity, aggroComponent))
					{
						AggroHelper.BeginLeash(_entity, eventBroadcaster);
					}
				}
			}
		}

		
		/// <summary>
		/// Aggro state is torn down before AggroEnded is broadcast, so listeners see the cleared
		/// state.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ProcessAggro(Entity<Sim> entity, IEventBroadcaster eventBroadcaster)
		{
			AggroHelper.EndAggro(entity);

			eventBroadcaster.Post(AggroEndedEvent.GetEvent(entity));
		}


		/// <summary>
		/// The first entity target one of the unit's weapons holds; none for a unit without one.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static Target<Sim> GetWeaponsTarget(Entity<Sim> entity)
		{
			WeaponEntityArray<Sim> weaponEntityArray = entity.GetComponent<WeaponEntityArray<Sim>>();
			if (weaponEntityArray == null)
				return Target<Sim>.None;

			foreach (WeaponEntityArrayItem<Sim> item in weaponEntityArray.AllWeapons)
			{
				Weapon weapon = item.WeaponEntity.GetComponent<Weapon>();
				if (weapon != null && weapon.Target.TargetIsValid && weapon.Target.UseTargetEntity)
					return weapon.Target;
			}

			return Target<Sim>.None;
		}
	}
}

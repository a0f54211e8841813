using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Algorithms.Adaptors;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Collections;
using Carbon.Core.Events;
using Carbon.Physics;
using Carbon.Main;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Each tick decides, for every entity with aggro state, whether aggro ends, leashing starts,
	/// or nothing changes.
	/// </summary>
	public sealed class AggroProcessor : SimProcessorBase
	{
		// Fields
		private readonly Action<Entity<Sim>, IEventBroadcaster> mProcessAggroDelegate;
		private readonly Real mDeltaTime;

		// Methods

		public AggroProcessor()
		{
			this.mProcessAggroDelegate = this.ProcessAggro;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
		{
		}

		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
		{
		}

		
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
		{
			SimulationAttributes simulationAttributes;
			if (!entityProcess.Resolve<SimulationAttributes>(out simulationAttributes))
				return;

			IEventBroadcaster eventBroadcaster = entityProcess.Context.EventSystem.EventBroadcaster<Sim>(true);

			EntityCollection<Tuple<AggroComponent, TransientAggroStateComponent, UnitComponent>, Sim> collection =
				Sim.Entities.
					With<AggroComponent>().
					With<TransientAggroStateComponent>().
					With<UnitComponent>();
			foreach (var pair in collection)
			{
				var _entity = pair.Key;
				var entity = EntityKey.FromEntity(_entity);

				var aggroComponent = pair.Value.Item1;
				var transientAggroStateComponent = pair.Value.Item2;
				var unitComponent = pair.Value.Item3;

				Target<Sim> target = transientAggroStateComponent.Target;
				Entity<Sim> targetEntity = target.TargetEntity;
				if (!targetEntity.IsEntityAlive())
				{
					this.mProcessAggroDelegate(_entity, eventBroadcaster);
					return;
				}

				// Aggro ends when the target is out of range and not externally managed, and there
				// is either no aggroed distraction or the target is no longer valid.
				if (!AggroHelper.IsInAggroRange(_entity, target) && 
					!aggroComponent.ExternallyManaged && 
					(aggroComponent.AggroedDistraction.IsEmpty || 
						!Sim.EntityIsValidEntityTarget(_entity, targetEntity, unitComponent.CurrentOrRecentTeamMatching))
				)
				{
					this.mProcessAggroDelegate(_entity, eventBroadcaster);
					return;
				}

				AIGroupMemberComponent<Sim> aigroupMemberComponent;
				if (_entity.GetComponent<AIGroupMemberComponent<Sim>>(out aigroupMemberComponent))
				{
					AIGroupComponent<Sim> aggroGroupComponent = Sim.Entities.FromKey(
						aigroupMemberComponent.AIGroupEntity).GetComponent<AIGroupComponent<Sim>>();

					// A member of an attack group ends its own aggro while the commander holds a
					// valid aggro order.
					if (aggroGroupComponent.Type == AIGroupType.Attack && 
						Sim.Entities.FromKey(aggroGroupComponent.Commander).GetCurrentOrderEntity(AggroTypes.All, out var aggroEntity, out aggroComponent) && 
						IsValidAggroEntityForAggroComponent(aggroEntity, aggroComponent))
					{
						this.mProcessAggroDelegate(_entity, eventBroadcaster);
						return;
					}
				}
				else if (aggroComponent.AttackOrderDestination && 
						_entity.ThereExistsNextOrder<AttackOrderComponent, AttackOrderComponent>())
				{
					this.mProcessAggroDelegate(_entity, eventBroadcaster);
					return;
				}

				// BeginLeashing starts the leash once. Aggro then ends only after the entity is
				// back inside leash range.
				if (aggroComponent.Leashing != AggroLeashState.NotLeashing)
				{
					if (aggroComponent.Leashing == AggroLeashState.BeginLeashing)
						AggroHelper.BeginLeash(_entity);

					if (AggroHelper.IsOutsideLeashRange(_entity, aggroComponent)) 
						return;

					this.mProcessAggroDelegate(_entity, eventBroadcaster);
				}
				else
				{
					// Outside leash range, aggro ends without an attack destination. A unit that
					// stops when possible heads back to spawn; otherwise it leashes without a
					// return order.
					if (AggroHelper.IsOutsideLeashRange(_entity, aggroComponent))
					{
						if (!aggroComponent.AttackOrderDestination)
						{
							this.mProcessAggroDelegate(_entity, eventBroadcaster);
						}
						else if (aggroComponent.StopsWhenPossible)
						{
							Sim.Orders.MoveToLocation(_entity, aggroComponent.SpawnOrigin, true);
							aggroComponent.Leash(true);
						}
						else
						{
							aggroComponent.Leash(false);
						}
					}
					else if (!aggroComponent.StopsWhenPossible)
					{
						aggroComponent.Leash(false);
					}
					else if (!aggroComponent.ReturnOrderDestination)
					{
						this.mProcessAggroDelegate(_entity, eventBroadcaster);
						aggroComponent.Leash(true);
					}
					else
					{
						Sim.Orders.MoveToLocation(_entity, aggroComponent.SpawnOrigin, true);
						aggroComponent.Leash(true);
					}
				}
			}
		}

		
		/// <summary>
		/// Aggro state is torn down before AggroEnded is broadcast, so listeners see the released
		/// components.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ProcessAggro(Entity<Sim> entity, IEventBroadcaster eventBroadcaster)
		{
			AggroHelper.EndAggro(entity);

			eventBroadcaster.AddEvent(AggroEndedEvent.GetEvent(entity));
		}
	}
}

using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Events;
using Carbon.Physics;
using Carbon.Core.Services;
using Carbon.Simulation.Data;
using Carbon.Simulation.BehaviourTree;

namespace Carbon.Simulation
{
	/// <summary>
	/// Each tick runs strafe for attacking groups, then pruning and aggro for idle groups, then
	/// reissues move orders for every queued entity.
	/// </summary>
	public sealed class GroupBehaviorProcessor : SimProcessorBase
	{
		private static readonly Name sGroupsToMoveLabel;
		private static readonly Name sGroupAggroLabel = Name.Create("Aggro.GroupAggroLabel", true);

		// Fields
		private readonly BBIHashSet<Entity<Sim>> mGroupsToMove;
		private readonly Action<Entity<Sim>, IConsistencyRecord> mDetermineGroupAggroDelegate;

		// Methods

		public GroupBehaviorProcessor()
		{
			this.mDetermineGroupAggroDelegate = Bind(DetermineGroupAggro);
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
		{
			EventSystem<Sim> eventSystem = entityProcess.Context.EventSystem;
			eventSystem.RegisterEvent<AbilityOrderTransitionEvent>(Bind(AbilityOrderTransitionEventHandler));
			// Runs for entities whose UnitComponentAttributes changed and that belong to an
			// existing group. Losing the group-orders feature drops the entity from the aggro and
			// strafe lists. Having it (re)adds the entity, to aggro as Activated and to strafe as
			// Selected.
			eventSystem.RegisterEvent<ConsistencyCheckEvent<Sim>>(delegate(ConsistencyCheckEvent<Sim> ev)
			{
				DidChangeAttributesCollection<UnitComponentAttributes> didChangedAttributesCollection = ev.SimContext.AttributesMapper.GetDidChangedAttributesCollection<UnitComponentAttributes>();
				for (int i = 0; i < didChangedAttributesCollection.NumAttributes; i++)
				{
					Entity<Sim> entity = didChangedAttributesCollection.EntityAt(i);
					AIGroupMemberComponent<Sim> aigroupMemberComponent;
					if (Sim.EntityHasComponent<AIGroupMemberComponent<Sim>>(entity, out aigroupMemberComponent))
					{
						AIGroupComponent<Sim> aigroupComponent;
						if (aigroupMemberComponent.AIGroupEntity.GetComponent(out aigroupComponent))
						{
							UnitComponentAttributes attributesAt = didChangedAttributesCollection.SnapshotAt(i);
							if (!attributesAt.CanActivateGroupOrdersFeature.Value)
							{
								this.RemoveFromGroupOrderAbilityList<AggroAbilityActivationMapStrategy>(aigroupComponent, entity);
								this.RemoveFromGroupOrderAbilityList<StrafeAbilityActivationMapStrategy>(aigroupComponent, entity);
							}
							else if (attributesAt.CanActivateGroupOrdersFeature.Value)
							{
								ProcessCommonGroupOrderAbility<AggroAbilityActivationMapStrategy>(ev, aigroupComponent, entity, ActivationCryteria.Activated);
								ProcessCommonGroupOrderAbility<StrafeAbilityActivationMapStrategy>(ev, aigroupComponent, entity, ActivationCryteria.Selected);
							}
						}
					}
				}
			});
		}

		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
		{
			EventSystem<Sim> eventSystem = entityProcess.Context.EventSystem;
			eventSystem.UnregisterEvent<AbilityOrderTransitionEvent>();
		}

		
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
		{
			EventSystem<Sim> eventSystem = entityProcess.Context.EventSystem;
			// Strafe only covers groups that have an attack order, and the loop below skips
			// exactly those groups.
			this.DetermineGroupStrafe(consistencyRecord);

			EntityCollection<
				Tuple<
					AIGroupComponent<Sim>,
					Optional<AttackOrderComponent>,
					Optional<PatrolOrderComponent>,
					Optional<MineOrderComponent>
				>, Sim
			> aiGroupEntityCollection =
				Sim.Entities
					.With<AIGroupComponent<Sim>>()
					.WhereNot<DeathRecordComponent>()
					.Optional<AttackOrderComponent>()
					.Optional<PatrolOrderComponent>()
					.Optional<MineOrderComponent>();
			foreach (var groupTuple in aiGroupEntityCollection)
			{
				var _groupEntity = groupTuple.Key;
				var groupEntity = EntityKey.FromEntity(_groupEntity);
				var groupComponent = groupTuple.Value.Item1;
				var attackOrder = groupTuple.Value.Item2;
				var patrolOrder = groupTuple.Value.Item3;
				var mineOrder = groupTuple.Value.Item4;

				// Groups carrying an attack, patrol or mine order are left to that order, so only
				// idle groups are pruned and aggroed here.
				if (attackOrder.HasValue || patrolOrder.HasValue || mineOrder.HasValue)
					continue;

				// Walks backwards so RemoveAt never shifts members that are still to be visited.
				for (int i = groupComponent.Members.Count - 1; i >= 0; i--)
				{
					Entity<Sim> groupMemberEntity = groupComponent.Members[i];

					AIGroupMemberComponent<Sim> aiGroupMemberComponent;
					if (!groupMemberEntity.GetComponent(out aiGroupMemberComponent))
					{
						// Member deleted outside of the AI group
						groupComponent.Members.RemoveAt(i);

						// Removing the last member disbands the group and releases its component,
						// so the removed event is never raised for that member.
						if (groupComponent.Members.Count == 0)
						{
							eventSystem.AddEvent(GroupDisbandedEvent.GetEvent(_groupEntity));

							_groupEntity.ReleaseComponent<Sim, AIGroupComponent<Sim>, AIGroupComponent<Sim>>(
								ref groupComponent);

							break;
						}

						eventSystem.AddEvent(
							GroupMemberRemovedEvent.GetEvent(_groupEntity, groupMemberEntity, true));
					}
				}

				DetermineGroupAggro(_groupEntity, consistencyRecord);
			}

			foreach (var pair in this.mGroupsToMove)
			{
				Entity<Sim> _groupEntity = pair.Key;
					
				var groupEntity = EntityKey.FromEntity(_groupEntity);

				AIGroupComponent<Sim> groupComponent;
				if (!groupEntity.GetComponent(out groupComponent))
					continue;

				var collection = groupComponent.Abilities.Get(new AIGroupAbilityActivationMap(AbilityType.Move, ActivationCryteria.Selected));
				// Stays empty when the group has no selected Move list. Each point is the member's
				// position moved 10 units toward its attack destination. For example, a member at
				// (0,0) aiming at (30,40) gives (6,8). Entries without a group-member component
				// use the group entity's position instead.
				var gridRect = 
					collection == null
					? global::Carbon.Core.Grid.GridRect.Empty
					: Services.Resolve<RTSGameMap>().PathfindingLayer.GetGridRectEncompassingPoints(Bind(delegate(int i)
						{
						Entity<Sim> entity = collection[i];

						AIGroupMemberComponent<Sim> aigroupMemberComponent;
						if (entity.GetComponent(out aigroupMemberComponent))
						{
							Vector3 position = entity.GetComponent<UnitComponent>().Position;
							Vector2 vector = GroupHelper.DetermineMemberAttackDestination(entity, entity.GetComponent<UnitComponent>().Target.TargetEntity, aigroupMemberComponent.ActiveAbility);
							Vector2 memberPosition = new Vector2(position.X, position.Z);
							return (vector - memberPosition).Normalized * 10 + memberPosition;
						}
						return groupEntity.GetComponent<UnitComponent>().Position.XZ;
						}), collection.Count);
				// Only a non-empty rect is grown, by the regroup radius.
				if (!gridRect.IsEmpty)
					Services.Resolve<RTSGameMap>().PathfindingLayer.EnlargeRect(
						ref gridRect,
						Services.Resolve<GameAttributes>().MovementAttributes.RegroupRadius);

				// The commander's selected Move members are queued with the commander's value, so
				// the next loop orders them too.
				if (collection != null)
					foreach (Entity<Sim> member in collection)
						this.mGroupsToMove.Add(member, pair.Value, consistencyRecord);
			}

			foreach (var pair in this.mGroupsToMove)
			{
				var entity = pair.Key;
				UnitComponent unitComponent = entity.GetComponent<UnitComponent>();

				entity.ClearCurrentOrder();

				// The new move order heads for the unit's current target point, using the value
				// stored with its queue entry.
				var order = new MovementOrder(unitComponent.Target.TargetPoint, pair.Value);

				Entity<Sim> _orderEntity = entity.AssignOrder(order);

				AIGroupMemberComponent<Sim> aigroupMemberComponent;
				if (
					entity.GetComponent(out aigroupMemberComponent) &&
					aigroupMemberComponent.AIGroupEntity.GetComponent(out var aigroupComponent))
				{
					// The reference is the position of the first other registered member that
					// still resolves as a group member with a unit. If there is none,
					// HasReferencePosition is false and the position stays zero.
					Vector2 _referencePosition = Vector2.Zero;
					Boolean _hasReferencePosition = false;
					foreach (Entity<Sim> member in aigroupComponent.Members)
					{
						if (!member.IsRegistered || member == entity)
							continue;

						if (!GroupHelper.IsGroupMember(member, out var otherMemberAI))
							continue;

						if (!otherMemberAI.GetComponent(out var otherMemberUnit))
							continue;

						_referencePosition = new Vector2(otherMemberUnit.Position.X, otherMemberUnit.Position.Z);
						_hasReferencePosition = true;
						break;
					}

					var guideOrder = new GuidedPathfindingOrderComponent();
					guideOrder.HasReferencePosition = _hasReferencePosition;
					guideOrder.ReferencePosition = _referencePosition;

					_orderEntity.AddToGroup<GuidedPathfindingOrderComponent, GuidedPathfindingOrderComponent>(
						guideOrder);
				}
			}
			// The queue is emptied after each tick, so each queued entry gets exactly one new
			// order.
			this.mGroupsToMove.Clear();
			return;
		}

		
		/// <summary>
		/// Group attacks with the aggro list against the order's target. Only when that succeeds,
		/// strafe-list members that should melee the target leave the strafe list and are flagged
		/// StrafeAbilityActive.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DetermineGroupStrafe(IConsistencyRecord consistencyRecord)
		{
			var aggroAbilityMapComparer = new AggroAbilityActivationMapComparer();
			var strafeAbilityMapComparer = new StrafeAbilityActivationMapComparer();

			EntityCollection<
				Tuple<
					AIGroupComponent<Sim>,
					AttackOrderComponent,
					Target<Sim>
				>, Sim
			> collection =
				Sim.Entities
					.With<AIGroupComponent<Sim>>()
					.With<AttackOrderComponent>()
					.With<Target<Sim>>()
					.WhereNot<DeathRecordComponent>();
			foreach (var tuple in collection)
			{
				var _groupEntity = tuple.Key;
				var groupEntity = EntityKey.FromEntity(_groupEntity);
				var groupComponent = tuple.Value.Item1;
				var attackOrder = tuple.Value.Item2;
				var target = tuple.Value.Item3;
				
				var collection2 = groupComponent.Abilities.Get(aggroAbilityMapComparer.AbilityActivationMap);
				if (collection2 == null || collection2.Count == 0)
					continue;

				GroupAttackResult groupAttackResult = GroupHelper.ExecuteGroupAttack(_groupEntity, collection2, attackOrder, target.TargetEntity);
				if (groupAttackResult != GroupAttackResult.Success)
					continue;

				collection2 = groupComponent.Abilities.Get(strafeAbilityMapComparer.AbilityActivationMap);
				if (collection2 == null || collection2.Count == 0)
					continue;

				for (int i = collection2.Count - 1; i >= 0; i--)
				{
					Entity<Sim> entity = collection2[i];

					if (GroupHelper.ShouldUnitExecuteAbilityTowardsTarget(entity, AbilityType.MeleeAttack, target, true))
					{
						this.RemoveFromGroupOrderAbilityList<StrafeAbilityActivationMapStrategy>(groupComponent, entity);

						consistencyRecord.SetAttributes(entity.GetComponent<UnitComponent>(), UnitComponentState.StrafeAbilityActive, true);
					}
				}
			}
		}

		
		/// <summary>
		/// On a successful group attack against an entity target, one random aggro member is
		/// picked. If a selected melee list exists without that member, that list attacks the
		/// target. Otherwise the target's aggro is turned onto the picked member.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DetermineGroupAggro(Entity<Sim> groupEntity, IConsistencyRecord consistencyRecord)
		{
			AIGroupComponent<Sim> groupComponent = groupEntity.GetComponent<AIGroupComponent<Sim>>();
			Target<Sim> target = groupEntity.GetComponent<UnitComponent>().Target;

			var aggroAbilityMapComparer = new AggroAbilityActivationMapComparer();

			var collection = groupComponent.Abilities.Get(aggroAbilityMapComparer.AbilityActivationMap);
			if (collection != null)
			{
				if (collection.Count > 0)
				{
					GroupAttackResult groupAttackResult = GroupHelper.ExecuteGroupAttack(groupEntity, collection, true);
					if (groupAttackResult == GroupAttackResult.Success && target.TargetType == TargetType.Entity)
					{
						Entity<Sim> randomItem = CollectionExtension.GetRandomItem<Entity<Sim>>(collection);
						if (randomItem.IsEntityAlive())
						{
							collection = groupComponent.Abilities.Get(new AIGroupAbilityActivationMap(AbilityType.MeleeAttack, ActivationCryteria.Selected));
							// The else branch also runs when there is no melee list at all.
							if (collection != null && !collection.Contains(randomItem, InstanceIDComparer.Default))
							{
								if (collection.Count > 0)
								{
									GroupHelper.ExecuteGroupMeleeAttack(groupEntity, collection, target.TargetEntity);
								}
							}
							else
							{
								AggroComponent aggroComponent;
								// Retargets only when the target has no aggro component or is not
								// already aggroed on the picked member, so the same assignment is
								// not repeated.
								if (!target.TargetEntity.Entity.GetComponent<AggroComponent>(out aggroComponent) || !aggroComponent.Aggro.TargetEntity.IsInstanceOf(randomItem))
								{
									target.SetEntityTarget(target.TargetEntity);

									consistencyRecord.SetComponent(randomItem, 
										RecursiveChangeVisibilityService.RecursiveVisibilityOverrideRangeComponent);
									consistencyRecord.SetAttributes(target.TargetEntity.GetComponent<AggroComponent>(), 
										AggroComponentState.Aggro, target);

									AIGroupMemberComponent<Sim> aigroupMemberComponent;
									// The cancel is only recorded when the group entity is itself
									// a member of another group.
									if (groupEntity.GetComponent<AIGroupMemberComponent<Sim>>(out aigroupMemberComponent))
									{
										consistencyRecord.SetAttributes(groupEntity.GetComponent<UnitComponent>(), 
											UnitComponentState.CancelOrder);
									}
								}
							}
						}
					}
				}
			}

			// The selected melee list attacks on every call, even when the aggro list is missing
			// or empty.
			collection = groupComponent.Abilities.Get(new AIGroupAbilityActivationMap(AbilityType.MeleeAttack, ActivationCryteria.Selected));
			if (collection != null)
			{
				if (collection.Count == 0)
					return;

				GroupHelper.ExecuteGroupMeleeAttack(groupEntity, collection);
			}
		}

		
		/// <summary>
		/// Ignores casters that are not group members. Created and Executed forward to attribute
		/// handling, split between auto and activated abilities. A cancelled melee attack in an
		/// attack group queues the commander at its current XZ position. Finished queues the
		/// commander when all members are ready to switch, and always queues the members returned.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AbilityOrderTransitionEventHandler(AbilityOrderTransitionEvent ev)
		{
			AIGroupMemberComponent<Sim> aigroupMemberComponent;
			if (!Sim.EntityHasComponent<AIGroupMemberComponent<Sim>>(ev.CasterEntity, out aigroupMemberComponent))
				return;

			switch (ev.TransitionType)
			{
				case AbilityOrderTransitionType.Created:
					if (ev.Ability.IsAuto)
						ev.CasterEntity.OnAttributesChanged<AutoAttackAttributes>(ev);
					else
						ev.CasterEntity.OnAttributesChanged<ActivatedAbilityAttributes>(ev);
				break;
				case AbilityOrderTransitionType.Executed:
					if (ev.Ability.IsAuto)
						ev.CasterEntity.RegisterChangedAttributesForConsistencyCheck<AutoAttackAttributes>(ev);
					else
						ev.CasterEntity.RegisterChangedAttributesForConsistencyCheck<ActivatedAbilityAttributes>(ev);
				break;
				case AbilityOrderTransitionType.Cancelled:
					AIGroupComponent<Sim> aigroupComponent;
					if (Sim.EntityHasComponent<AIGroupComponent<Sim>>(aigroupMemberComponent.AIGroupEntity, out aigroupComponent))
					{
						if (ev.Ability.Type == AbilityType.MeleeAttack && aigroupComponent.Type == AIGroupType.Attack)
						{
							EntityKey commander = EntityKey.FromEntity(aigroupComponent.Commander);
							this.mGroupsToMove.Add(Sim.Entities.FromKey(commander), ReferenceBox<VectorXZ>.Create(commander.GetComponent<UnitComponent>().Position.XZ, this), ev);
						}
					}
				break;
				case AbilityOrderTransitionType.Finished:
					aigroupComponent = Sim.Entities.FromKey(aigroupMemberComponent.AIGroupEntity).GetComponent<AIGroupComponent<Sim>>();

					// Only members designated for this ability type can trigger a switch.
					if (!GroupHelper.IsGroupMemberDesignatedForAbility(ev.CasterEntity, ev.Ability.Type))
						break;

					if (GroupHelper.AreGroupMembersReadyForSwitch(aigroupComponent, ev.Ability.Type, out var groupsToMove))
						this.mGroupsToMove.Add(Sim.Entities.FromKey(aigroupComponent.Commander), ev.Consistency);

					this.mGroupsToMove.AddCollection(groupsToMove, ev.Consistency);
				break;
			}
		}
		
		static GroupBehaviorProcessor()
		{
			sGroupsToMoveLabel = Name.Create("Aggro.GroupsToMoveLabel", true);
		}
	}
}

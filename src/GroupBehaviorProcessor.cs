/*
 * Runs AI group behaviour each tick and keeps each group's per-ability-type member lists in step
 * with its members' attributes. A consistency-check handler adds a member to the aggro lists
 * (Activated) and the strafe lists (Selected), or takes it out of both. DoProcess uses those lists
 * to run strafe for groups under an attack order, then prunes vanished members and runs aggro for
 * groups with no attack, patrol or mine order. An ability-order handler queues commanders and
 * members in mGroupsToMove between ticks; at its end, DoProcess turns that queue into movement
 * orders and clears it.
 */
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
using Carbon.Core.Map;
using VectorXZ = Carbon.Core.Numerics.Q64.Vector2;

namespace Carbon.Simulation
{
	public sealed class GroupBehaviorProcessor : SimProcessorBase, IUse<RTSGameMap>, IUse<GameAttributes>
	{
		private static readonly Name sGroupsToMoveLabel;
		private static readonly Name sGroupAggroLabel = Name.Create("Aggro.GroupAggroLabel", true);

		// Fields
		private readonly SortedCollection<Entity<Sim>, ReferenceBox<VectorXZ>> mGroupsToMove;
		private readonly Action<Entity<Sim>, IConsistencyRecord> mDetermineGroupAggroDelegate;
		/// <summary>
		/// Kept so OnShutdown can remove the same delegate instance that OnInitialize registered.
		/// </summary>
		private Carbon.Core.Events.EventHandler<ConsistencyCheckEvent<Sim>> mConsistencyCheckEventHandler;
		/// <summary>
		/// Set by the service bindings and nulled on unbind; DoProcess reads the map's ground
		/// pathfinding layer and the global clump distance while working through the move queue.
		/// </summary>
		private RTSGameMap mGameMap;
		private GameAttributes mGameAttributes;

		void IUse<RTSGameMap>.Bind(RTSGameMap service) => mGameMap = service;
		void IUse<RTSGameMap>.Unbind(RTSGameMap service) => mGameMap = null;
		void IUse<GameAttributes>.Bind(GameAttributes service) => mGameAttributes = service;
		void IUse<GameAttributes>.Unbind(GameAttributes service) => mGameAttributes = null;

		// The processor's callbacks as it hands them out (bound to it).
		private static Action<Entity<Sim>, IConsistencyRecord> Bind(Action<Entity<Sim>, IConsistencyRecord> callback) => callback;
		private static Carbon.Core.Events.EventHandler<AbilityOrderTransitionEvent> Bind(Carbon.Core.Events.EventHandler<AbilityOrderTransitionEvent> callback) => callback;
		private static Func<int, Vector2> Bind(Func<int, Vector2> callback) => callback;

		/// <summary>
		/// The member leaves the group's list of the order kind (the lists of every ability type
		/// under the kind's criterion).
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RemoveFromGroupOrderAbilityList<TStrategy>(AIGroupComponent<Sim> groupComponent, Entity<Sim> entity) where TStrategy : AbilityActivationMapStrategyBase
		{
			// The strategy turns each ability type into the key of this order kind's list; a type
			// with no list yields null, which the null-conditional skips.
			AbilityActivationMapStrategyBase strategy = GetStrategy<TStrategy>();
			foreach (AbilityType abilityType in Enum.GetValues(typeof(AbilityType)))
			{
				groupComponent.Abilities.Get(strategy.CreateAbilityActivationMap(abilityType))?.Remove(entity);
			}
		}

		/// <summary>
		/// The member joins the group's lists of the order kind: the list of each of its abilities'
		/// types under the criterion.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ProcessCommonGroupOrderAbility<TStrategy>(ConsistencyCheckEvent<Sim> ev, AIGroupComponent<Sim> groupComponent, Entity<Sim> entity, ActivationCryteria cryteria) where TStrategy : AbilityActivationMapStrategyBase
		{
			// A unit without an ability collection joins no list.
			if (!entity.TryGetComponent(out AbilityCollectionComponent abilities))
			{
				return;
			}
			for (int i = 0; i < abilities.Abilities.Count; ++i)
			{
				AbilityAttributes ability = abilities.Abilities[i].Attributes;
				// Empty ability slots are skipped.
				if (ability == null)
				{
					continue;
				}
				// The key pairs the ability's type with the criterion argument, so a unit with
				// MeleeAttack and Move abilities under Selected lands in (MeleeAttack, Selected)
				// and (Move, Selected).
				var map = new AIGroupAbilityActivationMap(ability.Type, cryteria);
				Collection<Entity<Sim>> list = groupComponent.Abilities.Get(map);
				// Lists are created on first use.
				if (list == null)
				{
					groupComponent.Abilities[map] = list = new Collection<Entity<Sim>>();
				}
				// The contains check keeps repeated consistency checks from adding the same member
				// twice.
				if (!list.Contains(entity))
				{
					list.Add(entity);
				}
			}
		}

		/// <summary>
		/// Only the aggro strategy type maps to the aggro strategy; any other type argument gets a
		/// new strafe strategy.
		/// </summary>
		private static AbilityActivationMapStrategyBase GetStrategy<TStrategy>() where TStrategy : AbilityActivationMapStrategyBase
		{
			if (typeof(TStrategy) == typeof(AggroAbilityActivationMapStrategy))
			{
				return AggroAbilityActivationMapStrategy.Get(true);
			}
			return new StrafeAbilityActivationMapStrategy();
		}

		// Methods

		public GroupBehaviorProcessor()
		{
			this.mDetermineGroupAggroDelegate = Bind(DetermineGroupAggro);
			// The groups and members to move, in the order they were queued.
			this.mGroupsToMove = new SortedCollection<Entity<Sim>, ReferenceBox<VectorXZ>>();
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
		{
			EntityProcess<Sim, SimCreationPayload> eventSystem = entityProcess;
			// Ability-order transitions either forward attribute changes or queue work in
			// mGroupsToMove, which DoProcess consumes.
			eventSystem.AddHandler<AbilityOrderTransitionEvent>(Bind(AbilityOrderTransitionEventHandler));
			eventSystem.AddHandler<ConsistencyCheckEvent<Sim>>(mConsistencyCheckEventHandler = delegate(ConsistencyCheckEvent<Sim> ev)
			{
				// Walks the unit attributes that changed in this check, pairing each entity with
				// its attribute snapshot.
				DidChangeAttributesCollection<UnitComponentAttributes> didChangedAttributesCollection = ev.SimContext.AttributesMapper.GetDidChangedAttributesCollection<UnitComponentAttributes>();
				for (int i = 0; i < didChangedAttributesCollection.NumAttributes; i++)
				{
					Entity<Sim> entity = didChangedAttributesCollection.EntityAt(i);
					AIGroupMemberComponent<Sim> aigroupMemberComponent;
					// Only units whose member component points at an entity that carries a group
					// component are touched.
					if (entity.TryGetComponent<AIGroupMemberComponent<Sim>>(out aigroupMemberComponent))
					{
						AIGroupComponent<Sim> aigroupComponent;
						if (aigroupMemberComponent.AIGroupEntity.TryGetComponent(out aigroupComponent))
						{
							UnitComponentAttributes attributesAt = didChangedAttributesCollection.SnapshotAt(i);
							// With group orders turned off, the unit leaves every aggro and strafe
							// list; otherwise it joins the aggro lists under Activated and the
							// strafe lists under Selected for each of its abilities.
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
			base.OnInitialize(entityProcess);
		}

		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
		{
			EntityProcess<Sim, SimCreationPayload> eventSystem = entityProcess;
			// Removes the two handlers that OnInitialize registered.
			eventSystem.RemoveHandler<AbilityOrderTransitionEvent>(AbilityOrderTransitionEventHandler);
			eventSystem.RemoveHandler<ConsistencyCheckEvent<Sim>>(mConsistencyCheckEventHandler);
			base.OnShutdown(entityProcess);
		}

		
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
		{
			EntityProcess<Sim, SimCreationPayload> eventSystem = entityProcess;
			// Strafe runs first, over groups under an attack order; the loop below skips those
			// groups, so no group gets both steps in one tick.
			this.DetermineGroupStrafe(consistencyRecord);

			// The query is copied to an array, so the loop walks a fixed set while groups are
			// destroyed inside it.
			Entity<Sim>[] aiGroupEntityCollection =
				entityProcess.EntitySystem.Query()
					.HasAll<AIGroupComponent<Sim>>()
					.ToArray();
			foreach (var groupTuple in aiGroupEntityCollection)
			{
				var _groupEntity = groupTuple;
				var groupEntity = EntityKey.FromEntity(_groupEntity);
				var groupComponent = groupTuple.GetComponent<AIGroupComponent<Sim>>();
				var attackOrder = groupTuple.GetComponent<AttackOrderComponent>();
				var patrolOrder = groupTuple.GetComponent<PatrolOrderComponent>();
				var mineOrder = groupTuple.GetComponent<MineOrderComponent>();

				// Groups carrying an attack, patrol or mine order are left out of pruning and
				// aggro.
				if (attackOrder != null || patrolOrder != null || mineOrder != null)
					continue;

				// Walking backwards keeps RemoveAt from shifting an unvisited member: with members
				// [A, B, C] and B gone at index 1, C moves to index 1 after it was already checked
				// at index 2.
				for (int i = groupComponent.Members.Count - 1; i >= 0; i--)
				{
					Entity<Sim> groupMemberEntity = groupComponent.Members[i];

					AIGroupMemberComponent<Sim> aiGroupMemberComponent;
					if (!groupMemberEntity.TryGetComponent(out aiGroupMemberComponent))
					{
						// Member deleted outside of the AI group
						groupComponent.Members.RemoveAt(i);

						// Removing the last member disbands the group: the disband event is
						// posted, the group service destroys the group, and the loop ends without
						// a member-removed event for that member.
						if (groupComponent.Members.Count == 0)
						{
							eventSystem.Post(GroupDisbandedEvent.GetEvent(_groupEntity));

							AIGroupService.Of(_groupEntity).DestroyGroup(
								_groupEntity);

							break;
						}

						// Other removals are posted with the flag set to true, where AIGroupHelper
						// passes false.
						eventSystem.Post(
							GroupMemberRemovedEvent.GetEvent(_groupEntity, groupMemberEntity, true));
					}
				}

				// The aggro step runs for every group that passed the order check.
				DetermineGroupAggro(_groupEntity, consistencyRecord);
			}

			// First pass over the move queue: keys that are groups expand into their move-list
			// members, and keys without a group component are passed over.
			foreach (var pair in this.mGroupsToMove)
			{
				Entity<Sim> _groupEntity = pair.Key;
					
				var groupEntity = EntityKey.FromEntity(_groupEntity);

				AIGroupComponent<Sim> groupComponent;
				if (!groupEntity.TryGetComponent(out groupComponent))
					continue;

				// Members listed under (Move, Selected) are the ones moved with the group.
				var collection = groupComponent.Abilities.Get(new AIGroupAbilityActivationMap(AbilityType.Move, ActivationCryteria.Selected));
				// The rect encloses one point per listed member, 10 units from its position toward
				// its attack destination; a member at (0, 0) heading for (30, 40) contributes (6,
				// 8). A member without a member component contributes the group's position, and a
				// group with no list gets an empty rect.
				var gridRect = 
					collection == null
					? global::Carbon.Core.Grid.GridRect.Empty
					: mGameMap.GroundPathfindingGridLayer.GetGridRectEncompassingPoints(Bind(delegate(int i)
						{
						Entity<Sim> entity = collection[i];

						AIGroupMemberComponent<Sim> aigroupMemberComponent;
						if (entity.TryGetComponent(out aigroupMemberComponent))
						{
							Vector3 position = entity.GetComponent<PositionComponent>().Position3;
							Vector2 vector = GroupHelper.DetermineMemberAttackDestination(entity, aigroupMemberComponent.AttackTarget.TargetEntity, aigroupMemberComponent.ActiveAbility);
							Vector2 memberPosition = new Vector2(position.X, position.Z);
							return (vector - memberPosition).Normalized * 10 + memberPosition;
						}
						return groupEntity.GetComponent<PositionComponent>().Position2;
						}), collection.Count);
				// A non-empty rect is widened by the group clump distance, or by zero when no
				// movement attributes are set.
				if (!gridRect.IsEmpty)
					mGameMap.GroundPathfindingGridLayer.EnlargeRect(
						ref gridRect,
						mGameAttributes.GlobalMovementAttributes?.Target?.GroupClumpDistance ?? Real.Zero);

				// Each listed member is queued with the same boxed position as its group's entry.
				if (collection != null)
					foreach (Entity<Sim> member in collection)
						this.mGroupsToMove.Add(member, pair.Value, consistencyRecord);
			}

			// Second pass: every queued entity, group or member, has its current order cleared and
			// gets a movement order to its member move target, carrying the queued box.
			foreach (var pair in this.mGroupsToMove)
			{
				var entity = pair.Key;
				AIGroupMemberComponent<Sim> unitComponent = entity.GetComponent<AIGroupMemberComponent<Sim>>();

				entity.ClearCurrentOrder();

				var order = new MovementOrder(unitComponent.MoveTarget.TargetPosition, pair.Value);

				Entity<Sim> _orderEntity = entity.AssignOrder(order);

				// The guided pathfinding component is added only for a unit whose group entity has
				// a group component; its reference is the X/Z position of the first other valid
				// group member that has a position.
				AIGroupMemberComponent<Sim> aigroupMemberComponent;
				if (
					entity.TryGetComponent(out aigroupMemberComponent) &&
					aigroupMemberComponent.AIGroupEntity.TryGetComponent(out AIGroupComponent<Sim> aigroupComponent))
				{
					Vector2 _referencePosition = Vector2.Zero;
					Boolean _hasReferencePosition = false;
					foreach (Entity<Sim> member in aigroupComponent.Members)
					{
						if (!member.IsValid || member == entity)
							continue;

						if (!GroupHelper.IsGroupMember(member, out var otherMemberAI))
							continue;

						if (!member.TryGetComponent(out PositionComponent otherMemberUnit))
							continue;

						_referencePosition = new Vector2(otherMemberUnit.Position3.X, otherMemberUnit.Position3.Z);
						_hasReferencePosition = true;
						break;
					}

					// Without such a member, HasReferencePosition is false and the reference stays
					// at zero.
					var guideOrder = new GuidedPathfindingOrderComponent();
					guideOrder.HasReferencePosition = _hasReferencePosition;
					guideOrder.ReferencePosition = _referencePosition;

					_orderEntity.AddToGroup<GuidedPathfindingOrderComponent, GuidedPathfindingOrderComponent>(
						guideOrder);
				}
			}
			// Emptying the queue means the next tick moves only what the handler queues after this
			// point.
			this.mGroupsToMove.Clear();
			return;
		}

		
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DetermineGroupStrafe(IConsistencyRecord consistencyRecord)
		{
			// The comparers supply the keys of the aggro and strafe lists.
			var aggroAbilityMapComparer = new AggroAbilityActivationMapComparer();
			var strafeAbilityMapComparer = new StrafeAbilityActivationMapComparer();

			// Only groups holding both a group component and an attack order take part.
			Entity<Sim>[] collection =
				BoundEntityProcess.EntitySystem.Query()
					.HasAll<AIGroupComponent<Sim>>()
					.HasAll<AttackOrderComponent>()
					.ToArray();
			foreach (var tuple in collection)
			{
				var _groupEntity = tuple;
				var groupEntity = EntityKey.FromEntity(_groupEntity);
				var groupComponent = tuple.GetComponent<AIGroupComponent<Sim>>();
				var attackOrder = tuple.GetComponent<AttackOrderComponent>();
				var target = groupComponent.AttackTarget;
				
				// A group with no aggro members is skipped.
				var collection2 = groupComponent.Abilities.Get(aggroAbilityMapComparer.AbilityActivationMap);
				if (collection2 == null || collection2.Count == 0)
					continue;

				// The strafe list is looked at only after the group attack on the order's target
				// entity reports Success.
				GroupAttackResult groupAttackResult = GroupHelper.ExecuteGroupAttack(_groupEntity, collection2, attackOrder, target.TargetEntity);
				if (groupAttackResult != GroupAttackResult.Success)
					continue;

				collection2 = groupComponent.Abilities.Get(strafeAbilityMapComparer.AbilityActivationMap);
				if (collection2 == null || collection2.Count == 0)
					continue;

				// Walks backwards so that removals made during the loop do not shift members still
				// to be visited.
				for (int i = collection2.Count - 1; i >= 0; i--)
				{
					Entity<Sim> entity = collection2[i];

					// A member that should melee the group's target leaves all strafe lists and is
					// flagged StrafeAbilityActive; a later consistency check with group orders on
					// puts it back.
					if (GroupHelper.ShouldUnitExecuteAbilityTowardsTarget(entity, AbilityType.MeleeAttack, target, true))
					{
						this.RemoveFromGroupOrderAbilityList<StrafeAbilityActivationMapStrategy>(groupComponent, entity);

						entity.GetComponent<AIGroupMemberComponent<Sim>>().StrafeAbilityActive = true;
					}
				}
			}
		}

		
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DetermineGroupAggro(Entity<Sim> groupEntity, IConsistencyRecord consistencyRecord)
		{
			AIGroupComponent<Sim> groupComponent = groupEntity.GetComponent<AIGroupComponent<Sim>>();
			Target<Sim> target = groupComponent.AttackTarget;

			var aggroAbilityMapComparer = new AggroAbilityActivationMapComparer();

			// Aggro step: only a non-empty aggro list runs the group attack.
			var collection = groupComponent.Abilities.Get(aggroAbilityMapComparer.AbilityActivationMap);
			if (collection != null)
			{
				if (collection.Count > 0)
				{
					GroupAttackResult groupAttackResult = GroupHelper.ExecuteGroupAttack(groupEntity, collection, true);
					// After a successful attack on an entity target, one aggro member is picked at
					// random and, if alive, decides the response.
					if (groupAttackResult == GroupAttackResult.Success && target.Type == TargetType.Entity)
					{
						Entity<Sim> randomItem = CollectionExtension.GetRandomItem<Entity<Sim>>(collection);
						if (randomItem.IsAlive)
						{
							// When the melee list exists, lacks that member and is non-empty, it
							// attacks the target entity; when the list is missing or already holds
							// the member, the target is turned on that member instead.
							collection = groupComponent.Abilities.Get(new AIGroupAbilityActivationMap(AbilityType.MeleeAttack, ActivationCryteria.Selected));
							if (collection != null && !collection.Contains(randomItem))
							{
								if (collection.Count > 0)
								{
									GroupHelper.ExecuteGroupMeleeAttack(groupEntity, collection, target.TargetEntity);
								}
							}
							else
							{
								AggroComponent aggroComponent;
								// Unless the target already reacts to the chosen member, its aggro
								// reaction is pointed at that member (a target without an aggro
								// component gets none), and the group entity's own move target is
								// cleared if it is itself a group member.
								if (!target.TargetEntity.TryGetComponent<AggroComponent>(out aggroComponent) || aggroComponent.AggroReactionTarget.TargetEntity != randomItem)
								{
									target = Target<Sim>.Create(target.TargetEntity);

									if (aggroComponent != null)
										aggroComponent.AggroReactionTarget = Target<Sim>.Create(randomItem);

									AIGroupMemberComponent<Sim> aigroupMemberComponent;
									if (groupEntity.TryGetComponent<AIGroupMemberComponent<Sim>>(out aigroupMemberComponent))
									{
										aigroupMemberComponent.MoveTarget = 
											Target<Sim>.None;
									}
								}
							}
						}
					}
				}
			}

			// Apart from the aggro step, a non-empty melee list runs the group melee attack with
			// no explicit target.
			collection = groupComponent.Abilities.Get(new AIGroupAbilityActivationMap(AbilityType.MeleeAttack, ActivationCryteria.Selected));
			if (collection != null)
			{
				if (collection.Count == 0)
					return;

				GroupHelper.ExecuteGroupMeleeAttack(groupEntity, collection);
			}
		}

		
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AbilityOrderTransitionEventHandler(AbilityOrderTransitionEvent ev)
		{
			// Casters that are not group members are ignored.
			AIGroupMemberComponent<Sim> aigroupMemberComponent;
			if (!ev.CasterEntity.TryGetComponent<AIGroupMemberComponent<Sim>>(out aigroupMemberComponent))
				return;

			switch (ev.ToState)
			{
				// Queued: the caster's auto-attack or activated-ability attributes are reported as
				// changed, depending on the ability.
				case AbilityOrderStatus.Queued:
					if (ev.Ability.IsAuto)
						ev.CasterEntity.OnAttributesChanged<AutoAttackAttributes>(ev);
					else
						ev.CasterEntity.OnAttributesChanged<ActivatedAbilityAttributes>(ev);
				break;
				// Started: the matching attributes are registered for a consistency check instead.
				case AbilityOrderStatus.Started:
					if (ev.Ability.IsAuto)
						ev.CasterEntity.RegisterChangedAttributesForConsistencyCheck<AutoAttackAttributes>(ev);
					else
						ev.CasterEntity.RegisterChangedAttributesForConsistencyCheck<ActivatedAbilityAttributes>(ev);
				break;
				// A cancelled melee ability in an attack-type group queues the commander at its
				// current ground position; DoProcess then moves it and its group's move-list
				// members.
				case AbilityOrderStatus.Cancelled:
					AIGroupComponent<Sim> aigroupComponent;
					if (aigroupMemberComponent.AIGroupEntity.TryGetComponent<AIGroupComponent<Sim>>(out aigroupComponent))
					{
						if (ev.Ability.Type == AbilityType.MeleeAttack && aigroupComponent.Type == AIGroupType.Attack)
						{
							Entity<Sim> commander = EntityKey.FromEntity(aigroupComponent.Commander);
							this.mGroupsToMove.Add(commander, ReferenceBox<VectorXZ>.Create(commander.GetComponent<PositionComponent>().Position2, this), ev);
						}
					}
				break;
				// Stopped: only members designated for the ability count. The commander is queued
				// once the group is ready to switch, and the groups that check reports are queued
				// either way.
				case AbilityOrderStatus.Stopped:
					aigroupComponent = aigroupMemberComponent.AIGroupEntity.GetComponent<AIGroupComponent<Sim>>();

					if (!GroupHelper.IsGroupMemberDesignatedForAbility(ev.CasterEntity, ev.Ability.Type))
						break;

					if (GroupHelper.AreGroupMembersReadyForSwitch(aigroupComponent, ev.Ability.Type, out var groupsToMove))
						this.mGroupsToMove.Add(aigroupComponent.Commander, ev);

					this.mGroupsToMove.AddCollection(groupsToMove, ev);
				break;
			}
		}
		
		static GroupBehaviorProcessor()
		{
			sGroupsToMoveLabel = Name.Create("Aggro.GroupsToMoveLabel", true);
		}
	}
}

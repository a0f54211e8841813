using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Audio;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Map;
using Carbon.Core.Pipeline;
using Carbon.Core.Promises;
using Carbon.Network.Client;
using Carbon.Simulation.Data;
using Carbon.Scripting.Lua;
using Carbon.Core.Numerics.Q64;
using Carbon.Network;

namespace Carbon.Simulation.ScriptModules
{
	/// <summary>
	/// Lua-facing module registered under the name "actions"; every exported method checks its
	/// inputs and logs or returns instead of throwing, so a bad script call leaves the simulation
	/// running.
	/// </summary>
	public class ActionsModule : Module
	{
		private const string kActionModuleName = "actions";

		private const string kActionContext = "actionContext";
		private const string kPrincipal = "principal";
		private const string kEfficiencyScalar = "efficiencyScalar";
		private const string kAccessory = "accessory";
		private const string kActionCollectionOwner = "actionCollectionOwner";
		private const string kExecutingCommander = "executingCommander";

		private const string kRequirementContext = "requirementContext";
		private const string kSubject = "subject";

		private const string kInvalidEntity = "[WG][TRIAGE TO DESIGN] Cannot run script command on invalid entity!  Entity is none or may have already been deleted!";
		private const string kInvalidBlueprint = "[WG][TRIAGE TO DESIGN] Cannot run script command using invalid blueprint!";

		/// <summary>
		/// One stateless provider instance per order kind is shared by all modules; these are
		/// created once in the static constructor and are never replaced.
		/// </summary>
		private static readonly MoveActionProvider sMoveActionProviderInstance;
		private static readonly GetInRangeActionProvider sGetInRangeActionProviderInstance;
		private static readonly AttackActionProvider sAttackActionProviderInstance;
		private static readonly AttackGroundActionProvider sAttackGroundActionProviderInstance;
		private static readonly AttackMoveActionProvider sAttackMoveActionProviderInstance;
		private static readonly StopActionProvider sStopActionProviderInstance;

		private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
		private GameAttributes mGameAttributes;
		private RTSGameMap mRTSGameMap;
		private readonly PowerUpService mPowerUpService;

		private LuaTable mActionContextTable;
		private LuaTable mRequirementContextTable;
		/// <summary>
		/// Single-slot arrays and collections reused across calls so script commands allocate
		/// nothing. They are shared state, so the methods that use them must not re-enter
		/// themselves.
		/// </summary>
		private EntityMakerPayload<SimCreationPayload>[] mSpawnPayload;
		private SpawnPlacement[] mSpawnPlacements;
		private BuffAttributes[] mBuffScratchpad;
		private Collection<Entity<Sim>> mEntityScratchpad;
		private Collection<Target<Sim>> mTargetScratchpad;
		/// <summary>
		/// Initial capacity of the scratch collections; they can grow past this.
		/// </summary>
		private const int kExpectedSize = 10;
		private Collection<RosterItemAttributes> mRosterScratchpad;

		public override string ModuleName { [MethodImpl(MethodImplOptions.NoInlining)] get { return kActionModuleName; } }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Initialize()
		{
			mGameAttributes = Context.GameAttributes;
			// The entity process must be found here; SpawnEntity and the despawn and kill calls
			// use it without a null check.
			mEntityProcess = Context.FindProcess<EntityProcess<Sim, SimCreationPayload>>();
			mRTSGameMap = Context.MapProcess.RTSGameMap;

			mActionContextTable = new LuaTable();
			// One table object is created and published as the Lua global "actionContext". Later
			// calls refill that same table and never replace it, so scripts keep a valid reference
			// to it.
			FlushActionContextTable(Context.Lua.Globals, mActionContextTable);

			mRequirementContextTable = new LuaTable();
			FlushRequirementContextTable(Context.Lua.Globals, mRequirementContextTable);

			mSpawnPayload = new EntityMakerPayload<SimCreationPayload>[1];
			mSpawnPlacements = new SpawnPlacement[1];
			mBuffScratchpad = new BuffAttributes[1];
			mEntityScratchpad = new Collection<Entity<Sim>>(kExpectedSize);
			mTargetScratchpad = new Collection<Target<Sim>>(kExpectedSize);
			mRosterScratchpad = new Collection<RosterItemAttributes>(kExpectedSize);

			// Subscriptions are matched by Shutdown; the same handler delegates must be
			// unsubscribed there.
			Context.EventBuffer.Subscribe<ScriptActionPromiseEvent>(OnExecuteScriptActionPromiseEvent);
			Context.EventBuffer.Subscribe<ScriptRequirementPromiseEvent>(OnExecuteRequirementPromiseScriptEvent);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Shutdown()
		{
			mActionContextTable = null;
			mBuffScratchpad = null;
			mEntityScratchpad = null;
			mTargetScratchpad = null;
			mRosterScratchpad = null;
			mRTSGameMap = null;

			Context.EventBuffer.Unsubscribe<ScriptActionPromiseEvent>(OnExecuteScriptActionPromiseEvent);
			Context.EventBuffer.Unsubscribe<ScriptRequirementPromiseEvent>(OnExecuteRequirementPromiseScriptEvent);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ValidateBlueprint(EntityBlueprint blueprint)
		{
			if (blueprint == null)
			{
				return false;
			}

			if (blueprint.BlueprintOwner == null)
			{
				return false;
			}

			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ValidateEntity(Entity<Sim> entity)
		{
			if (entity == null)
			{
				return false;
			}

			if (!Context.GameLogicProcess.Exists(entity))
			{
				return false;
			}

			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void FlushActionContextTable(LuaTable globalTable, LuaTable actionContextTable)
		{
			// The table is cleared before it is assigned, so any stale keys from an earlier use
			// are dropped.
			actionContextTable.Clear();

			globalTable[kActionContext] = actionContextTable;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void PopulateActionContextTable(LuaTable actionContextTable, Entity<Sim> principal, Real efficiencyScalar, Target<Sim> accessory, Entity<Sim> actionCollectionOwner, Entity<Sim> executingCommander)
		{
			actionContextTable[kPrincipal] = principal;
			actionContextTable[kEfficiencyScalar] = efficiencyScalar;
			actionContextTable[kAccessory] = accessory;
			actionContextTable[kActionCollectionOwner] = actionCollectionOwner;
			actionContextTable[kExecutingCommander] = executingCommander;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void FlushRequirementContextTable(LuaTable globalTable, LuaTable requirementContextTable)
		{
			requirementContextTable.Clear();

			globalTable[kRequirementContext] = requirementContextTable;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void PopulateRequirementContextTable(LuaTable requirementContextTable, Entity<Sim> subject)
		{
			requirementContextTable[kSubject] = subject;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnExecuteScriptActionPromiseEvent(ScriptActionPromiseEvent ev)
		{
			Debug.Assert(ev != null);

			if (ev.ActionToRun is ActionScript)
			{
				Entity<Sim> principal = ev.Principal;
				Entity<Sim> accessory = null;

				TargetAttributes targetAttributes = ev.AccessoryTarget as TargetAttributes;
				if (targetAttributes != null && targetAttributes.MapTarget != null)
				{
					Entity<Sim> entity = targetAttributes.MapTarget;
					// The accessory stays null unless the map target is a live entity, so the
					// script sees nil rather than a deleted entity.
					if (entity != Entity<Sim>.None && !entity.IsDeleted)
					{
						accessory = entity;
					}
				}

				Debug.Assert(principal != null);

				// The thread is created before the table is populated, and the script starts only
				// after population, so it reads the values for this event. Efficiency is zero and
				// there is no owner or commander.
				ActionThread thread = Context.ActionThreadManager.CreateThread(mActionContextTable);
				PopulateActionContextTable(mActionContextTable, principal, Real.Zero, accessory, null, null);
				thread.StartThread(ev.ActionToRun.Script);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnExecuteRequirementPromiseScriptEvent(ScriptRequirementPromiseEvent ev)
		{
			Debug.Assert(ev != null);

			IPromise promise = ev.PromiseRequirementResult;
			RequirementAttributes requirement = ev.Requirement;
			ScriptPromise scriptPromise = promise as ScriptPromise;

			// Promises that are already resolved, or that are not ScriptPromises, are skipped so
			// the requirement script never runs twice for one promise.
			if (scriptPromise != null && !scriptPromise.IsResolved)
			{
				if (requirement.ScriptToRun != null)
				{
					// Resolution handling is registered before the script starts, so a script that
					// resolves the promise at once is still observed.
					Context.PromiseManager.ExecuteWhenResolved(scriptPromise);

					Entity<Sim> principal = ev.Entity;
					Debug.Assert(principal != null);

					ActionThread script = Context.ActionThreadManager.CreateThread(mRequirementContextTable);
					PopulateRequirementContextTable(mRequirementContextTable, principal);
					script.AddPromise(scriptPromise);
					script.StartThread(requirement.ScriptToRun);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void AddAbilityRequest(Entity<Sim> entity, AbilityObjectBase ability)
		{
			Debug.Assert(ValidateEntity(entity));
			// Asserts fire only in debug builds. The runtime check below is what protects release
			// builds, and it covers only the entity.
			Debug.Assert(ability.Magnitude >= Real.Zero);
			Debug.Assert(entity.Components.Contains<AbilityCapabilityComponent>());

			if (!ValidateEntity(entity))
			{
				return;
			}

			entity.Components.Get<AbilityCapabilityComponent>().ModifyAbility(ability, ModificationOperation.Add);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void RemoveAbilityRequest(Entity<Sim> entity, AbilityObjectBase ability)
		{
			Debug.Assert(ValidateEntity(entity));
			Debug.Assert(entity.Components.Contains<AbilityCapabilityComponent>());

			if (!ValidateEntity(entity))
			{
				return;
			}

			entity.Components.Get<AbilityCapabilityComponent>().ModifyAbility(ability, ModificationOperation.Remove);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void ModifyStatusEffect(Entity<Sim> entity, StatusEffectAttributes statusEffectAttributes, ModificationOperation operation)
		{
			Debug.Assert(ValidateEntity(entity));
			Debug.Assert(statusEffectAttributes != null);
			Debug.Assert(entity.Components.Contains<StatusEffectCapabilityComponent>());

			if (!ValidateEntity(entity) || statusEffectAttributes == null)
			{
				return;
			}

			entity.Components.Get<StatusEffectCapabilityComponent>().ModifyStatusEffect(statusEffectAttributes, operation);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void SetAbilityAutocastState(Entity<Sim> entity, AbilityAttributes abilityAttributes, bool autocastActive)
		{
			Debug.Assert(ValidateEntity(entity));
			Debug.Assert(abilityAttributes != null);

			if (!ValidateEntity(entity) || abilityAttributes == null)
			{
				return;
			}

			entity.Components.Get<AbilityCapabilityComponent>().SetAutocastState(abilityAttributes, autocastActive);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void RunAbility(Entity<Sim> executingCommander, AbilityAttributes ability, LuaTable castersTable, LuaTable targetsTable, OrderQueueOption queueOption)
		{
			Debug.Assert(ValidateEntity(executingCommander));
			Debug.Assert(ability != null);
			Debug.Assert(castersTable != null);
			Debug.Assert(targetsTable != null);

			if (!ValidateEntity(executingCommander) || ability == null || castersTable == null || targetsTable == null)
			{
				return;
			}

			AbilityCapabilityComponent abilityCapability = executingCommander.Components.Get<AbilityCapabilityComponent>();

			// The shared target scratchpad is passed as it stands; nothing here fills it from
			// targetsTable or castersTable.
			abilityCapability.RunAbility(ability, mTargetScratchpad, queueOption);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnLuaOrderFulfilled(AbilityOrderFulfillmentStatus fulfillmentStatus, AbilityAttributes ability)
		{
			if (fulfillmentStatus == AbilityOrderFulfillmentStatus.Interrupted)
			{
				Context.EventBuffer.Publish(Sim.Id, new AbilityOrderInterruptedEvent(ability, false));
			}
			else if (fulfillmentStatus == AbilityOrderFulfillmentStatus.UnableToIssue)
			{
				Context.EventBuffer.Publish(Sim.Id, new AbilityOrderIssueFailedEvent(ability));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void WaitForAbility(Entity<Sim> executingCommander, AbilityAttributes ability, LuaTable castersTable, LuaTable targetsTable, OrderQueueOption queueOption, LuaClosure onFinished)
		{
			Debug.Assert(ValidateEntity(executingCommander));
			Debug.Assert(ability != null);
			Debug.Assert(castersTable != null);
			Debug.Assert(targetsTable != null);
			Debug.Assert(onFinished != null);

			if (!ValidateEntity(executingCommander) || ability == null || castersTable == null || targetsTable == null || onFinished == null)
			{
				return;
			}

			AbilityCapabilityComponent abilityCapability = executingCommander.Components.Get<AbilityCapabilityComponent>();

			UniqueOrderID uniqueOrderID = abilityCapability.RunAbility(ability, mTargetScratchpad, queueOption);

			Reactor reactor = Context.GetReactor();
			EventBuffer<Sim> eventBuffer = Context.EventBuffer;

			// Three handlers race for the same order ID. Whichever sees it first invokes
			// onFinished once and terminates the reactor, so the other two never fire for this
			// order.
			reactor.Add<AbilityOrderFulfilledEvent>(eventBuffer, eventData =>
			{
				if (uniqueOrderID == eventData.UniqueOrderID)
				{
					// The order ID comparison filters out events from unrelated orders that pass
					// through the same event buffer.
					onFinished.Invoke(new AbilityOrderFulfillmentStatus(eventData.FulfillmentStatus), eventData.Ability);
					reactor.Terminate();
				}
			});

			reactor.Add<AbilityOrderInterruptedEvent>(eventBuffer, eventData =>
			{
				if (uniqueOrderID == eventData.UniqueOrderID)
				{
					onFinished.Invoke(new AbilityOrderFulfillmentStatus(AbilityOrderFulfillmentStatus.Interrupted), eventData.Ability);
					reactor.Terminate();
				}
			});

			reactor.Add<AbilityOrderIssueFailedEvent>(eventBuffer, eventData =>
			{
				if (uniqueOrderID == eventData.UniqueOrderID)
				{
					onFinished.Invoke(new AbilityOrderFulfillmentStatus(AbilityOrderFulfillmentStatus.UnableToIssue), eventData.Ability);
					reactor.Terminate();
				}
			});
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void RunAction(ActionProviderBase actionToRun, Entity<Sim> executingEntity, Entity<Sim> executingCommander, Entity<Sim> principal, Target<Sim> accessory)
		{
			if (actionToRun == null)
			{
				Context.Log.WriteLine("[WG] [TRIAGE TO DESIGN] Cannot run script command with null action data!");
				return;
			}

			if (!ValidateEntity(executingEntity))
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to run {1} on invalid entity {0}!", executingEntity != null ? executingEntity.ToString() : "NULL", actionToRun.ActionDescription);
				return;
			}

			if (executingCommander == null)
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to run {0} with an executingCommander that is null!", actionToRun.ActionDescription);
				return;
			}

			if (principal == null)
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to run {0} with a principal that is null!", actionToRun.ActionDescription);
				return;
			}

			AttributeBlockComponent abilityAttributeBlock = executingEntity.Components.Get<AttributeBlockComponent>();
			ActionAbilityComponent actionAbilityComponent = executingEntity.Components.Get<ActionAbilityComponent>();
			// An action counts as externally run only when an external order ID is set. This flag
			// changes how usability is judged.
			bool isExternallyRun = actionAbilityComponent != null && actionAbilityComponent.ExternalOrderID != UniqueOrderID.Invalid;

			AttributeBlockOwner owner = AttributeBlockOwner.Entity(executingEntity, executingCommander, principal);

			// Usability is checked before any attempt to run. Unusable actions are logged with the
			// state's type name and have no side effects.
			ActionUseableState actionUseableState = actionToRun.GetActionUseableState(abilityAttributeBlock, owner, null, isExternallyRun);
			if (actionUseableState is ActionUnuseable)
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to run {0} on {1} reason: non-usable: {2}", actionToRun.ActionDescription, executingEntity, actionUseableState.GetType().Name);
				return;
			}

			Real inefficiency;
			// A missing ActionAbilityComponent is treated the same as a failed run. inefficiency
			// is only assigned when TryRunIndividualAction succeeds, which is why the scalar is
			// computed after this check.
			if (actionAbilityComponent == null || !actionAbilityComponent.TryRunIndividualAction(actionToRun, mTargetScratchpad, executingCommander, out inefficiency, false))
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to run {0} on {1} reason: unable to run individual action.", actionToRun.ActionDescription, executingEntity);
				return;
			}

			ActionThread thread = Context.ActionThreadManager.CreateThread(mActionContextTable);
			// The context table is filled after the thread is created and before ExecuteActions,
			// so the actions read this call's principal and scalar.
			PopulateActionContextTable(mActionContextTable, principal, owner.GetEfficiencyScalar(inefficiency), accessory, executingEntity, executingCommander);

			actionToRun.ExecuteActions(thread, abilityAttributeBlock, owner, accessory);
		}

		/// <summary>
		/// Same steps as RunAction, then onTerminated is called once when the action thread ends.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void WaitForAction(ActionProviderBase actionToRun, Entity<Sim> executingEntity, Entity<Sim> executingCommander, Entity<Sim> principal, Target<Sim> accessory, LuaClosure onTerminated)
		{
			if (actionToRun == null)
			{
				Context.Log.WriteLine("[WG] [TRIAGE TO DESIGN] Cannot run script command with null action data!");
				return;
			}

			if (!ValidateEntity(executingEntity))
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to run {1} on invalid entity {0}!", executingEntity != null ? executingEntity.ToString() : "NULL", actionToRun.ActionDescription);
				return;
			}

			if (executingCommander == null)
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to run {0} with an executingCommander that is null!", actionToRun.ActionDescription);
				return;
			}

			if (principal == null)
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to run {0} with a principal that is null!", actionToRun.ActionDescription);
				return;
			}

			AttributeBlockComponent abilityAttributeBlock = executingEntity.Components.Get<AttributeBlockComponent>();
			ActionAbilityComponent actionAbilityComponent = executingEntity.Components.Get<ActionAbilityComponent>();
			bool isExternallyRun = actionAbilityComponent != null && actionAbilityComponent.ExternalOrderID != UniqueOrderID.Invalid;

			AttributeBlockOwner owner = AttributeBlockOwner.Entity(executingEntity, executingCommander, principal);

			ActionUseableState actionUseableState = actionToRun.GetActionUseableState(abilityAttributeBlock, owner, null, isExternallyRun);
			if (actionUseableState is ActionUnuseable)
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to run {0} on {1} reason: non-usable: {2}", actionToRun.ActionDescription, executingEntity, actionUseableState.GetType().Name);
				return;
			}

			Real inefficiency;
			if (actionAbilityComponent == null || !actionAbilityComponent.TryRunIndividualAction(actionToRun, mTargetScratchpad, executingCommander, out inefficiency, false))
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to run {0} on {1} reason: unable to run individual action.", actionToRun.ActionDescription, executingEntity);
				return;
			}

			ActionThread thread = Context.ActionThreadManager.CreateThread(mActionContextTable);
			PopulateActionContextTable(mActionContextTable, principal, owner.GetEfficiencyScalar(inefficiency), accessory, executingEntity, executingCommander);

			actionToRun.ExecuteActions(thread, abilityAttributeBlock, owner, accessory);

			Reactor reactor = Context.GetReactor();
			// The reactor is terminated after the callback, so one wait fires at most once.
			reactor.AddWhenTerminated(thread, eventData =>
			{
				onTerminated.Invoke(eventData);

				reactor.Terminate();
			});
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void GetInRange(Entity<Sim> entityToGetInRange, Target<Sim> target)
		{
			if (!ValidateEntity(entityToGetInRange))
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to run GetInRange on invalid entity {0}!", entityToGetInRange != null ? entityToGetInRange.ToString() : "NULL");
				return;
			}

			sGetInRangeActionProviderInstance.GetInRange(Context, entityToGetInRange, target);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void TeleportEntityToTarget(Entity<Sim> entityToTeleport, Target<Sim> target)
		{
			if (!ValidateEntity(entityToTeleport))
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to TeleportEntityToTarget on invalid entity {0}!", entityToTeleport != null ? entityToTeleport.ToString() : "NULL");
				return;
			}

			mGameAttributes.TargetSetTransform(entityToTeleport.Components.Get<PhysicsComponent>(), target, false);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void RotateEntity(Entity<Sim> entity, int rotation)
		{
			if (!ValidateEntity(entity))
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to RotateEntity on invalid entity {0}!", entity != null ? entity.ToString() : "NULL");
				return;
			}

			PhysicsComponent physicsComponent = entity.Components.Get<PhysicsComponent>();
			if (physicsComponent == null)
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to RotateEntity on entity {0} without PhysicsComponent!", entity);
				return;
			}

			// Relative rotation: the value is added to the current rotation. Compare
			// SetEntityRotation, which replaces it.
			physicsComponent.Rotation += rotation;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void SetEntityRotation(Entity<Sim> entity, int rotation)
		{
			if (!ValidateEntity(entity))
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to SetEntityRotation on invalid entity {0}!", entity != null ? entity.ToString() : "NULL");
				return;
			}

			PhysicsComponent physicsComponent = entity.Components.Get<PhysicsComponent>();
			if (physicsComponent == null)
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to SetEntityRotation on entity {0} without PhysicsComponent!", entity);
				return;
			}

			physicsComponent.Rotation = rotation;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void CancelRallyPoint(Entity<Sim> productionOwner)
		{
			// There is no entity or component check. The order is published as an event instead of
			// being applied directly.
			SetRallyPointCancellationOrder cancelRallyPointOrder = new SetRallyPointCancellationOrder(productionOwner.Components.Get<ProductionComponent>().GetEntityId());
			Context.EventBuffer.Publish(Sim.Id, new IssueOrderEvent(cancelRallyPointOrder));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void SetRallyPoint(Entity<Sim> productionOwner, Target<Sim> destination)
		{
			// Invalid destinations are ignored silently, with no log entry.
			if (destination == null || !destination.IsValid)
			{
				return;
			}

			SetRallyPointOrder rallyPointOrder = new SetRallyPointOrder(productionOwner.Components.Get<ProductionComponent>().GetEntityId(), destination);
			Context.EventBuffer.Publish(Sim.Id, new IssueOrderEvent(rallyPointOrder));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void SetCaptured(Entity<Sim> capturableEntity, Entity<Sim> capturingEntity)
		{
			if (capturableEntity == null)
			{
				return;
			}

			CaptureComponent entityCapture = capturableEntity.Components.Get<CaptureComponent>();
			if (entityCapture == null)
			{
				return;
			}

			entityCapture.SetCaptured(capturingEntity);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void Attack(Entity<Sim> entityToMove, Target<Sim> destination)
		{
			if (entityToMove == null)
			{
				return;
			}

			sAttackActionProviderInstance.Attack(Context, entityToMove, destination);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void AttackGround(Entity<Sim> attackerEntity, Target<Sim> groundTarget)
		{
			if (attackerEntity == null)
			{
				return;
			}

			sAttackGroundActionProviderInstance.AttackGround(Context, attackerEntity, groundTarget);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void Move(Entity<Sim> entityToMove, Target<Sim> destination)
		{
			if (entityToMove == null)
			{
				return;
			}

			sMoveActionProviderInstance.Move(Context, entityToMove, destination);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void WaitForMove(Entity<Sim> entityToMove, Target<Sim> destination, LuaClosure onTerminated)
		{
			if (entityToMove == null)
			{
				return;
			}

			ActionThread orderThread = sMoveActionProviderInstance.Move(Context, entityToMove, destination);

			// A null thread means no move order started; no callback is registered, so
			// onTerminated is never invoked.
			if (orderThread == null)
			{
				return;
			}

			Reactor reactor = Context.GetReactor();
			reactor.AddWhenTerminated(orderThread, eventData =>
			{
				onTerminated.Invoke(eventData);

				reactor.Terminate();
			});
		}


		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void AttackMove(Entity<Sim> entityToAttackMove, Target<Sim> destination)
		{
			if (entityToAttackMove == null)
			{
				Context.Log.WriteLine("[WG][TRIAGE TO DESIGN] Error trying to run AttackMove on an invalid entity");
				return;
			}

			sAttackMoveActionProviderInstance.AttackMove(Context, entityToAttackMove, destination);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void WaitForAttackMove(Entity<Sim> entityToAttackMove, Target<Sim> destination, LuaClosure onTerminated)
		{
			if (entityToAttackMove == null)
			{
				Context.Log.WriteLine("[WG][TRIAGE TO DESIGN] Error trying to run AttackMove on an invalid entity");
				return;
			}

			ActionThread orderThread = sAttackMoveActionProviderInstance.AttackMove(Context, entityToAttackMove, destination);

			if (orderThread == null)
			{
				return;
			}

			Reactor reactor = Context.GetReactor();
			reactor.AddWhenTerminated(orderThread, eventData =>
			{
				onTerminated.Invoke(eventData);

				reactor.Terminate();
			});
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void ModifyBuff(Entity<Sim> buffTarget, BuffAttributes buff, ModificationOperation transactionOperator)
		{
			if (!ValidateEntity(buffTarget))
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to ModifyBuff in script on invalid target {0}!", buffTarget != null ? buffTarget.ToString() : "NULL");
				return;
			}

			// prefering to not allocate a new array here to reduce the amount of GC load while scripting is in use so this has to not be re-entrant (triggering buff changes from buff changes due to scripting)
			mBuffScratchpad[0] = buff;
			Context.GameLogicProcess.RecordAndProcessBuffModifyRequest(buffTarget, mBuffScratchpad, transactionOperator, 0, 1);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void ModifyInventory(Entity<Sim> inventoryOwner, InventoryAttributes inventoryID, int amountToModify, TransactionOperator transactionOperator)
		{
			// This script contract is obsolete.  Use ModifyInventoryWithUnit.

			if (!ValidateEntity(inventoryOwner))
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to ModifyInventory on invalid target {0}!", inventoryOwner != null ? inventoryOwner.ToString() : "NULL");
				return;
			}

			if (!inventoryOwner.Components.Contains<InventoryComponent>())
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to ModifyInventory on target {0} without InventoryComponent!", inventoryOwner);
				return;
			}

			InventoryComponent component = inventoryOwner.Components.Get<InventoryComponent>();
			if (component == null)
			{
				return;
			}

			InventoryStoreAttributes storeAttributes = component.GetStore(inventoryID);
			if (storeAttributes == null)
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to ModifyInventory on target {0} inventory store {1} does not exist!", inventoryOwner, inventoryID != null ? inventoryID.ToString() : "NULL");
				return;
			}

			bool isPositive = amountToModify > 0;
			// Subtracting from a store that holds zero or less is refused before reaching the
			// component.
			if (!isPositive && storeAttributes.AmountInStore <= 0)
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to ModifyInventory on target {0} inventory store {1} inappropriate subtract operation while inventory is empty!", inventoryOwner, inventoryID != null ? inventoryID.ToString() : "NULL");
				return;
			}

			// This method automatically maps the amount into the store's preferred transaction unit.
			TransactionUnit proposedTransactionUnit = isPositive ? storeAttributes.PreferredIncreaseTransactionUnit : storeAttributes.PreferredDecreaseTransactionUnit;
			component.ModifyInventoryWithUnit(inventoryOwner.Id, inventoryID, amountToModify, transactionOperator, proposedTransactionUnit);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void ModifyInventoryWithUnit(Entity<Sim> inventoryOwner, InventoryAttributes inventoryID, int amountToModify, TransactionOperator transactionOperator, TransactionUnit transactionUnit)
		{
			if (transactionUnit == null)
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to ModifyInventoryWithUnit but the transactionUnit provided is nil: BIOMOD, its data is barnacled!");
				return;
			}

			if (!ValidateEntity(inventoryOwner))
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to ModifyInventoryWithUnit on invalid target {0}!", inventoryOwner != null ? inventoryOwner.ToString() : "NULL");
				return;
			}

			if (!inventoryOwner.Components.Contains<InventoryComponent>())
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to ModifyInventoryWithUnit on target {0} without InventoryComponent!", inventoryOwner);
				return;
			}

			InventoryComponent component = inventoryOwner.Components.Get<InventoryComponent>();
			component.ModifyInventoryWithUnit(inventoryOwner.Id, inventoryID, amountToModify, transactionOperator, transactionUnit);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void ModifyTransactionHandling(Entity<Sim> storeOwner, InventoryAttributes inventoryID, TransactionHandlingMode transactionHandlingMode, int minimumAmount)
		{
			if (!ValidateEntity(storeOwner))
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to modify transaction handling on invalid entity {0}!", storeOwner != null ? storeOwner.ToString() : "NULL");
				return;
			}

			if (!storeOwner.Components.Contains<InventoryComponent>())
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to ModifyTransactionHandling on target {0} without InventoryComponent!", storeOwner);
				return;
			}

			InventoryComponent component = storeOwner.Components.Get<InventoryComponent>();
			component.ModifyTransactionHandling(inventoryID, transactionHandlingMode, minimumAmount);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public bool HasInventoryOfType(Entity<Sim> storeOwner, InventoryAttributes inventoryID)
		{
			if (!ValidateEntity(storeOwner))
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to check inventory on invalid entity {0}!", storeOwner != null ? storeOwner.ToString() : "NULL");
				return false;
			}

			if (!storeOwner.Components.Contains<InventoryComponent>())
			{
				Context.Log.WriteLineFormat("[WG][TRIAGE TO DESIGN] Error trying to get inventory of type {1} for {0} without InventoryComponent!", storeOwner, inventoryID);
				return false;
			}

			InventoryComponent component = storeOwner.Components.Get<InventoryComponent>();

			Debug.Assert(component != null);

			return component.HasInventoryOfType(inventoryID);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void SetInventoryValue(Entity<Sim> inventoryOwner, InventoryAttributes inventoryID, int amount)
		{
			if (!ValidateEntity(inventoryOwner))
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to SetInventoryValue on invalid target {0}!", inventoryOwner != null ? inventoryOwner.ToString() : "NULL");
				return;
			}

			if (!inventoryOwner.Components.Contains<InventoryComponent>())
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to SetInventoryValue on target {0} without InventoryComponent!", inventoryOwner);
				return;
			}

			InventoryComponent component = inventoryOwner.Components.Get<InventoryComponent>();
			InventoryStoreAttributes storeAttributes = component != null ? component.GetStore(inventoryID) : null;
			if (storeAttributes == null)
			{
				Context.Log.WriteLine("[WG] [TRIAGE TO DESIGN] Error trying to set inventory value but the inventory store requested does not exist: BIOMOD, its data is barnacled!");
				return;
			}

			component.SetInventoryValue(inventoryOwner.Id, storeAttributes, amount);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void ProduceEntity(Entity<Sim> productionOwner, Entity<Sim> payerEntity, EntityBlueprint blueprintToProduce, int amountToProduce)
		{
			if (productionOwner == null)
			{
				Context.Log.WriteLine("[WG] [TRIAGE TO DESIGN] Trying to produce from invalid entity!");
				return;
			}

			if (!productionOwner.Components.Contains<ProductionComponent>())
			{
				Context.Log.WriteLine("[WG] [TRIAGE TO DESIGN] Trying to produce from invalid entity!");
				return;
			}

			ProductionComponent productionComponent = productionOwner.Components.Get<ProductionComponent>();

			if (payerEntity == null)
			{
				Context.Log.WriteLine("[WG] [TRIAGE TO DESIGN] Trying to produce but the payer does not exist");
				return;
			}

			// The supplied payer is replaced by its PayeeComponent's payer, so production is
			// charged to that entity. The component is assumed to be present.
			payerEntity = payerEntity.Components.Get<PayeeComponent>().Payer;

			if (payerEntity == null)
			{
				Context.Log.WriteLine("[WG] [TRIAGE TO DESIGN] Trying to produce but the payer does not exist");
				return;
			}

			// Only zero is rejected; negative amounts are passed through to SubmitOrder.
			if (amountToProduce == 0)
			{
				Context.Log.WriteLine("[WG] [TRIAGE TO DESIGN] Trying to produce but amount was sent as 0, no production");
				return;
			}

			if (blueprintToProduce == null)
			{
				Context.Log.WriteLine("[WG] [TRIAGE TO DESIGN] Trying to produce but valid entity blueprint was sent: BIOMOD, its data is barnacled!");
				return;
			}

			productionComponent.SubmitOrder(blueprintToProduce.GetInstanceID(), payerEntity, amountToProduce);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public Entity<Sim> RequestRegisteredEntity(Entity<Sim> registryOwner, EntityRegistryKeyAttributes register, RequestRegisteredMode requestMode)
		{
			if (!ValidateEntity(registryOwner))
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to RequestRegisteredEntity on invalid entity {0}!", registryOwner != null ? registryOwner.ToString() : "NULL");
				return Entity<Sim>.None;
			}

			RegistryComponent registry = registryOwner.Components.Get<RegistryComponent>();
			if (registry == null)
			{
				Context.Log.WriteLineFormat("[WG][TRIAGE TO DESIGN] Error trying to access registry from non-registryowner: BIOMOD, its data is barnacled! for owner {0}", registryOwner);
				return Entity<Sim>.None;
			}

			return registry.RequestRegisteredEntity(requestMode, register);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void Stop(Entity<Sim> entityToStop)
		{
			if (!ValidateEntity(entityToStop))
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to run StopAction on invalid entity {0}!", entityToStop != null ? entityToStop.ToString() : "NULL");
				return;
			}

			// These checks repeat the validation above; the only new condition is the
			// ActionAbilityComponent requirement.
			Debug.Assert(ValidateEntity(entityToStop));
			Debug.Assert(entityToStop.Components.Contains<ActionAbilityComponent>());

			if (!ValidateEntity(entityToStop) || !entityToStop.Components.Contains<ActionAbilityComponent>())
			{
				return;
			}

			sStopActionProviderInstance.Stop(Context, entityToStop);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void Attach(Entity<Sim> entity, Entity<Sim> toEntity, Vector3 offset, DetachOption detachOption)
		{
			Debug.Assert(ValidateEntity(entity));
			Debug.Assert(ValidateEntity(toEntity));

			// Both entities are validated up front so the log can name whichever side is invalid.
			// The mover is reported first.
			bool entityIsValid = ValidateEntity(entity);
			bool targetEntityIsValid = ValidateEntity(toEntity);

			if (!entityIsValid)
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to Attach invalid entity {0}!", entity != null ? entity.ToString() : "NULL");
				return;
			}

			if (!targetEntityIsValid)
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error entity {0} trying to Attach to an invalid entity {1}!", entity.ToString(), toEntity != null ? toEntity.ToString() : "NULL");
				return;
			}

			AttachComponent attach = entity.Components.Get<AttachComponent>();
			Debug.Assert(attach != null);

			if (attach == null)
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to attach {0} to {1} because the attachee has no attach component.", entity.ToString(), toEntity.ToString());
				return;
			}

			attach.Attach(toEntity.Id, offset, detachOption);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void Detach(Entity<Sim> entity)
		{
			Debug.Assert(ValidateEntity(entity));

			if (!ValidateEntity(entity))
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to Detach invalid entity {0}!", entity != null ? entity.ToString() : "NULL");
				return;
			}

			AttachComponent attach = entity.Components.Get<AttachComponent>();
			Debug.Assert(attach != null);

			if (attach == null)
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to attach {0} to nothing because the attachee has no attach component.", entity.ToString());
				return;
			}

			attach.Detach();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void LockMoveStyleToStrafe(Entity<Sim> entity)
		{
			Debug.Assert(ValidateEntity(entity));

			if (!ValidateEntity(entity))
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to SetMoveStyle on invalid entity {0}!", entity != null ? entity.ToString() : "NULL");
				return;
			}

			MobilityComponent mobility = entity.Components.Get<MobilityComponent>();
			if (mobility != null)
			{
				mobility.LockMoveStyle();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void UnlockMoveStyle(Entity<Sim> entity)
		{
			Debug.Assert(ValidateEntity(entity));

			if (!ValidateEntity(entity))
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to SetMoveStyle on invalid entity {0}!", entity != null ? entity.ToString() : "NULL");
				return;
			}

			MobilityComponent mobility = entity.Components.Get<MobilityComponent>();
			if (mobility != null)
			{
				mobility.UnlockMoveStyle();
			}
		}

		/// <summary>
		/// Spawns exactly one entity through the shared single-slot payload and placement arrays,
		/// and returns the first result. It is not re-entrant. The caller must pass a valid
		/// owningEntity, because its ID is read without a check.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private Entity<Sim> SpawnEntity(Entity<Sim> owningEntity, Target<Sim> spawnTarget, EntityBlueprint blueprintToSpawn, Vector3 offset, int spawnAngle, bool useSpawnAngle)
		{
			if (blueprintToSpawn == null)
			{
				// blueprintToSpawn is always null in this branch, so the log always prints "NULL".
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Blueprint Invalid!! {0}!", blueprintToSpawn != null ? blueprintToSpawn.ToString() : "NULL");
				return null;
			}

			mSpawnPayload[0] = new EntityMakerPayload<SimCreationPayload>(blueprintToSpawn.GetInstanceID(), owningEntity.GetId());
			mSpawnPlacements[0] = new SpawnPlacement(spawnTarget, false, offset + new Vector3(Real.Zero, Real.Zero, Real.Zero), useSpawnAngle, spawnAngle);

			Carbon.Core.Entities.Entity<Sim>[] result = mEntityProcess.CreateEntities(mSpawnPayload, mSpawnPlacements);

			return result[0];
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public Entity<Sim> SpawnEntityFromBlueprint(Entity<Sim> owningEntity, Target<Sim> spawnTarget, EntityBlueprint blueprintToSpawn)
		{
			if (!ValidateEntity(owningEntity))
			{
				Context.Log.Write("[WG] [TRIAGE TO DESIGN] Trying to spawn entity from an invalid Entity!");
				return null;
			}

			return SpawnEntity(owningEntity, spawnTarget, blueprintToSpawn, Vector3.Zero, 0, false);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public Entity<Sim> SpawnEntityWithOrientation(Entity<Sim> owningEntity, Target<Sim> spawnTarget, int spawnAngle, EntityBlueprint blueprintToSpawn)
		{
			if (!ValidateEntity(owningEntity))
			{
				Context.Log.Write("[WG] [TRIAGE TO DESIGN] Trying to spawn entity from an invalid Entity!");
				return null;
			}

			return SpawnEntity(owningEntity, spawnTarget, blueprintToSpawn, Vector3.Zero, spawnAngle, true);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public Entity<Sim> SpawnEntityWithOffset(Entity<Sim> owningEntity, Target<Sim> spawnTarget, Vector3 offset, EntityBlueprint blueprintToSpawn)
		{
			if (!ValidateEntity(owningEntity))
			{
				Context.Log.Write("[WG] [TRIAGE TO DESIGN] Trying to spawn entity from an invalid Entity!");
				return null;
			}

			return SpawnEntity(owningEntity, spawnTarget, blueprintToSpawn, offset, 0, false);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void InstantlyGarrisonEntities(Entity<Sim> garrisonEntity, LuaTable entitiesToGarrison)
		{
			if (garrisonEntity == null)
			{
				return;
			}

			mEntityScratchpad.Clear();

			GarrisonTransportComponent garrisonTransport = garrisonEntity.Components.Get<GarrisonTransportComponent>();
			if (garrisonTransport != null)
			{
				// Lua arrays are 1-based, so element i is read at key 1 + i; for example, a length
				// of 3 reads keys 1, 2 and 3. Each element is cast to an entity without a check.
				uint capacity = (uint)entitiesToGarrison.Length;
				for (uint i = 0; i < capacity; ++i)
				{
					garrisonTransport.Load((Entity<Sim>)entitiesToGarrison[1 + i]);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void DespawnEntity(Entity<Sim> entityToDespawn)
		{
			// Carrier payload and recoil state are cleared before removal. Despawn and kill differ
			// only in the reason that is recorded.
			if (entityToDespawn != null)
			{
				if (entityToDespawn.Components.Contains<CarrierComponent>())
				{
					entityToDespawn.Components.Get<CarrierComponent>().ClearPayload();
				}

				entityToDespawn.Components.Get<RecoilCapabilityComponent>()?.Cleanup();
				mEntityProcess.RemoveEntity(entityToDespawn.Id, EntityDestroyedReason.Remove);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void KillEntity(Entity<Sim> entityToKill)
		{
			if (entityToKill != null)
			{
				if (entityToKill.Components.Contains<CarrierComponent>())
				{
					entityToKill.Components.Get<CarrierComponent>().ClearPayload();
				}

				entityToKill.Components.Get<RecoilCapabilityComponent>()?.Cleanup();
				mEntityProcess.RemoveEntity(entityToKill.Id, EntityDestroyedReason.LuaKilled);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void ModifySuspensionState(Entity<Sim> entity, SuspensionStateChange newSuspensionState)
		{
			Debug.Assert(ValidateEntity(entity));
			Debug.Assert(newSuspensionState.IsValid);
			Debug.Assert(entity.Components.Contains<SuspensionCapabilityComponent>());

			if (!ValidateEntity(entity) || !newSuspensionState.IsValid)
			{
				return;
			}

			entity.Components.Get<SuspensionCapabilityComponent>().ModifySuspensionState(newSuspensionState);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void SetAnimationTrigger(Entity<Sim> entity, string trigger)
		{
			Debug.Assert(ValidateEntity(entity));
			Debug.Assert(!string.IsNullOrWhiteSpace(trigger));
			Debug.Assert(entity.Components.Contains<AnimationCapabilityComponent>());

			if (!ValidateEntity(entity) || string.IsNullOrWhiteSpace(trigger))
			{
				return;
			}

			entity.Components.Get<AnimationCapabilityComponent>().SetAnimationTrigger(trigger);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void SetAnimationBool(Entity<Sim> entity, string parameter, bool value)
		{
			Debug.Assert(ValidateEntity(entity));
			Debug.Assert(!string.IsNullOrWhiteSpace(parameter));
			Debug.Assert(entity.Components.Contains<AnimationCapabilityComponent>());

			if (!ValidateEntity(entity) || string.IsNullOrWhiteSpace(parameter))
			{
				return;
			}

			entity.Components.Get<AnimationCapabilityComponent>().SetAnimationBool(parameter, value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void SetAnimationInt(Entity<Sim> entity, string parameter, int value)
		{
			Debug.Assert(ValidateEntity(entity));
			Debug.Assert(!string.IsNullOrWhiteSpace(parameter));
			Debug.Assert(entity.Components.Contains<AnimationCapabilityComponent>());

			if (!ValidateEntity(entity) || string.IsNullOrWhiteSpace(parameter))
			{
				return;
			}

			entity.Components.Get<AnimationCapabilityComponent>().SetAnimationInt(parameter, value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void SetAnimationFloat(Entity<Sim> entity, string parameter, Real value)
		{
			Debug.Assert(ValidateEntity(entity));
			Debug.Assert(!string.IsNullOrWhiteSpace(parameter));
			Debug.Assert(entity.Components.Contains<AnimationCapabilityComponent>());

			if (!ValidateEntity(entity) || string.IsNullOrWhiteSpace(parameter))
			{
				return;
			}

			entity.Components.Get<AnimationCapabilityComponent>().SetAnimationFloat(parameter, value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void SpawnPowerUp(PowerUpActionAttributes actionAttributes, Target<Sim> position)
		{
			if (actionAttributes == null)
			{
				Context.Log.WriteLine("[WG] [TRIAGE TO DESIGN] Cannot run script command with null action data!");
				return;
			}

			mPowerUpService.SpawnPowerup(position, actionAttributes);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void AddRosterToCommander(Entity<Sim> commander, LuaTable luaRosters)
		{
			// Bring with you a precompiled roster via lua.
			IRoster roster = commander.Components.Get<RosterComponent>()?.Roster;
			if (roster == null)
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Cannot spawn luaRoster to {0}!", commander);

				return;
			}

			mRosterScratchpad.Clear();

			if (luaRosters != null)
			{
				// Copies the 1-based Lua list. An empty or missing table passes null to
				// AddRosterToCommander, not an empty array.
				int capacity = luaRosters.Length;
				for (int i = 0; i < capacity; ++i)
				{
					mRosterScratchpad.Add((RosterItemAttributes)luaRosters[1 + i]);
				}
			}

			RosterItemAttributes[] rosterToAdd = mRosterScratchpad.Count > 0 ? mRosterScratchpad.ToArray() : null;
			roster.AddRosterToCommander(rosterToAdd);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public bool RemoveInventoryFromEntity(Entity<Sim> entity, InventoryAttributes inventoryID)
		{
			Debug.Assert(ValidateEntity(entity));
			Debug.Assert(inventoryID != null);

			if (!ValidateEntity(entity) || inventoryID == null)
			{
				return false;
			}

			entity.Components.Get<InventoryComponent>().RemoveInventoryFromEntity();

			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("DEBUG")]
		private void AssertEntityCanModifyAbility(Entity<Sim> entity, AbilityObjectBase ability, ModificationOperation operation)
		{
			AbilityCapabilityComponent abilityCapabilityComponent = entity.Components.Get<AbilityCapabilityComponent>();

			bool missingAbility = object.ReferenceEquals(abilityCapabilityComponent.GetAbility(ability.GetInstanceID()), Carbon.Attributes.ObjectBase.None);

			Debug.Assert(operation != ModificationOperation.Subtract);
			Debug.Assert(operation != ModificationOperation.Multiply);

			Debug.Assert(operation != ModificationOperation.Add || missingAbility);
			Debug.Assert(operation != ModificationOperation.Remove || !missingAbility);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static ActionsModule()
		{
			sMoveActionProviderInstance = new MoveActionProvider();
			sGetInRangeActionProviderInstance = new GetInRangeActionProvider();
			sAttackActionProviderInstance = new AttackActionProvider();
			sAttackGroundActionProviderInstance = new AttackGroundActionProvider();
			sAttackMoveActionProviderInstance = new AttackMoveActionProvider();
			sStopActionProviderInstance = new StopActionProvider();
		}
	}
}

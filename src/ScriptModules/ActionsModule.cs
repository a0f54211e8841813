/*
 * Exposes simulation commands to Lua as the "actions" module, and runs the action and requirement
 * scripts that reach it as promise events from the entity process. The bound services supply the
 * entity process, game attributes, map and power-up service. Initialize publishes two reused Lua
 * tables as the globals actionContext and requirementContext, creates the scratch buffers and
 * registers the two promise handlers, which Shutdown removes again. Each exported method checks
 * its inputs, usually with ValidateEntity, and logs and returns on bad input. Otherwise it posts a
 * request event to the entity process or calls a helper action directly. Script runs and the
 * RunAction and WaitForAction calls overwrite the shared context tables before they start, so
 * scripts always read the values of the latest caller.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Audio;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Delegates;
using Carbon.Core.Entities;
using Carbon.Core.Logging;
using Carbon.Core.Services;
using Carbon.Simulation.Delegates;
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
	public partial class ActionsModule : Module, IUse<EntityProcess<Sim, SimCreationPayload>>, IUse<GameAttributes>, IUse<RTSGameMap>, IUse<PowerUpService>
	{
		/// <summary>
		/// Returned by ModuleName as the name of this module.
		/// </summary>
		private const string kActionModuleName = "actions";

		/// <summary>
		/// Global name under which mActionContextTable is stored in the Lua environment by
		/// FlushActionContextTable.
		/// </summary>
		private const string kActionContext = "actionContext";
		/// <summary>
		/// Keys written into the action context table by PopulateActionContextTable; all five are
		/// overwritten on every call.
		/// </summary>
		private const string kPrincipal = "principal";
		private const string kEfficiencyScalar = "efficiencyScalar";
		private const string kAccessory = "accessory";
		private const string kActionCollectionOwner = "actionCollectionOwner";
		private const string kExecutingCommander = "executingCommander";

		/// <summary>
		/// Global name for mRequirementContextTable, whose only key is kSubject.
		/// </summary>
		private const string kRequirementContext = "requirementContext";
		private const string kSubject = "subject";

		private const string kInvalidEntity = "[WG][TRIAGE TO DESIGN] Cannot run script command on invalid entity!  Entity is none or may have already been deleted!";
		private const string kInvalidBlueprint = "[WG][TRIAGE TO DESIGN] Cannot run script command using invalid blueprint!";

		/// <summary>
		/// Set by Bind and set back to null by Unbind; the methods below use these services without
		/// null checks, so they are only callable while the services are bound.
		/// </summary>
		private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
		private GameAttributes mGameAttributes;
		private RTSGameMap mRTSGameMap;
		private PowerUpService mPowerUpService;
		/// <summary>
		/// Pool from which WaitForAction takes one LuaEnqueActionThreadTerminatedDelegate for each
		/// wait.
		/// </summary>
		private readonly DelegatePoolService mDelegates = new DelegatePoolService();

		/// <summary>
		/// The same table instances stay stored in the globals for the module's lifetime, so later
		/// Populate writes reach scripts without storing them again.
		/// </summary>
		private LuaTable mActionContextTable;
		private LuaTable mRequirementContextTable;
		/// <summary>
		/// Single-slot arrays: SpawnEntity reuses slot 0 of the payload and placement arrays, and
		/// ModifyBuff reuses slot 0 of the buff array, overwriting each on every call.
		/// </summary>
		private EntityMakerPayload<SimCreationPayload>[] mSpawnPayload;
		private SpawnPlacement[] mSpawnPlacements;
		private BuffAttributes[] mBuffScratchpad;
		/// <summary>
		/// Passed as the caster and target lists of every ability order posted by RunAbility and
		/// WaitForAbility.
		/// </summary>
		private Collection<Entity<Sim>> mEntityScratchpad;
		private Collection<Target<Sim>> mTargetScratchpad;
		/// <summary>
		/// Initial capacity of the three scratch collections, not a limit on their size.
		/// </summary>
		private const int kExpectedSize = 10;
		/// <summary>
		/// Rebuilt from a Lua array on each AddRosterToCommander call.
		/// </summary>
		private Collection<RosterItemAttributes> mRosterScratchpad;

		public override string ModuleName { [MethodImpl(MethodImplOptions.NoInlining)] get { return kActionModuleName; } }

		/// <summary>
		/// Each service interface has a Bind that stores the service and an Unbind that sets the
		/// field to null; Unbind does not compare its argument with the stored service.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<EntityProcess<Sim, SimCreationPayload>>.Bind(EntityProcess<Sim, SimCreationPayload> service)
		{
			mEntityProcess = service;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<EntityProcess<Sim, SimCreationPayload>>.Unbind(EntityProcess<Sim, SimCreationPayload> service)
		{
			mEntityProcess = null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<GameAttributes>.Bind(GameAttributes service)
		{
			mGameAttributes = service;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<GameAttributes>.Unbind(GameAttributes service)
		{
			mGameAttributes = null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<RTSGameMap>.Bind(RTSGameMap service)
		{
			mRTSGameMap = service;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<RTSGameMap>.Unbind(RTSGameMap service)
		{
			mRTSGameMap = null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<PowerUpService>.Bind(PowerUpService service)
		{
			mPowerUpService = service;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<PowerUpService>.Unbind(PowerUpService service)
		{
			mPowerUpService = null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Initialize()
		{
			// The entity process, the game attributes and the map are bound from the simulation's
			// context; SpawnEntity and the despawn and kill calls use the process without a null check.

			mActionContextTable = new LuaTable();
			// Clear empties the new table, and the table is then stored as the global
			// actionContext; this has to happen before any script runs, because scripts read the
			// context only through the global.
			FlushActionContextTable(mLuaEnv.GlobalEnv, mActionContextTable);

			mRequirementContextTable = new LuaTable();
			FlushRequirementContextTable(mLuaEnv.GlobalEnv, mRequirementContextTable);

			// These buffers hold a single slot because every helper that uses them handles one
			// item per call.
			mSpawnPayload = new EntityMakerPayload<SimCreationPayload>[1];
			mSpawnPlacements = new SpawnPlacement[1];
			mBuffScratchpad = new BuffAttributes[1];
			mEntityScratchpad = new Collection<Entity<Sim>>(kExpectedSize);
			mTargetScratchpad = new Collection<Target<Sim>>(kExpectedSize);
			mRosterScratchpad = new Collection<RosterItemAttributes>(kExpectedSize);

			// The handlers are registered last, once the context tables exist, because both
			// handlers write into those tables.
			mEntityProcess.AddHandler<ScriptActionPromiseEvent>(OnExecuteScriptActionPromiseEvent);
			mEntityProcess.AddHandler<ScriptRequirementPromiseEvent>(OnExecuteRequirementPromiseScriptEvent);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Shutdown()
		{
			// The tables and scratchpads are dropped here; any exported method called after
			// Shutdown finds these fields null.
			mActionContextTable = null;
			mBuffScratchpad = null;
			mEntityScratchpad = null;
			mTargetScratchpad = null;
			mRosterScratchpad = null;
			mRTSGameMap = null;

			// RemoveHandler receives the same method groups given to AddHandler in Initialize, and
			// it uses mEntityProcess, so the entity process must still be bound when Shutdown
			// runs.
			mEntityProcess.RemoveHandler<ScriptActionPromiseEvent>(OnExecuteScriptActionPromiseEvent);
			mEntityProcess.RemoveHandler<ScriptRequirementPromiseEvent>(OnExecuteRequirementPromiseScriptEvent);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ValidateBlueprint(EntityBlueprint blueprint)
		{
			if (blueprint == null)
			{
				return false;
			}

			if (blueprint.ElementsArray == null)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Valid means non-null and still contained in the entity process's entity system; an
		/// entity that has been removed from that system fails the second test even though the
		/// reference is non-null.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ValidateEntity(Entity<Sim> entity)
		{
			if (entity == null)
			{
				return false;
			}

			if (!mEntityProcess.EntitySystem.Contains(entity))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Static, so it touches only the tables it is given; it empties the table and stores it
		/// under kActionContext in the given global table.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void FlushActionContextTable(LuaTable globalTable, LuaTable actionContextTable)
		{
			actionContextTable.Clear();

			globalTable[kActionContext] = actionContextTable;
		}

		/// <summary>
		/// Writes all five keys on every call, so a value left by an earlier caller never survives
		/// into the next run.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void PopulateActionContextTable(LuaTable actionContextTable, Entity<Sim> principal, Real efficiencyScalar, Target<Sim> accessory, Entity<Sim> actionCollectionOwner, Entity<Sim> executingCommander)
		{
			actionContextTable[kPrincipal] = principal;
			actionContextTable[kEfficiencyScalar] = efficiencyScalar;
			actionContextTable[kAccessory] = accessory;
			actionContextTable[kActionCollectionOwner] = actionCollectionOwner;
			actionContextTable[kExecutingCommander] = executingCommander;
		}

		/// <summary>
		/// Same pattern as the action table: empty the table, then store it under
		/// kRequirementContext.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void FlushRequirementContextTable(LuaTable globalTable, LuaTable requirementContextTable)
		{
			requirementContextTable.Clear();

			globalTable[kRequirementContext] = requirementContextTable;
		}

		/// <summary>
		/// Only the subject is written; requirement scripts see nothing else through this table.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void PopulateRequirementContextTable(LuaTable requirementContextTable, Entity<Sim> subject)
		{
			requirementContextTable[kSubject] = subject;
		}

		/// <summary>
		/// Handles a ScriptActionPromiseEvent; an event without a script does nothing, and its
		/// ActionResultCallback is then never called.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnExecuteScriptActionPromiseEvent(ScriptActionPromiseEvent ev)
		{
			Debug.Assert(ev != null);

			if (ev.ScriptToRun != null)
			{
				Entity<Sim> principal = ev.Context.Principal;
				Entity<Sim> accessory = Entity<Sim>.None;

				Target<Sim> targetAttributes = ev.Context.Accessory;
				// The accessory entity is taken only when the target is valid, is set to use its
				// entity, and that entity is neither None nor invalid. For example, a target aimed
				// at a ground position with UseTargetEntity false leaves the accessory as None.
				if (targetAttributes.TargetIsValid && targetAttributes.UseTargetEntity)
				{
					Entity<Sim> entity = targetAttributes.TargetEntity;
					if (entity != Entity<Sim>.None && entity.IsValid)
					{
						accessory = entity;
					}
				}

				Debug.Assert(principal != null);

				// The table is populated before the script starts, so it reads the values for
				// this event. Efficiency is zero and there is no owner or commander. The script's
				// action fails when the script raises an error or returns false.
				PopulateActionContextTable(mActionContextTable, principal, Real.Zero, Target<Sim>.Create(accessory), Entity<Sim>.None, Entity<Sim>.None);
				// The `is false` pattern matches only a boxed boolean false, which also comes from
				// RunScript on a Lua error. A chunk that returns nil, nothing, a number or true
				// counts as Success.
				ev.ActionResultCallback(RunScript(ev.ScriptToRun, ev.ScriptSource) is false ? ActionResult.Failure : ActionResult.Success);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnExecuteRequirementPromiseScriptEvent(ScriptRequirementPromiseEvent ev)
		{
			Debug.Assert(ev != null);

			Action<bool> promise = ev.RequirementCallback;

			// A request with no callback to resolve is skipped, so the requirement script only
			// runs for someone waiting on it.
			if (promise != null)
			{
				// When the callback is set but ScriptToRun is null, the callback is never invoked.
				if (ev.ScriptToRun != null)
				{
					Entity<Sim> principal = ev.Subject;
					Debug.Assert(principal != null);

					// The subject meets the requirement when the script's chunk returns true.
					PopulateRequirementContextTable(mRequirementContextTable, principal);
					// The `is true` pattern passes only a boxed boolean true; nil, numbers,
					// strings and the false that RunScript returns on a Lua error all resolve the
					// promise with false.
					promise(RunScript(ev.ScriptToRun, ev.ScriptSource) is true);
				}
			}
		}

		/// <summary>
		/// Runs a script's text in the module's Lua environment and gives the first value its chunk
		/// returns; a Lua error is printed to the environment and gives false.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private object RunScript(string script, string source)
		{
			try
			{
				// Only LuaInterpreterException is caught; any other exception thrown while the
				// chunk runs leaves RunScript and reaches the caller.
				return mLuaEnv.DoString(script, source);
			}
			catch (LuaInterpreterException e)
			{
				mLuaEnv.Print(e.Message);
				return false;
			}
		}

		/// <summary>
		/// The asserts fire only in debug builds; the ValidateEntity check also guards release
		/// builds, but the AbilityCollectionComponent requirement is only asserted and not checked
		/// at run time.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void AddAbilityRequest(Entity<Sim> entity, AbilityObjectBase ability)
		{
			Debug.Assert(ValidateEntity(entity));
			Debug.Assert(entity.Components.Contains<AbilityCollectionComponent>());

			if (!ValidateEntity(entity))
			{
				return;
			}

			// The change is made by whatever handles the posted event, not by this method.
			mEntityProcess.Post(ModifyAbilityCollectionRequestEvent.GetEvent(entity, ability, ModificationOperation.Add));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void RemoveAbilityRequest(Entity<Sim> entity, AbilityObjectBase ability)
		{
			Debug.Assert(ValidateEntity(entity));
			Debug.Assert(entity.Components.Contains<AbilityCollectionComponent>());

			if (!ValidateEntity(entity))
			{
				return;
			}

			// Mirror of AddAbilityRequest with a Remove operation; both pass the ability through
			// without a null check.
			mEntityProcess.Post(ModifyAbilityCollectionRequestEvent.GetEvent(entity, ability, ModificationOperation.Remove));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void ModifyStatusEffect(Entity<Sim> entity, StatusEffectAttributes statusEffectAttributes, ModificationOperation operation)
		{
			Debug.Assert(ValidateEntity(entity));
			Debug.Assert(statusEffectAttributes != null);
			Debug.Assert(entity.Components.Contains<StatusEffectComponent<Sim>>());

			// The operation is passed through unchecked; only the entity and the attributes are
			// tested.
			if (!ValidateEntity(entity) || statusEffectAttributes == null)
			{
				return;
			}

			mEntityProcess.Post(ModifyEntityStatusEffectEvent<Sim>.GetEvent(entity, statusEffectAttributes, operation));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void SetAbilityAutocastState(Entity<Sim> entity, AbilityAttributes abilityAttributes, bool autocastActive)
		{
			Debug.Assert(ValidateEntity(entity));
			Debug.Assert(abilityAttributes != null);

			// Rejects an invalid entity or null attributes; the autocast flag is passed through as
			// given.
			if (!ValidateEntity(entity) || abilityAttributes == null)
			{
				return;
			}

			mEntityProcess.Post(SetAbilityAutocastStateEvent.GetEvent(entity, abilityAttributes, autocastActive));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void RunAbility(Entity<Sim> executingCommander, AbilityAttributes ability, LuaTable castersTable, LuaTable targetsTable, OrderQueueOption queueOption)
		{
			Debug.Assert(ValidateEntity(executingCommander));
			Debug.Assert(ability != null);
			Debug.Assert(castersTable != null);
			Debug.Assert(targetsTable != null);

			// All four arguments must be present, even though castersTable and targetsTable are
			// not read.
			if (!ValidateEntity(executingCommander) || ability == null || castersTable == null || targetsTable == null)
			{
				return;
			}

			// The commander orders its casters through the ability orders. The shared caster and
			// target scratchpads are passed as they stand; nothing here fills them from
			// targetsTable or castersTable.
			mEntityProcess.Post(EnqueueAbilityOrderEvent.GetEvent(executingCommander, ability, mEntityScratchpad, mTargetScratchpad, queueOption));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnLuaOrderFulfilled(AbilityOrderFulfillmentStatus fulfillmentStatus, AbilityAttributes ability)
		{
			if (fulfillmentStatus == AbilityOrderFulfillmentStatus.Interrupted)
			{
				Context.Log.WriteLineFormat("[WG] The order of {0} was interrupted.", ability);
			}
			else if (fulfillmentStatus == AbilityOrderFulfillmentStatus.Invalidated)
			{
				Context.Log.WriteLineFormat("[WG] The order of {0} could no longer be completed.", ability);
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

			// The same checks as RunAbility, plus a required onFinished closure.
			if (!ValidateEntity(executingCommander) || ability == null || castersTable == null || targetsTable == null || onFinished == null)
			{
				return;
			}

			// The order tells its own delegate how it was fulfilled (interrupted, invalidated, a
			// success or a failure), which hands it on to onFinished.
			mEntityProcess.Post(EnqueueAbilityOrderEvent.GetEvent(executingCommander, ability, mEntityScratchpad, mTargetScratchpad, queueOption,
				(fulfillmentStatus, fulfilledAbility) =>
				{
					// The lambda captures onFinished and calls it with the fulfillment status and
					// the fulfilled ability.
					onFinished.Invoke(fulfillmentStatus, fulfilledAbility);
				}));
		}

		/// <summary>
		/// The checks run in a fixed order, and each failure logs and returns before the context
		/// table is written, so a rejected call leaves the previous run's context in place. Only
		/// executingEntity goes through ValidateEntity; the commander and the principal are only
		/// tested for null.
		/// </summary>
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
				// In this format string the entity fills {0} and the action description fills {1}.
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

			// An action without data to run cannot run. The executing entity's action collection
			// runs it on a thread of its own, at once, with the full efficiency; it checks the
			// action's principal requirement before the first run, and an unusable action ends
			// there as its data says (ActionStateOnFailedValidation).
			if (actionToRun.Action == null)
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to run {0} on {1} reason: unable to run individual action.", actionToRun.ActionDescription, executingEntity);
				return;
			}

			// The context table is filled before the thread starts, so the actions read this
			// call's principal and scalar.
			PopulateActionContextTable(mActionContextTable, principal, Real.One, accessory, executingEntity, executingCommander);

			// Posted without a callback for the thread's end; RemoveComponent is the completion
			// type passed for the action collection.
			mEntityProcess.Post(EnqueueActionEvent.GetEvent(actionToRun.Action, executingEntity, executingCommander, principal, ActionCollectionCompletionEventType.RemoveComponent, accessory));
		}

		/// <summary>
		/// Runs the same checks and writes the same context as RunAction; the difference is a
		/// pooled delegate that wraps onTerminated and mLuaEnv and is handed on to the enqueue
		/// event. onTerminated itself is not null-checked.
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

			if (actionToRun.Action == null)
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to run {0} on {1} reason: unable to run individual action.", actionToRun.ActionDescription, executingEntity);
				return;
			}

			PopulateActionContextTable(mActionContextTable, principal, Real.One, accessory, executingEntity, executingCommander);

			// The thread's delegate hears of its end, so one wait fires at most once.
			LuaEnqueActionThreadTerminatedDelegate onThreadTerminated = mDelegates.GetDelegate<LuaEnqueActionThreadTerminatedDelegate>().Initialize(onTerminated, mLuaEnv);
			// The false and null arguments sit positionally ahead of the termination callback, so
			// they must stay in this order.
			mEntityProcess.Post(EnqueueActionEvent.GetEvent(actionToRun.Action, executingEntity, executingCommander, principal, ActionCollectionCompletionEventType.RemoveComponent, accessory,
				false, null, onThreadTerminated.Execute));
		}

		/// <summary>
		/// Only the entity is validated; the target is turned into a position by
		/// GetValidatedTargetPosition2, and that position is set using the map's height grid layer
		/// and grid bounds.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void TeleportEntityToTarget(Entity<Sim> entityToTeleport, Target<Sim> target)
		{
			if (!ValidateEntity(entityToTeleport))
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to TeleportEntityToTarget on invalid entity {0}!", entityToTeleport != null ? entityToTeleport.ToString() : "NULL");
				return;
			}

			// mRTSGameMap must be bound for this call, because Shutdown and Unbind set it to null.
			SimTransformHelper.SetEntityPosition(entityToTeleport, target.GetValidatedTargetPosition2(), mRTSGameMap.GetLayer<HeightGridLayer>(), mRTSGameMap.GridRect, mEntityProcess);
		}

		/// <summary>
		/// Relative rotation: the angle of the current orientation plus the angle of an orientation
		/// of the given degrees. For example, rotation -30 turns the entity 30 degrees back from
		/// where it faces.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void RotateEntity(Entity<Sim> entity, int rotation)
		{
			if (!ValidateEntity(entity))
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to RotateEntity on invalid entity {0}!", entity != null ? entity.ToString() : "NULL");
				return;
			}

			// Orientation is read from OrientationComponent; an entity without one is logged and
			// left unchanged.
			OrientationComponent physicsComponent = entity.Components.Get<OrientationComponent>();
			if (physicsComponent == null)
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to RotateEntity on entity {0} without PhysicsComponent!", entity);
				return;
			}

			physicsComponent.Orientation2 = new Orientation2(physicsComponent.Orientation2.Angle + new Orientation2(new Degree(rotation)).Angle);
		}

		/// <summary>
		/// Absolute rotation: the entity's current orientation is replaced by one built from the
		/// given degrees.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void SetEntityRotation(Entity<Sim> entity, int rotation)
		{
			if (!ValidateEntity(entity))
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to SetEntityRotation on invalid entity {0}!", entity != null ? entity.ToString() : "NULL");
				return;
			}

			OrientationComponent physicsComponent = entity.Components.Get<OrientationComponent>();
			if (physicsComponent == null)
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to SetEntityRotation on entity {0} without PhysicsComponent!", entity);
				return;
			}

			physicsComponent.Orientation2 = new Orientation2(new Degree(rotation));
		}

		/// <summary>
		/// Checks only for a null capturable entity and a CapturableComponent; the capturable
		/// entity is not passed through ValidateEntity, and the capturing entity is not checked at
		/// all.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void SetCaptured(Entity<Sim> capturableEntity, Entity<Sim> capturingEntity)
		{
			if (capturableEntity == null)
			{
				return;
			}

			CapturableComponent entityCapture = capturableEntity.Components.Get<CapturableComponent>();
			if (entityCapture == null)
			{
				return;
			}

			mEntityProcess.Post(ForceCaptureEvent.GetEvent(capturableEntity, capturingEntity));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void ModifyBuff(Entity<Sim> buffTarget, BuffAttributes buff, ModificationOperation transactionOperator)
		{
			// buff itself is not null-checked, so a null buff reaches the posted event.
			if (!ValidateEntity(buffTarget))
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to ModifyBuff in script on invalid target {0}!", buffTarget != null ? buffTarget.ToString() : "NULL");
				return;
			}

			// prefering to not allocate a new array here to reduce the amount of GC load while scripting is in use so this has to not be re-entrant (triggering buff changes from buff changes due to scripting)
			mBuffScratchpad[0] = buff;
			mEntityProcess.Post(ModifyBuffRequestEvent.GetEvent(buffTarget, mBuffScratchpad, transactionOperator));
		}

		/// <summary>
		/// The existence of the inventory and the empty-store case are checked here, before the
		/// amount is applied.
		/// </summary>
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

			if (!inventoryOwner.Components.Contains<Store<Sim>>())
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to ModifyInventory on target {0} without InventoryComponent!", inventoryOwner);
				return;
			}

			// Contains has already been checked, and the null test guards Get as well; it returns
			// quietly without logging.
			Store<Sim> component = inventoryOwner.Components.Get<Store<Sim>>();
			if (component == null)
			{
				return;
			}

			Inventory storeAttributes = component.InventoryManager.GetInventory(inventoryID);
			if (storeAttributes == null)
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to ModifyInventory on target {0} inventory store {1} does not exist!", inventoryOwner, inventoryID != null ? inventoryID.ToString() : "NULL");
				return;
			}

			// Zero counts as not positive, so a change of 0 on an empty store is rejected with the
			// subtract message. With amount -5 and a CurrentAmount of 3, the call goes on and the
			// operator and unit decide the result.
			bool isPositive = amountToModify > 0;
			if (!isPositive && storeAttributes.CurrentAmount <= Real.Zero)
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to ModifyInventory on target {0} inventory store {1} inappropriate subtract operation while inventory is empty!", inventoryOwner, inventoryID != null ? inventoryID.ToString() : "NULL");
				return;
			}

			// An inventory prefers no transaction unit of its own, so the amount is taken as it is.
			TransactionUnit proposedTransactionUnit = TransactionUnit.Flat;
			ModifyInventoryAction.Execute(inventoryOwner, inventoryID, amountToModify, transactionOperator, proposedTransactionUnit, Entity<Sim>.None);
		}

		/// <summary>
		/// The unit is checked first, then the entity and the Store. Unlike ModifyInventory, this
		/// method neither checks that the inventory exists nor rejects a subtract from an empty
		/// store.
		/// </summary>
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

			if (!inventoryOwner.Components.Contains<Store<Sim>>())
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to ModifyInventoryWithUnit on target {0} without InventoryComponent!", inventoryOwner);
				return;
			}

			Store<Sim> component = inventoryOwner.Components.Get<Store<Sim>>();
			ModifyInventoryAction.Execute(inventoryOwner, inventoryID, amountToModify, transactionOperator, transactionUnit, Entity<Sim>.None);
		}

		/// <summary>
		/// After the entity and Store checks, the mode and the minimum amount are passed unchanged
		/// to ModifyTransactionHandlingAction along with the entity process.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void ModifyTransactionHandling(Entity<Sim> storeOwner, InventoryAttributes inventoryID, TransactionHandlingMode transactionHandlingMode, int minimumAmount)
		{
			if (!ValidateEntity(storeOwner))
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to modify transaction handling on invalid entity {0}!", storeOwner != null ? storeOwner.ToString() : "NULL");
				return;
			}

			if (!storeOwner.Components.Contains<Store<Sim>>())
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to ModifyTransactionHandling on target {0} without InventoryComponent!", storeOwner);
				return;
			}

			Store<Sim> component = storeOwner.Components.Get<Store<Sim>>();
			ModifyTransactionHandlingAction.Execute(storeOwner, inventoryID, transactionHandlingMode, minimumAmount, mEntityProcess);
		}

		/// <summary>
		/// Returns true only when the owner is valid, has a Store and its inventory manager finds
		/// the given inventory; every other case logs and returns false.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public bool HasInventoryOfType(Entity<Sim> storeOwner, InventoryAttributes inventoryID)
		{
			if (!ValidateEntity(storeOwner))
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to check inventory on invalid entity {0}!", storeOwner != null ? storeOwner.ToString() : "NULL");
				return false;
			}

			if (!storeOwner.Components.Contains<Store<Sim>>())
			{
				Context.Log.WriteLineFormat("[WG][TRIAGE TO DESIGN] Error trying to get inventory of type {1} for {0} without InventoryComponent!", storeOwner, inventoryID);
				return false;
			}

			Store<Sim> component = storeOwner.Components.Get<Store<Sim>>();

			Debug.Assert(component != null);

			return component.InventoryManager.GetInventory(inventoryID) != null;
		}

		/// <summary>
		/// The inventory must already exist before a value is posted; the amount is passed
		/// unchecked, so it may be negative.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void SetInventoryValue(Entity<Sim> inventoryOwner, InventoryAttributes inventoryID, int amount)
		{
			if (!ValidateEntity(inventoryOwner))
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to SetInventoryValue on invalid target {0}!", inventoryOwner != null ? inventoryOwner.ToString() : "NULL");
				return;
			}

			if (!inventoryOwner.Components.Contains<Store<Sim>>())
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to SetInventoryValue on target {0} without InventoryComponent!", inventoryOwner);
				return;
			}

			Store<Sim> component = inventoryOwner.Components.Get<Store<Sim>>();
			Inventory storeAttributes = component != null ? component.InventoryManager.GetInventory(inventoryID) : null;
			if (storeAttributes == null)
			{
				Context.Log.WriteLine("[WG] [TRIAGE TO DESIGN] Error trying to set inventory value but the inventory store requested does not exist: BIOMOD, its data is barnacled!");
				return;
			}

			mEntityProcess.Post(SetInventoryValueEvent.GetEvent(inventoryOwner, inventoryID, amount));
		}

		/// <summary>
		/// Returns None without posting when the owner is invalid or has no
		/// EntityRegistryCollection.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public Entity<Sim> RequestRegisteredEntity(Entity<Sim> registryOwner, EntityRegistryKeyAttributes register, RequestRegisteredMode requestMode)
		{
			if (!ValidateEntity(registryOwner))
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to RequestRegisteredEntity on invalid entity {0}!", registryOwner != null ? registryOwner.ToString() : "NULL");
				return Entity<Sim>.None;
			}

			EntityRegistryCollection<Sim> registry = registryOwner.Components.Get<EntityRegistryCollection<Sim>>();
			if (registry == null)
			{
				Context.Log.WriteLineFormat("[WG][TRIAGE TO DESIGN] Error trying to access registry from non-registryowner: BIOMOD, its data is barnacled! for owner {0}", registryOwner);
				return Entity<Sim>.None;
			}

			// The registry hands the entity it gives up back at once.
			Entity<Sim> requestedEntity = Entity<Sim>.None;
			// The lambda writes the local requestedEntity; whatever it holds when Post returns is
			// the result, so if the callback has not run by then the method returns None.
			mEntityProcess.Post(RequestRegisteredEntityEvent.GetEvent(registryOwner, register, requestMode, entity => requestedEntity = entity));
			return requestedEntity;
		}

		/// <summary>
		/// Both entities are validated before either is used; only the entity being attached needs
		/// an AttachmentComponent, not the one it attaches to.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void Attach(Entity<Sim> entity, Entity<Sim> toEntity, Vector3 offset, DetachOption detachOption)
		{
			Debug.Assert(ValidateEntity(entity));
			Debug.Assert(ValidateEntity(toEntity));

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

			AttachmentComponent attach = entity.Components.Get<AttachmentComponent>();
			Debug.Assert(attach != null);

			if (attach == null)
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to attach {0} to {1} because the attachee has no attach component.", entity.ToString(), toEntity.ToString());
				return;
			}

			AttachmentHelpers.Attach(entity, toEntity, offset, detachOption, mEntityProcess);
		}

		/// <summary>
		/// Requires a valid entity with an AttachmentComponent before AttachmentHelpers.Detach is
		/// called.
		/// </summary>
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

			AttachmentComponent attach = entity.Components.Get<AttachmentComponent>();
			Debug.Assert(attach != null);

			if (attach == null)
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to attach {0} to nothing because the attachee has no attach component.", entity.ToString());
				return;
			}

			AttachmentHelpers.Detach(entity, mEntityProcess);
		}

		/// <summary>
		/// An entity without a MobilityComponent is left unchanged without any log.
		/// </summary>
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

		/// <summary>
		/// The counterpart of LockMoveStyleToStrafe, and likewise silent when no MobilityComponent
		/// exists.
		/// </summary>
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
		/// The owning entity is assumed valid, since the public wrappers check it first; a null
		/// blueprint logs and returns None.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private Entity<Sim> SpawnEntity(Entity<Sim> owningEntity, Target<Sim> spawnTarget, EntityBlueprint blueprintToSpawn, Vector3 offset, int spawnAngle, bool useSpawnAngle)
		{
			if (blueprintToSpawn == null)
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Blueprint Invalid!! {0}!", blueprintToSpawn != null ? blueprintToSpawn.ToString() : "NULL");
				return Entity<Sim>.None;
			}

			// The owning entity is the spawn's parent, and its commander (itself for a commander)
			// owns it.
			Entity<Sim> commander = owningEntity.HasComponent<Commander<Sim>>() ? owningEntity : CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(owningEntity);
			// Slot 0 of the shared payload array is replaced on each spawn; the label is the
			// blueprint's name, and the entity is made already in its Completed lifetime stage.
			mSpawnPayload[0] = new EntityMakerPayload<SimCreationPayload> { Label = blueprintToSpawn.Name, Blueprint = blueprintToSpawn, LifetimeStage = EntityLifetimeStage.Completed, CreationPayload = new SimCreationPayload { CommanderEntity = commander, ParentEntity = owningEntity } };
			// Adding the zero vector leaves the offset as given; the rotation in degrees is also
			// recorded on the placement.
			mSpawnPlacements[0] = new SpawnPlacement { Offset = offset + new Vector3(Real.Zero, Real.Zero, Real.Zero), CoordinateSpace = SpawnedEntitiesCoordinateSpace.World, SpawnedEntityRotation = spawnAngle };

			// The entity stands at the target, moved by the placement's offset, and faces the
			// spawn angle when one is given; without them it stands and faces as its owner does.
			if (spawnTarget.TryGetValidTargetPosition2(out Vector2 spawnPosition))
			{
				// The offset is applied only when the target yields a position. For example, a
				// target at (10, 4) with an offset of (1, 2, 3) gives the position (11, 6, 3); the
				// height comes only from the offset's Z.
				mSpawnPayload[0].CreationPayload.HasPosition = true;
				mSpawnPayload[0].CreationPayload.Position = new Vector3(spawnPosition + new Vector2(mSpawnPlacements[0].Offset.X, mSpawnPlacements[0].Offset.Y), mSpawnPlacements[0].Offset.Z);
			}
			// The orientation is always written but only takes effect through HasOrientation,
			// which is false for the plain and offset spawns.
			mSpawnPayload[0].CreationPayload.HasOrientation = useSpawnAngle;
			mSpawnPayload[0].CreationPayload.Orientation = new Orientation2(new Degree(spawnAngle));

			// The entity is made and initialized during this call, and the new entity is returned.
			Carbon.Core.Entities.Entity<Sim>[] result = { mEntityProcess.MakeAndInitializeEntity(mSpawnPayload[0]) };

			return result[0];
		}

		/// <summary>
		/// A spawn with no offset and no spawn angle.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public Entity<Sim> SpawnEntityFromBlueprint(Entity<Sim> owningEntity, Target<Sim> spawnTarget, EntityBlueprint blueprintToSpawn)
		{
			if (!ValidateEntity(owningEntity))
			{
				Context.Log.Write("[WG] [TRIAGE TO DESIGN] Trying to spawn entity from an invalid Entity!");
				return Entity<Sim>.None;
			}

			return SpawnEntity(owningEntity, spawnTarget, blueprintToSpawn, Vector3.Zero, 0, false);
		}

		/// <summary>
		/// A spawn facing spawnAngle degrees, with no offset.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public Entity<Sim> SpawnEntityWithOrientation(Entity<Sim> owningEntity, Target<Sim> spawnTarget, int spawnAngle, EntityBlueprint blueprintToSpawn)
		{
			if (!ValidateEntity(owningEntity))
			{
				Context.Log.Write("[WG] [TRIAGE TO DESIGN] Trying to spawn entity from an invalid Entity!");
				return Entity<Sim>.None;
			}

			return SpawnEntity(owningEntity, spawnTarget, blueprintToSpawn, Vector3.Zero, spawnAngle, true);
		}

		/// <summary>
		/// A spawn moved by the offset, with no spawn angle.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public Entity<Sim> SpawnEntityWithOffset(Entity<Sim> owningEntity, Target<Sim> spawnTarget, Vector3 offset, EntityBlueprint blueprintToSpawn)
		{
			if (!ValidateEntity(owningEntity))
			{
				Context.Log.Write("[WG] [TRIAGE TO DESIGN] Trying to spawn entity from an invalid Entity!");
				return Entity<Sim>.None;
			}

			return SpawnEntity(owningEntity, spawnTarget, blueprintToSpawn, offset, 0, false);
		}

		/// <summary>
		/// Only a null garrison entity is rejected; an entity without a HostComponent leaves the
		/// call with no effect and no log.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void InstantlyGarrisonEntities(Entity<Sim> garrisonEntity, LuaTable entitiesToGarrison)
		{
			if (garrisonEntity == null)
			{
				return;
			}

			mEntityScratchpad.Clear();

			HostComponent garrisonTransport = garrisonEntity.Components.Get<HostComponent>();
			if (garrisonTransport != null)
			{
				// Lua arrays start at 1, hence the index 1 + i; a table of three entities reads
				// keys 1, 2 and 3, and each value is cast to Entity<Sim> before it is loaded.
				uint capacity = (uint)entitiesToGarrison.Length;
				for (uint i = 0; i < capacity; ++i)
				{
					LoadEntityAction.Execute(garrisonEntity, (Entity<Sim>)entitiesToGarrison[1 + i], mEntityProcess);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void DespawnEntity(Entity<Sim> entityToDespawn)
		{
			// Despawn and kill differ only in what is requested for the entity: its despawn or its
			// kill.
			if (entityToDespawn != null)
			{
				RemoveEntityAction.Execute(entityToDespawn, DespawnMethod.Despawn, mEntityProcess);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void KillEntity(Entity<Sim> entityToKill)
		{
			// Only null is rejected; validity is left to RemoveEntityAction.
			if (entityToKill != null)
			{
				RemoveEntityAction.Execute(entityToKill, DespawnMethod.Kill, mEntityProcess);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void ModifySuspensionState(Entity<Sim> entity, SuspensionStateChange newSuspensionState)
		{
			// Posting to a commander is only asserted against; Enum.IsDefined rejects any numeric
			// value that names no SuspensionStateChange member.
			Debug.Assert(ValidateEntity(entity));
			Debug.Assert(Enum.IsDefined(newSuspensionState));
			Debug.Assert(!entity.Components.Contains<Commander<Sim>>());

			if (!ValidateEntity(entity) || !Enum.IsDefined(newSuspensionState))
			{
				return;
			}

			mEntityProcess.Post(ModifyEntitySuspensionStateEvent.GetEvent(entity, newSuspensionState));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void SetAnimationTrigger(Entity<Sim> entity, string trigger)
		{
			Debug.Assert(ValidateEntity(entity));
			Debug.Assert(!string.IsNullOrWhiteSpace(trigger));

			// A trigger that is null, empty or only whitespace is rejected, as are the parameter
			// names in the three setters below.
			if (!ValidateEntity(entity) || string.IsNullOrWhiteSpace(trigger))
			{
				return;
			}

			mEntityProcess.Post(SetAnimationTriggerEvent.GetEvent(entity, trigger));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void SetAnimationBool(Entity<Sim> entity, string parameter, bool value)
		{
			Debug.Assert(ValidateEntity(entity));
			Debug.Assert(!string.IsNullOrWhiteSpace(parameter));

			if (!ValidateEntity(entity) || string.IsNullOrWhiteSpace(parameter))
			{
				return;
			}

			mEntityProcess.Post(SetAnimationBoolEvent.GetEvent(entity, parameter, value));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void SetAnimationInt(Entity<Sim> entity, string parameter, int value)
		{
			Debug.Assert(ValidateEntity(entity));
			Debug.Assert(!string.IsNullOrWhiteSpace(parameter));

			if (!ValidateEntity(entity) || string.IsNullOrWhiteSpace(parameter))
			{
				return;
			}

			mEntityProcess.Post(SetAnimationIntEvent.GetEvent(entity, parameter, value));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void SetAnimationFloat(Entity<Sim> entity, string parameter, Real value)
		{
			Debug.Assert(ValidateEntity(entity));
			Debug.Assert(!string.IsNullOrWhiteSpace(parameter));

			if (!ValidateEntity(entity) || string.IsNullOrWhiteSpace(parameter))
			{
				return;
			}

			// The Real value is converted to float for the animation event.
			mEntityProcess.Post(SetAnimationFloatEvent.GetEvent(entity, parameter, (float)value));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void SpawnPowerUp(PowerUpActionAttributes actionAttributes, Target<Sim> position)
		{
			// The position is not validated here; it is passed directly to the power-up service.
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
			Commander<Sim> roster = commander.Components.Get<Commander<Sim>>();
			if (roster == null)
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Cannot spawn luaRoster to {0}!", commander);

				return;
			}

			mRosterScratchpad.Clear();

			// A null table leaves the scratchpad empty; otherwise each entry, read from the
			// 1-based keys, is cast to RosterItemAttributes.
			if (luaRosters != null)
			{
				int capacity = luaRosters.Length;
				for (int i = 0; i < capacity; ++i)
				{
					mRosterScratchpad.Add((RosterItemAttributes)luaRosters[1 + i]);
				}
			}

			// The array serves only as a test for a non-empty roster; an empty roster posts a null
			// collection, and otherwise a new Collection is built from the scratchpad.
			RosterItemAttributes[] rosterToAdd = mRosterScratchpad.Count > 0 ? mRosterScratchpad.ToArray() : null;
			mEntityProcess.Post(ModifyRosterEvent.GetEvent(commander, rosterToAdd != null ? new Collection<RosterItemAttributes>(mRosterScratchpad) : null, ModifyRosterOperation.Add));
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

			// If the entity has no such inventory, the null-conditional passes null attributes on
			// to the event.
			mEntityProcess.Post(InventoryRegistrationRequestEvent.GetEvent(entity, StoreHelper<Sim>.GetInventoryForEntity(entity, inventoryID)?.Attributes, ModificationOperation.Remove));

			// True means only that the request was posted, not that an inventory was found or
			// removed.
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("DEBUG")]
		private void AssertEntityCanModifyAbility(Entity<Sim> entity, AbilityObjectBase ability, ModificationOperation operation)
		{
			AbilityCollectionComponent abilityCapabilityComponent = entity.Components.Get<AbilityCollectionComponent>();

			bool missingAbility = !(ability is AbilityAttributes abilityAttributes && abilityCapabilityComponent.Abilities.Contains(abilityAttributes));

			Debug.Assert(operation != ModificationOperation.Subtract);
			Debug.Assert(operation != ModificationOperation.Multiply);

			Debug.Assert(operation != ModificationOperation.Add || missingAbility);
			Debug.Assert(operation != ModificationOperation.Remove || !missingAbility);
		}
	}
}

/*
 * Runs a level's Lua script inside the simulation and exposes simulation data to it. OnInitialize
 * builds the script from the level's on-load source and creates a LuaEnv. It seeds the metagame,
 * entities, commanders, assetTypes and enum globals, loads and initializes the script modules,
 * calls Init, and adds its event handlers only when a LuaEnv was made. Each DoProcess sets fresh
 * context data, calls the script's Init with the tick length, updates the timed modules into the
 * consistency record and may collect garbage. The handlers set context data before touching Lua,
 * and OnShutdown removes the subscriptions and shuts the modules down.
 */
using Q64 = Carbon.Core.Numerics.Q64;
using Carbon.Audio;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Delegates;
using Carbon.Core.Entities;
using Carbon.Core.Logging;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Scripting.Lua;
using Carbon.Simulation.Data;
using Carbon.Simulation.ScriptEvents;
using Carbon.Simulation.ScriptModules;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
	public sealed class SimScriptProcessor : SimProcessorBase, IUse<GameAttributes>, IUse<RTSGameMap>, IUse<IFrameController>, IUse<TeamMap>, IUse<ExternalAudioSourcesMetadataService>, IUse<IAttributeDatabase>, IUse<LevelAttributes>, IDependentSubsystem
	{
		/// <summary>
		/// Profiling name handed to the base processor together with the Scripts category.
		/// </summary>
		private const string kBaseName = "Script Processor";
		/// <summary>
		/// Names of Lua globals created in OnInitialize; the handlers look the entities and
		/// commanders tables up again by these names.
		/// </summary>
		private const string kRegisteredEntitiesTableName = "entities";
		private const string kSlotCommandersTableName = "commanders";
		private const string kMetagameTableName = "metagame";
		private const string kAssetTypesName = "assetTypes";
		private const string kHelpKeyword = "help";
		private const string kUnknownLocationText = "<Unknown>";
		private static readonly Name sScriptStateLabel = new Name("ScriptStateLabel");

		private IAttributeDatabase mAttributeDatabase;
		private LevelAttributes mLoadedLevel;
		private LuaScript mScript;
		private readonly Carbon.Core.Numerics.Q64.Random mSimRNG;
		private readonly bool mUseDebugScripts;
		private LuaEnv mLuaEnv = null;
		private Module[] mScriptModules = null;
		/// <summary>
		/// With mUseFrameGC set, a mFrameGCType of 1 makes each frame run a full Lua collection and
		/// log registry memory, while 2 updates and logs the memory tracker instead; other values
		/// do nothing. Type 2 also turns on the memory report at game over.
		/// </summary>
		private bool mUseFrameGC = false;
		private int mFrameGCType = 0;
		private GameAttributes mGameAttributes;
		private RTSGameMap mRTSGameMap;
		private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
		private IFrameController mFrameController;
		private TeamMap mTeamMap;
		private ExternalAudioSourcesMetadataService mExternalAudioSourcesMetadataService;
		private SELRENEXLuaMemoryInfo mMemInfo;
		private SELRENEXLuaTypeTrackingInfo mTypeTrackingInfo;
		/// <summary>
		/// Each pair becomes a Lua global table named by the key, mapping member names to numeric
		/// values; for example TriggerVolumeContentsModifiedChangeType becomes Entering = 0,
		/// Exiting = 1.
		/// </summary>
		static readonly Dictionary<string, Type> sExportedEnums = new Dictionary<string, Type>
		{
			{ "TargetType", typeof(TargetType) },
			{ "TriggerVolumeContentsModifiedChangeType", typeof(TriggerVolumeContentsModified.TriggerVolumeChangeType) },
			{ "ScriptEventTypes", typeof(ScriptEventTypes) }
		};

		[MethodImpl(MethodImplOptions.NoInlining)]
		public SimScriptProcessor()
			: base(SimProfilerCategory.Scripts, kBaseName)
		{
		}

		/// <summary>
		/// The modules the level's script calls are made with the processor and bound from the
		/// simulation's context as it is; they join the script's Lua environment when the processor
		/// is initialized. A processor bound by hand has none.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void IDependentSubsystem.AddSubsystemDependents(ServiceContext context)
		{
			// The array's order is the order in which modules are loaded into the LuaEnv,
			// initialized, updated, shut down and have their checksums recorded.
			mScriptModules = new Module[]
			{
				new AIModule(),
				new ActionsModule(),
				new AssetsModule(),
				new AudioModule(),
				new EventsModule(new TriggerVolumeChangedEvent(), new ActionExecutedEvent(), new CommanderOwnershipChangedEvent(),
					new ScriptEvents.EntityLifetimeStageEvent(), new ScriptEvents.TransactionAppliedEvent(), new ProductionCompleteEvent(),
					new ScriptEvents.TechModifiedEvent(), new VisibilityChangedEvent(), new NISStatusChangedEvent(), new ScriptEvents.PowerUpPickedUpEvent(),
					new ScriptEvents.NISCustomEvent(), new ScriptEvents.AIGroupStateChangedEvent(), new ScriptEvents.AIGroupMovementEvent(),
					new ScriptEvents.StatusEffectTriggerEvent(), new AbilityStateTransitionEvent(), new ScriptEvents.TargetNominationChangedEvent(),
					new SimPlayerLeftMatchEvent()),
				new TalkingHeadModule(),
			};
			foreach (Module module in mScriptModules)
			{
				context.AddSubsystemDependent(module);
			}
		}

		void IUse<GameAttributes>.Bind(GameAttributes service)
		{
			mGameAttributes = service;
		}

		void IUse<GameAttributes>.Unbind(GameAttributes service)
		{
			mGameAttributes = null;
		}

		void IUse<RTSGameMap>.Bind(RTSGameMap service)
		{
			mRTSGameMap = service;
		}

		void IUse<RTSGameMap>.Unbind(RTSGameMap service)
		{
			mRTSGameMap = null;
		}

		/// <summary>
		/// CurrentSimFrame and TicksPerSecond are read from this on every frame and in every
		/// handler, so it must stay bound while the processor runs.
		/// </summary>
		void IUse<IFrameController>.Bind(IFrameController service)
		{
			mFrameController = service;
		}

		void IUse<IFrameController>.Unbind(IFrameController service)
		{
			mFrameController = null;
		}

		protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
		{
			// The script is null when the level names no script module. In that case OnInitialize
			// never created mLuaEnv, so everything below must stay inside this check.
			var script = mScript;
			if (script != null)
			{
				// Each frame starts from a fresh context with no current or triggering entity,
				// stamped with the current sim frame.
				LuaContextData contextData = new LuaContextData();
				contextData.CurrentEntity = default;
				contextData.CurrentTickCount = mFrameController.CurrentSimFrame.Value;
				contextData.TriggeringEntity = default;
				contextData.ContextName = "SimScriptProcessor";
				contextData.ContextID = Guid.Empty;
				mLuaEnv.SetContextData(contextData);
				// Runs only when OnInitialize found, after Init, a global function named by
				// sDebugTriggerEnabledNamesFunctionName.
				if (mDebugTriggerEnabledNamesClosure != null)
				{
					mLuaEnv.Call(mDebugTriggerEnabledNamesClosure);
				}
				// Init is called again each frame with the seconds per tick as a double: at 30
				// ticks per second, Real.One / 30 gives about 0.0333.
				mLuaEnv.Call(script.Init, (double)(Real.One / mFrameController.TicksPerSecond));
				// Then the modules that keep time (the every-frame callbacks, the talking heads) do
				// their frame, and their checksums join the frame's record.
				foreach (Module module in mScriptModules ?? Array.Empty<Module>())
				{
					// Only modules implementing IUpdateableModule take part, and the module
					// array's order fixes the order of their elements in the record.
					if (module is IUpdateableModule updateableModule)
					{
						updateableModule.Update();
						consistencyRecord.AddElement(updateableModule.GetLabel(), updateableModule.GetChecksum());
					}
				}
				if (mUseFrameGC && (mFrameGCType == 1))
				{
					mLuaEnv.FullGC();
					// Memory is reported in whole KB by integer division: 1,536,000 bytes logs as
					// 1500.
					Log.FileWriteLine("Sim lua registry memory: {0} KB", mLuaEnv.GetMemoryConsumption() / 1024);
				}
				else if (mUseFrameGC && (mFrameGCType == 2))
				{
					mMemInfo.UpdateLuaMemory(true);
					Log.FileWriteLine("Sim lua registry memory: {0} KB", mMemInfo.GetMemoryCount() / 1024);
				}
			}
		}

		public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
		{
			// The level's script module is required once; its source defines the global Init.
			var onLoadScript = mLoadedLevel.GetOnLoadScript();
			// A null on-load script leaves mScript null; otherwise the Debug config is used when
			// mUseDebugScripts is set, and 0 adds no config.
			mScript = onLoadScript != null ? new LuaScript(onLoadScript, mUseDebugScripts ? LuaScript.Config.Debug : 0) : null;
			var script = mScript;
			if (script != null)
			{
				mLuaEnv = new LuaEnv(script.Environment);
				// Lua debug prints go to the Lua log and screen prints are forwarded to the
				// player.
				mLuaEnv.DebugPrint += OnDebugPrint;
				mLuaEnv.ScreenPrint += OnScreenPrint;

				LuaTable metaGame = new LuaTable(mLuaEnv);
				LuaTable entities = new LuaTable(mLuaEnv);
				LuaTable commanders = new LuaTable(mLuaEnv);
				LuaTable assetTypes = new LuaTable(mLuaEnv);

				// The entities and assetTypes tables carry a Count that later code reads and
				// advances; commanders and metagame have none.
				entities["Count"] = 0;
				assetTypes["Count"] = 0;

				mLuaEnv.SetGlobal(kMetagameTableName, metaGame);
				mLuaEnv.SetGlobal(kRegisteredEntitiesTableName, entities);
				mLuaEnv.SetGlobal(kSlotCommandersTableName, commanders);
				mLuaEnv.SetGlobal(kAssetTypesName, assetTypes);

				// metagame.teams holds one team whose Count is 8 and whose entries 1 through 8 are
				// empty tables.
				var masterTeam = new LuaTable(mLuaEnv);
				metaGame["teams"] = masterTeam;
				masterTeam["Count"] = 1;

				var team0 = new LuaTable(mLuaEnv);
				masterTeam[1] = team0;
				team0["Count"] = 8;

				var teamLeaders = new LuaTable(mLuaEnv);
				metaGame["teamLeaders"] = teamLeaders;

				for (var i = 1; i < 9; ++i)
				{
					team0[i] = new LuaTable(mLuaEnv);
					// Every teamLeaders entry from 1 to 8 refers to the same team0 table, not to
					// the member table just made.
					teamLeaders[i] = team0;
				}

				// Modules are loaded and initialized after the global tables exist and before Init
				// runs.
				mLuaEnv.LoadModules(mScriptModules);
				foreach (Module module in mScriptModules ?? Array.Empty<Module>())
				{
					module.Initialize(mLuaEnv);
				}

				foreach (var exportedEnum in sExportedEnums)
				{
					// A listed type that is not an enum is logged and skipped rather than stopping
					// initialization.
					if (!exportedEnum.Value.IsEnum)
					{
						Log.WriteWarning(LogTag.Lua, $"Type {exportedEnum.Value} is not an enum!");
						continue;
					}

					var enumTable = new LuaTable(mLuaEnv);
					foreach (var enumVal in Enum.GetValues(exportedEnum.Value))
					{
						var key = ((ValueType)enumVal).ToString();
						// Keys are the member names and values are the enum values converted to
						// double.
						enumTable[key] = (double)System.Convert.ChangeType(enumVal, typeof(double));
					}
					mLuaEnv.SetGlobal(exportedEnum.Key, enumTable);
				}

				// Unlike the per-frame call, this first Init call passes no tick length, and it is
				// skipped when the script defines no Init.
				if (script.Init != null)
				{
					mLuaEnv.Call(script.Init);
				}

				// Asset types are filled after Init, so Init sees assetTypes.Count as 0 and no
				// entries.
				RegisterAssetTypes(assetTypes, mAttributeDatabase);

				// Debug mode is read back from the built script's config; without the flag the
				// release triggers are reported.
				var useDebugScripts = (script.ScriptConfig & LuaScript.Config.Debug) != 0 ? true : false;

				if (useDebugScripts)
				{
					Log.WriteInfo(LogTag.Lua, $"Using Debug Triggers.", mAttributeDatabase.Name);
				}
				else
				{
					Log.WriteInfo(LogTag.Lua, $"Using Release Triggers.", mAttributeDatabase.Name);
				}
				// Looked up after Init so that a function defined by Init is found; DoProcess then
				// calls it at the start of each frame.
				mDebugTriggerEnabledNamesClosure = mLuaEnv.GetGlobalClosure(sDebugTriggerEnabledNamesFunctionName);
			}
			else
			{
				Log.WriteInfo(LogTag.Lua, $"Level \"{mLoadedLevel.Name}\" names no script module. Skipping the creation of LuaEnv.");
			}

			// The handlers use mLuaEnv without a null check, so they are added only when a LuaEnv
			// exists.
			if (mLuaEnv == null)
			{
				return;
			}
			// Handlers are added after Init and the globals, so every handler finds the entities
			// and commanders tables in place.
			entityProcess.AddHandler<SlotCommandersInitializedEvent>(OnSlotCommandersInitializedEvent);
			entityProcess.AddHandler<ExecuteScriptEvent>(OnExecuteScriptEvent);
			entityProcess.AddHandler<RegisterScriptEntityEvent>(OnRegisterScriptEntityEvent);
			entityProcess.AddHandler<GameOverEvent>(OnGameOverEvent);
			entityProcess.AddHandler<GameStartEvent>(OnGameStartEvent);
		}

		public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
		{
			// Without a LuaEnv no handlers were added, and the modules are not shut down either.
			if (mLuaEnv == null)
			{
				return;
			}
			entityProcess.RemoveHandler<SlotCommandersInitializedEvent>(OnSlotCommandersInitializedEvent);
			entityProcess.RemoveHandler<ExecuteScriptEvent>(OnExecuteScriptEvent);
			entityProcess.RemoveHandler<RegisterScriptEntityEvent>(OnRegisterScriptEntityEvent);
			entityProcess.RemoveHandler<GameOverEvent>(OnGameOverEvent);
			entityProcess.RemoveHandler<GameStartEvent>(OnGameStartEvent);
			foreach (Module module in mScriptModules ?? Array.Empty<Module>())
			{
				module.Shutdown();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RegisterAssetTypes(LuaTable table, IAttributeDatabase attributeDatabase)
		{
			// Each non-null entry becomes key = value in the table; Count is the source's own
			// Count, so it includes any entries skipped as null.
			var assetTypes = attributeDatabase.AttributeIDsWithNames;
			foreach(var type in assetTypes)
			{
				if (type == null)
				{
					continue;
				}
				table[type.Key] = type.Value;
			}
			table["Count"] = assetTypes.Count;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnSlotCommandersInitializedEvent(SlotCommandersInitializedEvent ev)
		{
			// The global is fetched by name at each event, so entries go into whatever table the
			// commanders global holds at that moment.
			var commandersTable = (LuaTable)mLuaEnv.GetGlobal(kSlotCommandersTableName);
			for (var i = 0; i < ev.SlotInitializedCommanders.Count; ++i)
			{
				var commander = ev.SlotInitializedCommanders[i].CommanderEntity;
				if (!commander.IsValid)
				{
					continue;
				}
				// The Lua index is the slot index plus 1, so slots with no commander leave gaps in the
				// commanders table.
				commandersTable[i + 1] = commander;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnExecuteScriptEvent(ExecuteScriptEvent ev)
		{
			// The script text is encoded as UTF-8 into a memory stream that is disposed once the
			// run ends.
			using (var stream = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(ev.ScriptToRun)))
			{
				LuaContextData contextData = new LuaContextData();
				contextData.CurrentEntity = default;
				contextData.CurrentTickCount = mFrameController.CurrentSimFrame.Value;
				contextData.TriggeringEntity = default;
				// The context is named after the event's source file, the same name used in the
				// error logs.
				contextData.ContextName = ev.SourceFile;
				contextData.ContextID = Guid.Empty;
				mLuaEnv.SetContextData(contextData);

				try
				{
					// A false result and a thrown exception are both only logged, so a failing
					// script does not escape the handler.
					if(!mLuaEnv.DoStream(stream))
					{
						Log.WriteError(LogTag.Sim, $"LuaEnv failed to execute stream from scriptFile '{ev.SourceFile}'");
					}
				}
				catch(Exception e)
				{
					Log.WriteError(LogTag.Sim, $"LuaEnv threw an Exception when it attempted to execute stream from scriptFile '{ev.SourceFile}'. Exception as follows:\n{ e.ToString() }");

				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnRegisterScriptEntityEvent(RegisterScriptEntityEvent ev)
		{
			LuaContextData contextData = new LuaContextData();
			contextData.CurrentEntity = default;
			contextData.CurrentTickCount = mFrameController.CurrentSimFrame.Value;
			contextData.TriggeringEntity = default;
			contextData.ContextName = "SimScriptProcessor";
			contextData.ContextID = Guid.Empty;
			mLuaEnv.SetContextData(contextData);

			var table = (LuaTable)mLuaEnv.GetGlobal(kRegisteredEntitiesTableName);
			var key = "Count";

			// Entities are appended as a 1-based Lua array: with Count 0 the entity lands at 1 and
			// Count becomes 1, and the next entity goes to 2. A negative Count stores nothing.
			var index = System.Convert.ToInt32(table[key]);
			if (index >= 0)
			{
				++index;
				table[key] = index;
				table[index] = ev.Entity;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnGameOverEvent(GameOverEvent ev)
		{
			LuaContextData contextData = new LuaContextData();
			contextData.CurrentEntity = default;
			contextData.CurrentTickCount = mFrameController.CurrentSimFrame.Value;
			contextData.TriggeringEntity = default;
			contextData.ContextName = "SimScriptProcessor";
			contextData.ContextID = Guid.Empty;
			mLuaEnv.SetContextData(contextData);

			// mTypeTrackingInfo is created in OnGameStartEvent under the same EnableLogging check.
			if (mLuaEnv.EnableLogging)
			{
				mTypeTrackingInfo.LogPostGameInformation();
			}

			if (mUseFrameGC && (mFrameGCType == 2))
			{
				mMemInfo.UpdateLuaMemory(true);

				Log.WriteWarning(LogTag.Sim, $"Sim Lua Memory: {mMemInfo.GetMemoryCount() / 1024} KB.");

				var registeredEntitiesTable = mLuaEnv.GetRegisteredEntitiesTable();
				var registeredEntitiesTableOriginalType = mTypeTrackingInfo.GetClrType(registeredEntitiesTable);
				// Debug.Assert is evaluated only in builds with DEBUG defined.
				System.Diagnostics.Debug.Assert(registeredEntitiesTableOriginalType == null);
				mMemInfo.UpdateClrToSelrenexFuncDict();
				mMemInfo.PruneClrToSelrenexFuncDict();

				var clrToSelrenexOriginalTypeDict = mMemInfo.GetClrToSelrenexFunctionsData();

				// This version's game over carries no demo-end flag, so the final figures are logged at
				// every game over.
				{
					// totalMemory is not reset between the array and hash passes, so the second
					// Total is their sum: 2048 array bytes and 1024 hash bytes log 2048, then
					// 3072.
					ulong totalMemory = 0;
					string dictFilePath = SELRENEXLuaMemoryInfo.GetFilePathToSave();
					string arrayFilePath = SELRENEXLuaTypeTrackingInfo.GetFilePathToSave();
					using (ILogScope memoryLogScope = Log.CreateMessageScope())
					{
						memoryLogScope.Add($"Printing Final Array Table Lua Memory");
						// Each table is backed up to its file before its per-type figures are
						// logged.
						clrToSelrenexOriginalTypeDict.BackupArrayTable(arrayFilePath);
						foreach (var typeAndCount in clrToSelrenexOriginalTypeDict.GetDict())
						{
							ulong clrTypeMemory = clrToSelrenexOriginalTypeDict.GetClrArrayTableMemory(typeAndCount.Key);
							memoryLogScope.Add($"{typeAndCount.Key.Name}: {clrTypeMemory}, {clrTypeMemory / 1024} KB");
							totalMemory += clrTypeMemory;
						}
						memoryLogScope.Add($"Total: {totalMemory} bytes, {totalMemory / 1024} KB.");
						memoryLogScope.Add($"Printing Final Hash Table Lua Memory");
						clrToSelrenexOriginalTypeDict.BackupHashTable(dictFilePath);
						foreach (var typeAndCount in clrToSelrenexOriginalTypeDict.GetDict())
						{
							ulong clrTypeMemory = clrToSelrenexOriginalTypeDict.GetClrHashTableMemory(typeAndCount.Key);
							memoryLogScope.Add($"{typeAndCount.Key.Name}: {clrTypeMemory}, {clrTypeMemory / 1024} KB");
							totalMemory += clrTypeMemory;
						}
						memoryLogScope.Add($"Total: {totalMemory} bytes, {totalMemory / 1024} KB.");
					}
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnGameStartEvent(GameStartEvent ev)
		{
			LuaContextData contextData = new LuaContextData();
			contextData.CurrentEntity = default;
			contextData.CurrentTickCount = mFrameController.CurrentSimFrame.Value;
			contextData.TriggeringEntity = default;
			contextData.ContextName = "SimScriptProcessor";
			contextData.ContextID = Guid.Empty;
			mLuaEnv.SetContextData(contextData);

			if (mLuaEnv.EnableLogging)
			{
				// A fresh tracker is made at each game start when logging is on, replacing any
				// earlier one.
				mTypeTrackingInfo = new SELRENEXLuaTypeTrackingInfo(mLuaEnv);
				mTypeTrackingInfo.LogPreGameInformation();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnDebugPrint(string output)
		{
			Log.WriteInfo(LogTag.Lua, output);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnScreenPrint(string output)
		{
			// Screen prints go to the player log under the CLIENT_SCREEN_PRINT tag.
			Log.WriteToPlayer("CLIENT_SCREEN_PRINT", output);
		}

		#region Bindings
		/// <summary>
		/// Name of the Lua global function looked up in OnInitialize.
		/// </summary>
		private const string sDebugTriggerEnabledNamesFunctionName = "Debug_TriggerGetEnabledNames";
		/// <summary>
		/// Null until OnInitialize finds the function, and always null when the level has no
		/// script.
		/// </summary>
		private LuaClosure mDebugTriggerEnabledNamesClosure;

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<TeamMap>.Bind(TeamMap service)
		{
			mTeamMap = service;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<TeamMap>.Unbind(TeamMap service)
		{
			mTeamMap = null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<ExternalAudioSourcesMetadataService>.Bind(ExternalAudioSourcesMetadataService service)
		{
			mExternalAudioSourcesMetadataService = service;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<ExternalAudioSourcesMetadataService>.Unbind(ExternalAudioSourcesMetadataService service)
		{
			mExternalAudioSourcesMetadataService = null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<IAttributeDatabase>.Bind(IAttributeDatabase service)
		{
			// RegisterAssetTypes and the log lines in OnInitialize read this, so it must be bound
			// first.
			mAttributeDatabase = service;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<IAttributeDatabase>.Unbind(IAttributeDatabase service)
		{
			mAttributeDatabase = null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<LevelAttributes>.Bind(LevelAttributes service)
		{
			// OnInitialize reads the on-load script and the level name from this, so it must be
			// bound before initialization.
			mLoadedLevel = service;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<LevelAttributes>.Unbind(LevelAttributes service)
		{
			mLoadedLevel = null;
		}
		#endregion
	}
}

/*
 * SetUp creates the Lua environment, routes its print events to the debug log, builds the save
 * path and subscribes to SlotCommandersInitializedEvent. TearDown undoes these steps, and both
 * rely on Bind having supplied the event system first. The settings travel as a losslessly
 * serialized Lua table whose LocalMetagame subtable holds the Difficulty and GameMode strings.
 * GetMetagameSerializedData and WritePersistence build that table; SetMetagameTableData,
 * ReadPersistence and the slot handler read it back into the two properties.
 * GetValueFromSerializedData reads a given string without changing them.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Core.Pooling;
using Carbon.Core.Services;
using Carbon.Core.Utility;
using Carbon.Core.Utility.Serialization;
using Carbon.Scripting.Lua;
using Carbon.Scripting.Lua.Interop;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Owns the session Lua environment and saves and loads the difficulty and game-mode settings
    /// to a file under the persistent data path. The session keeps both settings; the local
    /// player's slot brings them as its metagame data when the commanders are made.
    /// </summary>
    public class SessionScriptService : ISetUp, IUse<IEventSystem>
    {
        /// <summary>
        /// Selects which of the two settings GetStringForType, GetValue and
        /// GetValueFromSerializedData read.
        /// </summary>
        public enum MetaDataType
        {
            Difficulty,
            GameMode
        }

        private const bool kCompressPersistence = true;

        /// <summary>
        /// These names are repeated as literals in the methods below, so a rename must change both
        /// places.
        /// </summary>
        private const string kLocalMetagameTableName = "LocalMetagame";

        private const string kDifficultyName = "Difficulty";

        private const string kGameModeName = "GameMode";

        /// <summary>
        /// Joined under FileSystem.PersistentDataPath in SetUp, where the file name is written out
        /// again as a literal.
        /// </summary>
        private const string kPersistenceFileName = "PersistenceData.sav";

        private readonly Dictionary<Type, PoolConfiguration> mTypePools;

        private LuaEnv mLuaEnv;

        private IEventSystem mEventSystem;

        private PoolConfigProvider mPoolConfigProvider;

        /// <summary>
        /// Holds its default until SetUp builds it, so reading or writing persistence needs SetUp
        /// first.
        /// </summary>
        private Path<HostPathSystem> mPersistencePath;

        /// <summary>
        /// The session's difficulty and game mode, as the metagame data names them.
        /// </summary>
        public string Difficulty { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Both settings stay null until a slot, the save file or a caller sets them.
        /// </summary>
        public string GameMode { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public LuaEnv LuaEnv
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mLuaEnv;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                mLuaEnv = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ISetUp.SetUp()
        {
            // The environment exists only from here on, so LuaEnv is null before SetUp.
            LuaEnv = LuaEnv.Create();
            LuaEnv.DebugPrint += OnDebugPrint;
            LuaEnv.ScreenPrint += OnScreenPrint;
            mPersistencePath = new Path<HostPathSystem>(default, FileSystem.PersistentDataPath).Combine(new Path<HostPathSystem>(default, "PersistenceData.sav"));
            // Uses mEventSystem, so IUse<IEventSystem>.Bind must have run before SetUp.
            mEventSystem.AddHandler<SlotCommandersInitializedEvent>(OnSlotCommandersInitialized);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ISetUp.TearDown()
        {
            // The handler and print hooks come off before the environment shuts down, in reverse
            // order of SetUp.
            mEventSystem.RemoveHandler<SlotCommandersInitializedEvent>(OnSlotCommandersInitialized);
            LuaEnv.DebugPrint -= OnDebugPrint;
            LuaEnv.ScreenPrint -= OnScreenPrint;
            LuaEnv.Shutdown();
        }

        /// <summary>
        /// The local player's slot brings the session's settings as its metagame data; a slot
        /// without any leaves them as they are.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSlotCommandersInitialized(SlotCommandersInitializedEvent ev)
        {
            // Only the local slot with non-empty data is applied; if several entries match, each
            // is applied in turn and the last one wins.
            foreach (Data.CommanderInitializationInfo slot in ev.SlotInitializedCommanders)
            {
                if (slot.SlotIndex == ev.LocalSlot && !string.IsNullOrEmpty(slot.MetagameSerializedData))
                {
                    SetMetagameTableData(slot.MetagameSerializedData);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDebugPrint(string output)
        {
            // Both print channels end up as debug-severity entries in the simulation log.
            ModuleCore<Sim>.Instance.Log.Log(LogSeverity.Debug, output);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnScreenPrint(string output)
        {
            ModuleCore<Sim>.Instance.Log.Log(LogSeverity.Debug, output);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetMetagameSerializedData()
        {
            LuaEnv luaEnv = LuaEnv;
            LuaTable globalEnv = LuaEnv.GlobalEnv;
            // The outer table holds LocalMetagame, and the inner one holds the two strings, e.g. {
            // LocalMetagame = { Difficulty = d, GameMode = g } }.
            LuaTable val = new LuaTable(2, 0);
            LuaTable val2 = new LuaTable(2, 0);
            val2.SetFieldValue("Difficulty", LuaEnv.ToValue(GetStringForType(MetaDataType.Difficulty)));
            val2.SetFieldValue("GameMode", LuaEnv.ToValue(GetStringForType(MetaDataType.GameMode)));
            val.SetFieldValue("LocalMetagame", LuaEnv.ToValue(val2));
            return luaEnv.SerializeToLosslessString(globalEnv = val);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetMetagameTableData(string metagameSerializedData)
        {
            // Data without a LocalMetagame table takes the else branch, which logs an error and
            // keeps the current settings.
            LuaValue value = LuaEnv.DeserializeFromLosslessString(metagameSerializedData).GetFieldValue("LocalMetagame");
            if (value.ValueType == LuaValueType.Table)
            {
                LuaTable luaTable = value.CastValue<LuaTable>();
                // Both fields are read as strings and overwrite the properties.
                Difficulty = luaTable.GetFieldValueCasted<string>("Difficulty");
                GameMode = luaTable.GetFieldValueCasted<string>("GameMode");
            }
            else
            {
                Log<Sim>.LogError("Trying to read file from disk but failing the version check");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WritePersistence()
        {
            // The settings are serialized first, so the file holds the current property values.
            string metagameSerializedData = GetMetagameSerializedData();
            ModuleCore<Sim>.Instance.Log.Log(typeof(PersistenceAuthority).Name, LogSeverity.Debug, $"Attempting to write data to persistence path: {mPersistencePath}");
            ModuleCore<Sim>.Instance.FileSystem.WriteString(mPersistencePath, metagameSerializedData, true);
            ModuleCore<Sim>.Instance.Log.Log(typeof(PersistenceAuthority).Name, LogSeverity.Debug, $"Succesfully wrote file to disk: {mPersistencePath}");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReadPersistence()
        {
            string text = ModuleCore<Sim>.Instance.FileSystem.ReadString(mPersistencePath);
            // An empty or missing read logs an error and keeps the current settings.
            if (!string.IsNullOrEmpty(text))
            {
                ModuleCore<Sim>.Instance.Log.Log(typeof(PersistenceAuthority).Name, LogSeverity.Debug, $"Succesfully read data from disk from {mPersistencePath}");
                SetMetagameTableData(text);
            }
            else
            {
                Log<Sim>.LogError("Trying to read file from disk, but no data could be found.");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetStringForType(MetaDataType type)
        {
            // The "None" default survives only for a value outside the two enum members.
            string result = "None";
            switch (type)
            {
                case MetaDataType.Difficulty:
                    result = Difficulty;
                    break;
                case MetaDataType.GameMode:
                    result = GameMode;
                    break;
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TValue GetValue<TValue>(MetaDataType type)
        {
            TValue val = default(TValue);
            // If TValue cannot take a string, an error is logged and default(TValue) is returned,
            // e.g. null for a reference type.
            if (Caster.IsType<string, TValue>())
            {
                string text = null;
                switch (type)
                {
                    case MetaDataType.Difficulty:
                        text = Difficulty;
                        break;
                    case MetaDataType.GameMode:
                        text = GameMode;
                        break;
                }
                val = Caster.Cast(text, default(TValue));
            }
            else
            {
                Log<Sim>.LogError("Unable to obtain value from metagame save data since it cannot be caster to a string.");
            }
            return val;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TValue GetValueFromSerializedData<TValue>(MetaDataType type, string metagameSerializedData)
        {
            LuaValue value = LuaEnv.DeserializeFromLosslessString(metagameSerializedData).GetFieldValue("LocalMetagame");
            // Data without a LocalMetagame table fails this Precondition instead of logging,
            // unlike SetMetagameTableData.
            Precondition.Check(value.ValueType == LuaValueType.Table, "Trying to read saved metagame data; deserialized save data does not contain a LocalMetagame table.");
            LuaTable luaTable = value.CastValue<LuaTable>();
            LuaValue luaValue = null;
            switch (type)
            {
                case MetaDataType.Difficulty:
                    luaValue = luaTable.GetFieldValue("Difficulty");
                    break;
                case MetaDataType.GameMode:
                    luaValue = luaTable.GetFieldValue("GameMode");
                    break;
            }
            // An undefined MetaDataType leaves luaValue null and fails here.
            Precondition.CheckWithArg(luaValue != null, "Trying to read saved metagame data; Cannot find a value for MetaDataType {0}.", type);
            return luaValue.CastValue<TValue>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<IEventSystem>.Bind(IEventSystem service)
        {
            // Must run before SetUp, because SetUp and TearDown use the event system.
            mEventSystem = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<IEventSystem>.Unbind(IEventSystem service)
        {
            mEventSystem = null;
        }
    }
}

/*
 * Exposes level metadata and FX controls to Lua under the module name "automation". Level name,
 * width and height are read from a readonly LevelAttributes. FX count, names, spawning and
 * despawning are forwarded to four public delegates. The host must assign those delegates before
 * scripts call the matching exports, because each export invokes its delegate directly.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Scripting.Lua;
using Carbon.Simulation.Data;
using Carbon.Simulation.ScriptModules;

namespace Carbon.Simulation.ScriptModules
{
    public class AutomationModule : Module
    {
        #region Static
        /// <summary>
        /// The static backing store for Instance; the private setter means only this class can
        /// assign it.
        /// </summary>
        private static AutomationModule sInstance;
        public static AutomationModule Instance
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => sInstance;
            [MethodImpl(MethodImplOptions.NoInlining)] private set => sInstance = value;
        }
        #endregion
        
        /// <summary>
        /// These callbacks are supplied by the host. FX are addressed by an integer index that the
        /// exports pass through unchanged.
        /// </summary>
        public Func<int> GetTotalFXCountDelegate;
        public Func<int, string> GetFXNameByIndexDelegate;
        public Action<int> SpawnFXByIndexDelegate;
        public Action<int> DespawnFXByIndexDelegate;

        private const string kModuleName = "automation";

        /// <summary>
        /// Readonly, so it can be set only at its declaration or in a constructor.
        /// </summary>
        private readonly LevelAttributes mLevelAttributes;

        public override string ModuleName
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => kModuleName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LuaExport]
        public string GetLevelName()
        {
            string levelName = mLevelAttributes.Name;
            // A null name becomes the placeholder "No Name" so Lua always gets a string; an empty
            // name is returned as is.
            if (levelName == null)
                return "No Name";

            return mLevelAttributes.Name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LuaExport]
        public int GetLevelWidth()
        {
            return mLevelAttributes.Width;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LuaExport]
        public int GetLevelHeight()
        {
            return mLevelAttributes.Height;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LuaExport]
        public int GetTotalFXCount()
        {
            // Invoking an unassigned delegate throws a NullReferenceException, which propagates to
            // the calling script.
            return GetTotalFXCountDelegate();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LuaExport]
        public string GetFXNameByIndex(int index)
        {
            return GetFXNameByIndexDelegate(index);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LuaExport]
        public void SpawnFXByIndex(int index)
        {
            // Whatever happens when the index is out of range is left to the assigned delegate.
            SpawnFXByIndexDelegate(index);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LuaExport]
        public void DespawnFXByIndex(int index)
        {
            DespawnFXByIndexDelegate(index);
        }
    }
}

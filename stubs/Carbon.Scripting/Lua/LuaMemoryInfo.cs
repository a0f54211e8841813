// Stands in for the absent engine: Lua memory and type tracking for diagnostics. MoonSharp keeps
// its values on the .NET heap and reports no Lua memory figures, so every figure here is 0 and
// no CLR type is tracked.
using System;
using System.Collections.Generic;
using System.IO;

namespace Carbon.Scripting.Lua
{
    public class SELRENEXLuaMemoryInfo
    {
        private readonly LuaTableClrSizeInfoInfo mClrSizeInfo = new LuaTableClrSizeInfoInfo();

        public static string GetFilePathToSave()
        {
            return Path.Combine(Path.GetTempPath(), "LuaHashTableMemory.txt");
        }

        public void UpdateLuaMemory(bool fullUpdate)
        {
        }

        public long GetMemoryCount()
        {
            return 0;
        }

        public void UpdateClrToSelrenexFuncDict()
        {
        }

        public void PruneClrToSelrenexFuncDict()
        {
        }

        public LuaTableClrSizeInfoInfo GetClrToSelrenexFunctionsData()
        {
            return mClrSizeInfo;
        }
    }

    public class SELRENEXLuaTypeTrackingInfo
    {
        public SELRENEXLuaTypeTrackingInfo(LuaEnv luaEnv)
        {
        }

        public static string GetFilePathToSave()
        {
            return Path.Combine(Path.GetTempPath(), "LuaArrayTableMemory.txt");
        }

        public void LogPreGameInformation()
        {
        }

        public void LogPostGameInformation()
        {
        }

        public Type GetClrType(LuaTable table)
        {
            return null;
        }
    }

    public class LuaTableClrSizeInfoInfo
    {
        private readonly Dictionary<Type, ulong> mSizes = new Dictionary<Type, ulong>();

        public Dictionary<Type, ulong> GetDict()
        {
            return mSizes;
        }

        public ulong GetClrArrayTableMemory(Type type)
        {
            return 0;
        }

        public ulong GetClrHashTableMemory(Type type)
        {
            return 0;
        }

        public void BackupArrayTable(string path)
        {
        }

        public void BackupHashTable(string path)
        {
        }
    }
}

/*
 * Finds and loads Lua files into a LuaEnv, and passes tables through the Lua modules required as
 * pickle and unpickle. Module paths resolve against a given root. Embedded and debug scripts come
 * from every subfolder of sScriptModuleRoot, which must be set before those calls. Extensions come
 * only from the top level of the relative Extensions folder.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Scripting.Lua;
using Carbon.Scripting.Lua.Serialization;

namespace Carbon.Simulation
{
  public static class ScriptHelper
  {
    #region Constants
    private const string kExtensionsPath = "Extensions/";
    private const string kSearchPattern = "*.*";

    private const string kSerializeTablePath = "pickle";
    private const string kDeserializeTablePath = "unpickle";
    #endregion

    #region Fields
    /// <summary>
    /// The root for embedded scripts; Directory.GetFiles throws if it is null.
    /// </summary>
    public static string sScriptModuleRoot;
    #endregion

    #region Utility
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string LoadScriptModule(string moduleName, string scriptRootPath, string assetHint)
    {
      var scriptFileName = moduleName + ".lua";
      // Returns the path, not the script. A missing file throws with the module name, the asset
      // hint and the path.
      var scriptFilePath = System.IO.Path.Combine(scriptRootPath, scriptFileName);

      if (!File.Exists(scriptFilePath))
      {
        throw new CarbonException(
          "For load module {0}, script-bundle {1} is missing {2}", moduleName, assetHint, scriptFilePath);
      }

      return scriptFilePath;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void LoadEmbeddedScripts(LuaEnv luaEnv)
    {
      // All files are listed and then filtered by extension without regard to case, so .LUA counts
      // but .dbglua does not.
      var filePaths = Directory.GetFiles(sScriptModuleRoot, kSearchPattern, SearchOption.AllDirectories);

      foreach (var filePath in filePaths)
      {
        if (string.Compare(System.IO.Path.GetExtension(filePath), ".lua", StringComparison.OrdinalIgnoreCase) != 0)
        {
          continue;
        }
          
        luaEnv.RequireAbsolute(filePath);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void LoadEmbeddedDebugScripts(LuaEnv luaEnv)
    {
      var filePaths = Directory.GetFiles(sScriptModuleRoot, kSearchPattern, SearchOption.AllDirectories);

      foreach (var filePath in filePaths)
      {
        // Only .dbglua files pass; plain .lua files are left to LoadEmbeddedScripts.
        if (string.Compare(System.IO.Path.GetExtension(filePath), ".dbglua", StringComparison.OrdinalIgnoreCase) != 0)
        {
          continue;
        }

        luaEnv.RequireAbsolute(filePath);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void LoadExtensions(LuaEnv luaEnv)
    {
      // A relative path, so it resolves against the process's current directory.
      var filePaths = Directory.GetFiles(kExtensionsPath, "*.lua", SearchOption.TopDirectoryOnly);

      foreach (var filePath in filePaths)
      {
        luaEnv.RequireAbsolute(filePath);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string SerializeTable(LuaEnv env, LuaTable table)
    {
      var luaTable = env.Require(kSerializeTablePath);
      var disablePretty = "[[disable_pretty]]";
      // Returns the pickle module's result for the table, with the disable_pretty marker as a
      // second argument.
      return luaTable.CallSafe(new object[] {table, disablePretty});
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void DeserializeTable(LuaEnv env, string path, string serializationData)
    {
      var luaTable = env.Require(kDeserializeTablePath);
      var scriptTable = env.Require(path);
      // Passes the table that the given path loads, together with the data, to the unpickle
      // module; nothing is returned.
      luaTable.CallSafe(new object[] {scriptTable, serializationData});
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static LuaTable DeserializeTable(LuaEnv env, string serializationData)
    {
      var luaTable = env.Require(kDeserializeTablePath);
      // A fresh table goes in as the first argument and is read back from that same array slot, so
      // whatever CallSafe leaves there is returned as a table.
      var returnByReference = new object[] {LuaTable.Create(env), serializationData};
      luaTable.CallSafe(returnByReference);
      return returnByReference[0].AsTable(env);
    }
    #endregion
  }
}

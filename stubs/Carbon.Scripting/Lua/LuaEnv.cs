// Stands in for the absent engine: a Lua environment over the MoonSharp interpreter. Scripts run
// synchronously, tables iterate in insertion order, and math.random draws from the sim's
// seeded generator, so every peer runs the same script the same way.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using MoonSharp.Interpreter;

namespace Carbon.Scripting.Lua
{
    public class LuaEnv
    {
        private const string kRegisteredEntitiesTableName = "entities";

        public LuaEnv(Script environment)
        {
            State = LuaState.Of(environment);
        }

        internal LuaState State { get; }

        public event Action<string> DebugPrint
        {
            add { State.DebugPrint += value; }
            remove { State.DebugPrint -= value; }
        }

        public event Action<string> ScreenPrint
        {
            add { State.ScreenPrint += value; }
            remove { State.ScreenPrint -= value; }
        }

        public bool EnableLogging { get; set; }

        // The generator behind math.random; the sim hands in its own seeded one.
        public Core.Numerics.Q64.Random Random
        {
            get { return State.Random; }
            set { State.Random = value; }
        }

        public LuaTable GlobalEnv
        {
            get { return new LuaTable(State.Script.Globals); }
        }

        public static LuaEnv Create()
        {
            return new LuaEnv(LuaState.NewScript());
        }

        // Binding an environment to itself needs nothing more here.
        public void Initialize(LuaEnv luaEnv)
        {
        }

        public void Shutdown()
        {
            State.Calls.Clear();
            State.Script.Globals.Clear();
        }

        public void Print(string text)
        {
            State.Print(text);
        }

        public void SetGlobal(string name, LuaTable table)
        {
            State.Script.Globals.Set(name, LuaInterop.ToLua(table));
        }

        public object GetGlobal(string name)
        {
            return LuaInterop.ToClr(State.Script.Globals.Get(name));
        }

        public LuaClosure GetGlobalClosure(string name)
        {
            return GetGlobal(name) as LuaClosure;
        }

        public LuaTable NewTable()
        {
            return new LuaTable(this);
        }

        // Each module becomes a global table named after its ModuleName, holding its [LuaExport]
        // methods; Lua calls them as name.Method(...) (or name:Method(...)).
        public void LoadModules(object[] modules)
        {
            foreach (var module in modules ?? Array.Empty<object>())
            {
                if (module == null)
                {
                    continue;
                }
                var table = new Table(State.Script);
                foreach (var method in module.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (method.IsDefined(typeof(LuaExportAttribute), true))
                    {
                        table[method.Name] = DynValue.NewCallback((context, args) => CallExport(module, table, method, args), method.Name);
                    }
                }
                State.Script.Globals[GetModuleName(module)] = table;
            }
        }

        public void Unregister(object module)
        {
            State.Script.Globals.Remove(GetModuleName(module));
        }

        public bool DoStream(Stream stream)
        {
            try
            {
                State.Script.DoStream(stream);
                return true;
            }
            catch (InterpreterException e)
            {
                Print(e.DecoratedMessage ?? e.Message);
                return false;
            }
        }

        public void ExecuteString(string code)
        {
            try
            {
                State.Script.DoString(code);
            }
            catch (InterpreterException e)
            {
                throw new LuaInterpreterException(e);
            }
        }

        // Runs the code as a chunk of the given name and gives the first value it returns (null for none).
        public object DoString(string code, string chunkName)
        {
            try
            {
                return LuaInterop.ToClr(State.Script.DoString(code, null, chunkName));
            }
            catch (InterpreterException e)
            {
                throw new LuaInterpreterException(e);
            }
        }

        // Lua's require: the module's result, loaded once.
        public LuaValue Require(string moduleName)
        {
            try
            {
                return new LuaValue(State.Script.Call(State.Script.Globals.Get("require"), moduleName));
            }
            catch (InterpreterException e)
            {
                throw new LuaInterpreterException(e);
            }
        }

        // Runs the file at this path once per environment.
        public void RequireAbsolute(string path)
        {
            var fullPath = Path.GetFullPath(path);
            if (!State.LoadedFiles.Add(fullPath))
            {
                return;
            }
            try
            {
                State.Script.DoString(File.ReadAllText(fullPath), null, fullPath);
            }
            catch (InterpreterException e)
            {
                throw new LuaInterpreterException(e);
            }
        }

        // A Lua error in the called function is printed, as DoStream does, and the caller goes on.
        public void Call(LuaClosure closure)
        {
            Invoke(closure);
        }

        public void Call(LuaClosure closure, double argument)
        {
            Invoke(closure, DynValue.NewNumber(argument));
        }

        private void Invoke(LuaClosure closure, params DynValue[] arguments)
        {
            try
            {
                closure.Call(arguments);
            }
            catch (LuaInterpreterException e)
            {
                Print(e.Message);
            }
        }

        public void LuaCallBegin(LuaClosure closure)
        {
            State.Calls.Push(new LuaCallFrame { Closure = closure });
        }

        public void LuaCallPushArgument<T>(T argument)
        {
            State.Calls.Peek().Arguments.Add(LuaInterop.ToLua(argument));
        }

        // A Lua error ends the call before it reaches the caller's catch.
        public void LuaCallInvoke()
        {
            var frame = State.Calls.Peek();
            try
            {
                frame.Result = frame.Closure.Call(frame.Arguments.ToArray());
            }
            catch (LuaInterpreterException)
            {
                State.Calls.Pop();
                throw;
            }
        }

        public T LuaCallGetReturnValue<T>()
        {
            return (T)LuaInterop.ToClr(State.Calls.Peek().Result.ToScalar(), typeof(T));
        }

        public void LuaCallEnd()
        {
            State.Calls.Pop();
        }

        public void DisposeLuaClosure(int closureId)
        {
            State.Dispose(closureId);
        }

        public void SetContextData(LuaContextData contextData)
        {
            State.ContextData = contextData;
        }

        // MoonSharp's objects live on the .NET heap; there is no separate Lua heap to collect.
        public void FullGC()
        {
        }

        // MoonSharp reports no memory figure for a script, so this is always 0.
        public long GetMemoryConsumption()
        {
            return 0;
        }

        public LuaTable GetRegisteredEntitiesTable()
        {
            return GetGlobal(kRegisteredEntitiesTableName) as LuaTable;
        }

        public LuaValue ToValue(object value)
        {
            return new LuaValue(LuaInterop.ToLua(value));
        }

        // Lua constructor text of a tree of tables with number, string and boolean leaves;
        // numbers keep every bit ("R" format).
        public string SerializeToLosslessString(LuaTable table)
        {
            var text = new StringBuilder();
            Write(text, DynValue.NewTable(table.Table), new HashSet<Table>());
            return text.ToString();
        }

        public LuaTable DeserializeFromLosslessString(string text)
        {
            try
            {
                return LuaInterop.ToClr(State.Script.DoString("return " + text)) as LuaTable;
            }
            catch (InterpreterException e)
            {
                throw new LuaInterpreterException(e);
            }
        }

        private static string GetModuleName(object module)
        {
            return (string)module.GetType().GetProperty("ModuleName").GetValue(module);
        }

        private static DynValue CallExport(object module, Table moduleTable, MethodInfo method, CallbackArguments args)
        {
            var parameters = method.GetParameters();
            // name:Method(...) passes the module table first.
            var first = args.Count > 0 && args[0].Type == DataType.Table && args[0].Table == moduleTable ? 1 : 0;
            var values = new object[parameters.Length];
            for (var i = 0; i < parameters.Length; ++i)
            {
                var arg = args[first + i];
                values[i] = arg.IsNil() && parameters[i].HasDefaultValue
                    ? parameters[i].DefaultValue
                    : LuaInterop.ToClr(arg, parameters[i].ParameterType);
            }
            try
            {
                return LuaInterop.ToLua(method.Invoke(module, values));
            }
            catch (TargetInvocationException e)
            {
                throw new ScriptRuntimeException(e.InnerException);
            }
        }

        private static void Write(StringBuilder text, DynValue value, HashSet<Table> open)
        {
            switch (value.Type)
            {
                case DataType.Boolean:
                    text.Append(value.Boolean ? "true" : "false");
                    break;
                case DataType.Number:
                    var number = value.Number;
                    text.Append(double.IsNaN(number) ? "(0/0)" : double.IsInfinity(number) ? (number > 0 ? "(1/0)" : "(-1/0)")
                        : number.ToString("R", CultureInfo.InvariantCulture));
                    break;
                case DataType.String:
                    text.Append('"');
                    foreach (var c in value.String)
                    {
                        if (c == '"' || c == '\\')
                        {
                            text.Append('\\').Append(c);
                        }
                        else if (c < ' ')
                        {
                            text.Append('\\').Append(((int)c).ToString("D3", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            text.Append(c);
                        }
                    }
                    text.Append('"');
                    break;
                case DataType.Table:
                    if (!open.Add(value.Table))
                    {
                        throw new ArgumentException("A table that contains itself cannot be serialized.");
                    }
                    text.Append('{');
                    foreach (var pair in value.Table.Pairs)
                    {
                        text.Append('[');
                        Write(text, pair.Key, open);
                        text.Append("]=");
                        Write(text, pair.Value, open);
                        text.Append(',');
                    }
                    text.Append('}');
                    open.Remove(value.Table);
                    break;
                default:
                    throw new ArgumentException($"A Lua {value.Type.ToLuaTypeString()} cannot be serialized.");
            }
        }
    }
}

// Stands in for the absent engine: the state shared by every wrapper of one MoonSharp script
// (closure ids, the stack of C#-driven calls, the random source, print).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Loaders;

namespace Carbon.Scripting.Lua
{
    internal sealed class LuaState
    {
        // Interpreter parts that behave the same on every machine: no os/io, no clock.
        private const CoreModules kModules = CoreModules.Preset_HardSandbox | CoreModules.Metatables
            | CoreModules.ErrorHandling | CoreModules.Coroutine | CoreModules.LoadMethods;
        private const int kRandomSteps = 1 << 30;
        private static readonly ConditionalWeakTable<Script, LuaState> sStates = new ConditionalWeakTable<Script, LuaState>();

        private readonly Dictionary<Closure, LuaClosure> mClosures = new Dictionary<Closure, LuaClosure>(ReferenceEqualityComparer.Instance);
        private readonly Dictionary<int, LuaClosure> mClosuresById = new Dictionary<int, LuaClosure>();
        private int mNextClosureId = 1;

        public readonly Script Script;
        public readonly Stack<LuaCallFrame> Calls = new Stack<LuaCallFrame>();
        public readonly HashSet<string> LoadedFiles = new HashSet<string>();
        public Core.Numerics.Q64.Random Random = new Core.Numerics.Q64.Random(0);
        public LuaContextData ContextData;
        public Action<string> DebugPrint;
        public Action<string> ScreenPrint;

        private LuaState(Script script)
        {
            Script = script;
        }

        public static Script NewScript()
        {
            var script = new Script(kModules);
            // require looks a module up as Lua's default path does: the name itself, then with .lua.
            script.Options.ScriptLoader = new FileSystemScriptLoader { ModulePaths = ScriptLoaderBase.UnpackStringPaths("?;?.lua") };
            script.Options.DebugPrint = text => Of(script).Print(text);
            var math = script.Globals.Get("math").Table;
            math["random"] = DynValue.NewCallback((context, args) => Of(script).NextRandom(args));
            // The sim seeds the generator; scripts cannot reseed it.
            math["randomseed"] = DynValue.NewCallback((context, args) => DynValue.Nil);
            return script;
        }

        public static LuaState Of(Script script)
        {
            return sStates.GetValue(script, s => new LuaState(s));
        }

        public void Print(string text)
        {
            DebugPrint?.Invoke(text);
        }

        public LuaClosure Wrap(Closure closure)
        {
            if (!mClosures.TryGetValue(closure, out var wrapper))
            {
                wrapper = new LuaClosure(this, closure, mNextClosureId++);
                mClosures.Add(closure, wrapper);
                mClosuresById.Add(wrapper.ClosureId, wrapper);
            }
            return wrapper;
        }

        public void Dispose(int closureId)
        {
            if (mClosuresById.Remove(closureId, out var wrapper))
            {
                mClosures.Remove(wrapper.Function);
                wrapper.IsValid = false;
            }
        }

        // Lua's math.random over the sim generator: () in [0,1), (m) in [1,m], (m,n) in [m,n].
        private DynValue NextRandom(CallbackArguments args)
        {
            if (args.Count == 0)
            {
                return DynValue.NewNumber(Random.Next(0, kRandomSteps) / (double)kRandomSteps);
            }
            var low = args.Count >= 2 ? (int)args[0].Number : 1;
            var high = (int)args[args.Count >= 2 ? 1 : 0].Number;
            if (high < low)
            {
                throw new ScriptRuntimeException("bad argument to 'random' (interval is empty)");
            }
            return DynValue.NewNumber(Random.Next(low, high + 1));
        }
    }

    internal sealed class LuaCallFrame
    {
        public LuaClosure Closure;
        public readonly List<DynValue> Arguments = new List<DynValue>();
        public DynValue Result = DynValue.Nil;
    }
}

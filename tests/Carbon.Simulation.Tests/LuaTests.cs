/*
 * Reads the pickle script's source from a private static constant on the simulation assembly's
 * EmbeddedScripts type, then runs it in a new Lua environment. It checks that pickle followed by
 * unpickle keeps a string, a number and a nested table intact.
 */
using System;
using System.Reflection;
using Carbon.Scripting.Lua;
using Xunit;

namespace Carbon.Simulation.Tests
{
    public class LuaTests
    {
        // The project's embedded pickle script round-trips a table built in C# through Lua.
        [Fact]
        public void EmbeddedPickleScriptRoundTripsATable()
        {
            var scripts = Type.GetType("Carbon.Simulation.EmbeddedScripts, Carbon.Simulation", true);
            // GetRawConstantValue works only on a const field; the Type.GetType call with true
            // throws if the type is not found.
            var pickleSource = (string)scripts.GetField("sPickle", BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();
            var env = LuaEnv.Create();
            env.ExecuteString(pickleSource);
            var table = env.NewTable();
            table["name"] = "scout";
            table[1] = 2.5;
            var inner = env.NewTable();
            inner["hp"] = 40;
            table["inner"] = inner;

            var text = (string)env.GetGlobalClosure("pickle").Invoke(table);
            var back = (LuaTable)env.GetGlobalClosure("unpickle").Invoke(text);

            Assert.Equal("scout", (string)back["name"]);
            Assert.Equal(2.5, (double)back[1]);
            Assert.Equal(40, (int)((LuaTable)back["inner"])["hp"]);
        }
    }
}

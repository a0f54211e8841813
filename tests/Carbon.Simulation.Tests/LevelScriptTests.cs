/*
 * Drives SimScriptProcessor through live sessions of the example host. RunCommands schedules a
 * list of commands, waiting after each StepCommand for it to execute without failure and for a
 * later frame. Initialize binds the processor's services and a level naming a Lua module written
 * to a temporary folder by WriteModule. Global reads a Lua global through the processor's private
 * environment field, and gives null when there is no environment. The facts check
 * ExecuteScriptCommand, the Init calls at start and per tick, and the case of a level with no
 * module.
 */
using System;
using System.IO;
using System.Reflection;
using Carbon.Attributes;
using Carbon.Audio;
using Carbon.Core.Entities;
using Carbon.Core.Services;
using Carbon.Core.Utility.Profiler;
using Carbon.Scripting.Lua;
using Carbon.Simulation.Commands;
using Carbon.Simulation.Data;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    [Collection(nameof(StartProcessorsTests))]
    public class LevelScriptTests
    {
        // Starts a session and runs each command on its own frame, each after the previous
        // command's frame is fully processed.
        private static void RunCommands(Func<IFrameController, SimCommandBase[]> build)
        {
            // A fresh host per fact, ended in finally with an end command, a wait for thread exit
            // and Stop.
            var host = new ExampleHost(System.IO.Path.Combine(AppContext.BaseDirectory, "data"));
            host.Start();
            try
            {
                // Waits for two processed frames before scheduling commands.
                Assert.True(host.WaitUntil(() => host.Frames.LastProcessedSimFrame.Absolute >= 2, TimeSpan.FromSeconds(10)));
                foreach (var command in build(host.Frames))
                {
                    // Scheduling must succeed; any other command is not waited for.
                    Assert.True(host.Controller.ScheduleCommand(command));
                    // A step is waited for; another command is scheduled for the frame after the
                    // next step at the latest.
                    if (command is StepCommand step)
                    {
                        Assert.True(host.WaitUntil(() => step.Executed, TimeSpan.FromSeconds(10)));
                        Assert.Null(step.Failure);
                        // Remembers the frame after the step, so the next command starts only once
                        // a later frame has been processed.
                        uint frame = host.Frames.LastProcessedSimFrame.Absolute;
                        Assert.True(host.WaitUntil(() => host.Frames.LastProcessedSimFrame.Absolute > frame, TimeSpan.FromSeconds(10)));
                    }
                }
            }
            finally
            {
                host.Controller.ScheduleCommand(new SimCommandEnd());
                host.WaitUntil(() => host.Controller.ThreadsShouldExitNow, TimeSpan.FromSeconds(10));
                host.Stop();
            }
        }

        // The script processor bound as the simulation's processor context binds it, over a level
        // naming the given script module (null: none), and initialized on the simulation.
        private static StepCommand Initialize(SimScriptProcessor processor, string scriptModule, IFrameController frames)
        {
            // The binding and the initialization both run inside a step, so they happen on the
            // simulation thread.
            return new StepCommand
            {
                Step = sim =>
                {
                    ((IUse<ScopeBasedProfiler<SimProfilerCategory>>)processor).Bind(new ScopeBasedProfiler<SimProfilerCategory>());
                    ((IUse<IFrameController>)processor).Bind(frames);
                    ((IUse<IAttributeDatabase>)processor).Bind(new AttributeDatabase("q8", typeof(Sim).Assembly));
                    ((IUse<LevelAttributes>)processor).Bind(new LevelAttributes { ScriptModule = scriptModule });
                    ((IUse<ExternalAudioSourcesMetadataService>)processor).Bind(new ExternalAudioSourcesMetadataService());
                    processor.OnInitialize(sim);
                }
            };
        }

        private static object Global(SimScriptProcessor processor, string name)
        {
            // Reads the private mLuaEnv by reflection; it is null when the level names no script
            // module.
            var env = (LuaEnv)typeof(SimScriptProcessor).GetField("mLuaEnv", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(processor);
            return env?.GetGlobal(name);
        }

        private static string WriteModule(string source)
        {
            // MoonSharp's require turns dots into slashes, so the folder name has none.
            var folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "q8" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(System.IO.Path.Combine(folder, "level.lua"), source);
            // Returned without the .lua extension, as the module name the level refers to.
            return System.IO.Path.Combine(folder, "level");
        }

        [Fact]
        public void ExecuteScriptCommandRunsItsTextInTheLevelScriptsEnvironment()
        {
            var processor = new SimScriptProcessor();
            var command = new ExecuteScriptCommand();
            // The expected 41 holds when assetTypes.Count is 0, as with the new database bound in
            // Initialize.
            command.Setup("q8 = assetTypes.Count + 41");
            object q8 = null;
            var module = WriteModule("function Init() end");
            RunCommands(frames => new SimCommandBase[] { Initialize(processor, module, frames), command,
                new StepCommand { Step = sim => q8 = Global(processor, "q8") } });

            // The Lua number comes back as a double.
            Assert.Equal(41.0, q8);
        }

        [Fact]
        public void LevelScriptsInitRunsOnceAtStartAndEachTickWithTheFrameLength()
        {
            var processor = new SimScriptProcessor();
            // Init counts its calls and stores the dt it is passed.
            var module = WriteModule("calls = 0\nfunction Init(dt) calls = calls + 1; frameLength = dt end");
            object callsAtStart = null, callsAfterTwoTicks = null, frameLength = null;
            double expectedFrameLength = 0;
            RunCommands(frames => new SimCommandBase[] { Initialize(processor, module, frames),
                new StepCommand { Step = sim => callsAtStart = Global(processor, "calls") },
                new StepCommand
                {
                    Step = sim =>
                    {
                        // Two direct ticks on top of the call made during initialization.
                        processor.Process(sim, null);
                        processor.Process(sim, null);
                        callsAfterTwoTicks = Global(processor, "calls");
                        frameLength = Global(processor, "frameLength");
                        // One tick's length as a Real, 1 / TicksPerSecond, converted to double to
                        // match the Lua value.
                        expectedFrameLength = (double)(Core.Numerics.Q64.Real.One / frames.TicksPerSecond);
                    }
                } });

            Assert.Equal(1.0, callsAtStart);
            // 1 call at start plus 2 ticks gives 3.
            Assert.Equal(3.0, callsAfterTwoTicks);
            Assert.Equal(expectedFrameLength, frameLength);
        }

        [Fact]
        public void WithoutAScriptModuleNoLuaEnvIsCreatedAndPostedScriptsAreIgnored()
        {
            var processor = new SimScriptProcessor();
            var command = new ExecuteScriptCommand();
            command.Setup("q8 = 1");
            RunCommands(frames => new SimCommandBase[] { Initialize(processor, null, frames), command,
                new StepCommand { Step = sim => processor.Process(sim, null) } });

            // No environment exists, so the posted script set nothing and Global returns null.
            Assert.Null(Global(processor, "q8"));
        }
    }
}

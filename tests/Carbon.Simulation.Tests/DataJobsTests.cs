/*
 * Starts real sessions from a data folder written by SessionSteps.WriteData with extra entries,
 * and deletes that folder as soon as the session is up. The checks then read only what the session
 * already loaded. One test stages a blueprint's entity on the simulation thread and polls for the
 * result. Another edits game.json before start. The last loads Lua files straight from a temporary
 * folder, without a session.
 */
using System;
using System.Text.Json.Nodes;
using Carbon.Core.Entities;
using Carbon.Simulation;
using Carbon.Simulation.Commands;
using Carbon.Simulation.Data;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // Data jobs run from a session's start: blueprints made into entities, and the level's data.
    [Collection(ExampleHostCollection.Name)]
    public class DataJobsTests
    {
        // The example data with the entries given added.
        private static string WriteData(params string[] entries) => SessionSteps.WriteData(data =>
        {
            // Each entry is parsed as JSON and appended to the data array.
            foreach (string entry in entries)
            {
                data.Add(JsonNode.Parse(entry));
            }
        });

        // Makes an entity of the blueprint up to Instantiation on the simulation's thread, notes
        // its components, then advances it to Completed and notes them again.
        private sealed class MakeStagedEntityCommand : ProbeCommand
        {
            public EntityBlueprint Blueprint;
            /// <summary>
            /// Written on the simulation thread and polled from the test thread through WaitUntil;
            /// volatile keeps the read current.
            /// </summary>
            public volatile string Seen;

            protected override void Run(Sim.Simulation sim)
            {
                // Creation stops at Instantiation, so only elements active by that stage are on
                // the entity.
                Entity<Sim> entity = sim.MakeAndInitializeEntity(new EntityMakerPayload<SimCreationPayload>
                {
                    Label = "Guard",
                    Blueprint = Blueprint,
                    LifetimeStage = EntityLifetimeStage.Instantiation,
                    CreationPayload = new SimCreationPayload { CommanderEntity = Owner },
                });
                // Expected at Instantiation: the aggro component is present but the reaction is
                // not, since the reaction's ActivationStage is Construction.
                string instantiated = $"{entity.Has<AggroComponent>()} {entity.Has<AggroReactionComponent>()}";
                // Moving to Completed adds the later-stage element. The owner set in the creation
                // payload ends up in CommanderOwnership.
                sim.UpdateEntityLifetimeStage(entity, EntityLifetimeStage.Completed);
                Seen = $"{instantiated} | {entity.Has<AggroComponent>()} {entity.Has<AggroReactionComponent>()} {entity.GetComponent<CommanderOwnership<Sim>>().CommanderEntity == Owner}";
            }
        }

        [Fact]
        public void ABlueprintsElementsAreInitializedAtTheirOwnLifetimeStageOfTheEntityMadeFromIt()
        {
            string folder = WriteData(
                @"{ ""type"": ""AggroReactionAttributes"", ""id"": 22, ""name"": ""Guard reaction"", ""ActivationStage"": ""Construction"", ""AggroReportRange"": 6, ""RetreatDistance"": 3 }",
                @"{ ""type"": ""EntityBlueprint"", ""id"": 23, ""name"": ""Guard"", ""ElementsArray"": [ 21, 22 ] }");
            SessionSteps.InSession(SessionSteps.StartSession(folder), host =>
            {
                // The folder is removed once the session has started, so everything below reads
                // the data loaded at start.
                System.IO.Directory.Delete(folder, true);
                var make = new MakeStagedEntityCommand { Blueprint = host.Database.GetObject<EntityBlueprint>("Guard") };
                // The command is initialized with the local commander before it is scheduled. Its
                // Owner is what the creation payload and the ownership check use.
                make.Initialize(host.Controller.LocalSimCommander);
                Assert.True(host.Controller.ScheduleCommand(make));
                // Polls for at most ten seconds; the assert fails if the command never publishes
                // Seen.
                Assert.True(host.WaitUntil(() => make.Seen != null, TimeSpan.FromSeconds(10)));
                Assert.Equal("True False | True True True", make.Seen);
            });
        }

        [Fact]
        public void ALevelsFirstGameModeLoadedWithItsOptionsTellsBattleLinesMode()
        {
            string folder = WriteData(
                @"{ ""type"": ""GameModeDefinitionConfigValueAttribute"", ""id"": 40, ""name"": ""Short"" }",
                @"{ ""type"": ""GameModeDefinitionConfigAttribute"", ""id"": 41, ""name"": ""Length"", ""GameKey"": ""length"", ""ConfigValues"": [ 40 ], ""DefaultConfigValue"": 40 }",
                @"{ ""type"": ""GameModeDefinitionAttribute"", ""id"": 42, ""name"": ""Battle lines"", ""GameModeID"": ""gamemode-bl"" }");
            // The file is read back and its third entry gets a game mode configuration. That
            // configuration points at mode 42 with option 41.
            var data = JsonNode.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(folder, "game.json"))).AsArray();
            data[2]["GameModeConfigurations"] = JsonNode.Parse(@"[ { ""GameMode"": 42, ""LevelSpecificConfigOptions"": [ 41 ] } ]");
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "game.json"), data.ToJsonString());
            SessionSteps.InSession(SessionSteps.StartSession(folder), host =>
            {
                System.IO.Directory.Delete(folder, true);
                LevelAttributes level = host.Database.GetEntry<LevelAttributes>(null);
                Assert.True(LevelHelper.IsBattleLineMode(level));
                // Changing only the mode's GameModeID flips the result. The check reads the ID
                // each time it is called.
                host.Database.GetObject<GameModeDefinitionAttribute>("Battle lines").GameModeID = "gamemode-ffa";
                Assert.False(LevelHelper.IsBattleLineMode(level));
            });
        }
            // Nothing on the start's path runs Lua yet (the script processor stays out); the script
        // helper loads a module root's Lua files, all folders down, apart from its debug files.
        [Fact]
        public void EmbeddedScriptsLoadEveryLuaFileBelowTheRootAndDebugScriptsOnlyTheDebugOnes()
        {
            // A unique temporary root, so runs do not share files.
            string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "scripts-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(root, "sub"));
            System.IO.File.WriteAllText(System.IO.Path.Combine(root, "a.lua"), "loaded_a = 1");
            // The uppercase extension in a subfolder is still expected to load. The .dbglua file
            // is expected to load only with the debug scripts, and notes.txt never.
            System.IO.File.WriteAllText(System.IO.Path.Combine(root, "sub", "b.LUA"), "loaded_b = 2");
            System.IO.File.WriteAllText(System.IO.Path.Combine(root, "c.dbglua"), "loaded_c = 3");
            System.IO.File.WriteAllText(System.IO.Path.Combine(root, "notes.txt"), "not lua");
            try
            {
                var env = Carbon.Scripting.Lua.LuaEnv.Create();
                // This sets a static field, and the new root stays set after the test.
                ScriptHelper.sScriptModuleRoot = root;
                ScriptHelper.LoadEmbeddedScripts(env);
                // Lua numbers come back as doubles. A global that no script set reads as null.
                Assert.Equal(new object[] { 1.0, 2.0, null }, new[] { env.GetGlobal("loaded_a"), env.GetGlobal("loaded_b"), env.GetGlobal("loaded_c") });
                ScriptHelper.LoadEmbeddedDebugScripts(env);
                Assert.Equal(3.0, env.GetGlobal("loaded_c"));
            }
            finally
            {
                System.IO.Directory.Delete(root, true);
            }
        }
    }
}

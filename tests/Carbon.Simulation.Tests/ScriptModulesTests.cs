using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Services;
using Carbon.Scripting.Lua;
using Carbon.Simulation.Commands;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // The level's Lua script and the modules it calls, in sessions of the example host whose level
    // names the shipped mission script (data/mission.lua) and places its sentry post (data 6403):
    // while the level loads the script listens to every frame and to power-ups picked up; on the
    // first frame it spawns a sentry (data 6400) at the post, plays a sound at it, shows the first
    // commander a one-second talking head and waits for the sentry to raise the alert after a
    // second ("Raise alert after a second"); it also forms a group ("squad") of an AI soldier
    // ("soldier", data 6310) made at the post and sends it to the layer's waypoint (a marker).
    [Collection(ExampleHostCollection.Name)]
    public class ScriptModulesTests
    {
        // The data and the mission script in a folder of their own; the level names the script by
        // its path, which has no dots (require reads them as folders).
        private static string WriteData(string metagameData = null)
        {
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "lua" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string shipped = System.IO.Path.Combine(AppContext.BaseDirectory, "data");
            File.Copy(System.IO.Path.Combine(shipped, "mission.lua"), System.IO.Path.Combine(folder, "mission.lua"));
            var data = JsonNode.Parse(File.ReadAllText(System.IO.Path.Combine(shipped, "game.json"))).AsArray();
            data[2]["ScriptModule"] = System.IO.Path.Combine(folder, "mission");
            data[2]["PlacedEntitiesLayer"] = 6403;
            if (metagameData != null)
            {
                data[0]["PlayerLoadouts"][0]["MetagameSerializedData"] = metagameData;
            }
            File.WriteAllText(System.IO.Path.Combine(folder, "game.json"), data.ToJsonString());
            return folder;
        }

        private static void InSession(Action<ExampleHost> test, string metagameData = null)
        {
            string folder = WriteData(metagameData);
            ExampleHost host = SessionSteps.StartSession(folder, 2);
            try
            {
                test(host);
            }
            finally
            {
                SessionSteps.EndSession(host);
                Directory.Delete(folder, true);
            }
        }

        private static T Field<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null)
                {
                    return (T)field.GetValue(owner);
                }
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        // A global of the level script, read on the simulation thread.
        private static object Global(Sim.Simulation sim, string name)
        {
            var processors = Field<Collection<Processor<Sim, SimCreationPayload>>>(sim, "mProcessors");
            SimScriptProcessor scripts = processors.OfType<SimScriptProcessor>().Single();
            return Field<LuaEnv>(scripts, "mLuaEnv").GetGlobal(name);
        }

        private static object Global(ExampleHost host, string name)
        {
            object value = null;
            SessionSteps.Run(host, sim => value = Global(sim, name));
            return value;
        }

        private static void RunScript(ExampleHost host, string script)
        {
            var command = new ExecuteScriptCommand();
            command.Setup(script);
            Assert.True(host.Controller.ScheduleCommand(command));
        }

        private static void WaitFrames(ExampleHost host, uint frames)
        {
            uint until = host.Frames.LastProcessedSimFrame.Absolute + frames;
            Assert.True(host.WaitUntil(() => host.Frames.LastProcessedSimFrame.Absolute >= until, SessionSteps.Timeout));
        }

        private static bool HasTag(ExampleHost host, Entity<Sim> entity, string requirement)
        {
            return RequirementHelper<Sim>.CheckRequirements(new SimRequirementValidator(), new RequirementContext<Sim>(entity),
                                                            host.Database.GetObject<TagRequirement>(requirement));
        }

        // The unit the script spawned on the first frame exists afterwards, made from the sentry's
        // blueprint, owned by the first commander and parented to it.
        [Fact]
        public void TheLevelScriptSpawnsItsUnitFromItsBlueprint()
        {
            InSession(host =>
            {
                Entity<Sim> sentry = Entity<Sim>.None;
                Entity<Sim> commander = Entity<Sim>.None, owner = Entity<Sim>.None;
                string blueprint = null;
                SessionSteps.Run(host, sim =>
                {
                    sentry = (Entity<Sim>)Global(sim, "sentry");
                    commander = sim.LocalCommander;
                    owner = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(sentry);
                    blueprint = sentry.GetComponent<EntityInitializationComponent<Sim>>()?.Blueprint?.Name;
                });

                Assert.True(sentry.IsValid);
                Assert.Equal("Sentry", blueprint);
                Assert.Equal(commander, owner);
            });
        }

        // The script listens to power-ups picked up: a pick-up posted once runs its callback once.
        [Fact]
        public void TheScriptsEventSubscriptionRunsWhenTheEventIsPosted()
        {
            InSession(host =>
            {
                object before = null, after = null;
                SessionSteps.Run(host, sim =>
                {
                    before = Global(sim, "pickups");
                    sim.Post(PowerUpPickedUpEvent.GetEvent(Entity<Sim>.None, null, sim.LocalCommander, "north", Target<Sim>.None));
                    after = Global(sim, "pickups");
                });

                Assert.Equal(0.0, before);
                Assert.Equal(1.0, after);
            });
        }

        // A command runs before the frame's processors, so on frame n the every-frame callback has
        // run once for each of the n - 1 frames before.
        [Fact]
        public void TheEveryFrameCallbackRunsOncePerFrame()
        {
            InSession(host =>
            {
                var seen = new List<(uint Frame, double Frames)>();
                SessionSteps.Run(host, sim => seen.Add((sim.SimHead.Value, (double)Global(sim, "frames"))), untilNextFrame: true);
                WaitFrames(host, 3);
                SessionSteps.Run(host, sim => seen.Add((sim.SimHead.Value, (double)Global(sim, "frames"))));

                Assert.True(seen[1].Frame >= seen[0].Frame + 3);
                Assert.All(seen, s => Assert.Equal(s.Frame - 1, s.Frames));
            });
        }

        // The sound the script plays and its talking head are posted to the presentation; the
        // talking head's line ends after its second without being skipped.
        [Fact]
        public void TheScriptsSoundAndTalkingHeadReachThePresentation()
        {
            InSession(host =>
            {
                Assert.True(host.WaitUntil(() => host.EventsSeen.Contains(nameof(TriggerAudioActionEvent)), SessionSteps.Timeout));
                Assert.True(host.WaitUntil(() => host.EventsSeen.Contains(nameof(ShowTalkingHeadEvent)), SessionSteps.Timeout));
                Assert.Null(Global(host, "talkingHeadSkipped"));

                WaitFrames(host, 12);
                Assert.Equal(false, Global(host, "talkingHeadSkipped"));
            });
        }

        // The action the script runs on its sentry waits a second before it raises the alert; the
        // end of its thread reaches the script's callback.
        [Fact]
        public void AnActionStartedFromTheScriptRunsAndItsThreadsEndReachesTheScript()
        {
            InSession(host =>
            {
                Entity<Sim> sentry = Entity<Sim>.None;
                bool alertAtStart = true, alertAtEnd = false;
                object raisedAtStart = null, raisedAtEnd = null;
                SessionSteps.Run(host, sim =>
                {
                    sentry = (Entity<Sim>)Global(sim, "sentry");
                    alertAtStart = HasTag(host, sentry, "Is alert");
                    raisedAtStart = Global(sim, "alertRaised");
                });
                WaitFrames(host, 12);
                SessionSteps.Run(host, sim =>
                {
                    alertAtEnd = HasTag(host, sentry, "Is alert");
                    raisedAtEnd = Global(sim, "alertRaised");
                });

                Assert.False(alertAtStart);
                Assert.Null(raisedAtStart);
                Assert.True(alertAtEnd);
                Assert.Equal(true, raisedAtEnd);
            });
        }

        // The soldier the script made at the post forms its group (a child of the first commander,
        // which the soldier is in) and, sent to the waypoint, marches there through its behaviour
        // tree (the group's move ability) and ends at it.
        [Fact]
        public void TheScriptsGroupMarchesToTheWaypoint()
        {
            InSession(host =>
            {
                Entity<Sim> squad = Entity<Sim>.None, soldier = Entity<Sim>.None, commander = Entity<Sim>.None;
                Carbon.Core.Numerics.Q64.Vector2 start = default, waypoint = default;
                SessionSteps.Run(host, sim =>
                {
                    squad = (Entity<Sim>)Global(sim, "squad");
                    soldier = (Entity<Sim>)Global(sim, "soldier");
                    Assert.Equal(soldier, Assert.Single(squad.GetComponent<AIGroupComponent<Sim>>().Members));
                    commander = sim.LocalCommander;
                    start = soldier.GetComponent<PositionComponent>().Position2;
                    waypoint = ((LuaTable)Global(sim, "entities"))[2] is Entity<Sim> marker ? marker.GetComponent<PositionComponent>().Position2 : default;
                });

                Assert.Equal(commander, squad.Parent);
                Assert.Equal(squad, soldier.GetComponent<AIGroupMemberComponent<Sim>>().AIGroupEntity);
                Assert.Equal(commander, CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(soldier));
                Assert.True((waypoint - start).Magnitude > (Carbon.Core.Numerics.Q64.Real)7);

                // At its speed (4 a second, 0.4 a frame) the march takes about 20 frames.
                bool arrived = false;
                for (int wait = 0; wait < 10 && !arrived; ++wait)
                {
                    WaitFrames(host, 5);
                    SessionSteps.Run(host, sim => arrived = (soldier.GetComponent<PositionComponent>().Position2 - waypoint).Magnitude < (Carbon.Core.Numerics.Q64.Real)1);
                }
                Assert.True(arrived);
            });
        }

        // A stopped group's member halts where it stands; a member the script removes leaves the
        // group (it knows no group), and added again it is the group's member once more.
        [Fact]
        public void AStoppedGroupHaltsAndAMemberRemovedLeavesItAndAddedJoinsAgain()
        {
            InSession(host =>
            {
                WaitFrames(host, 3);
                RunScript(host, "ai.GroupStop(squad)");
                WaitFrames(host, 3);
                Entity<Sim> squad = Entity<Sim>.None, soldier = Entity<Sim>.None;
                Carbon.Core.Numerics.Q64.Vector2 stopped = default, later = default;
                SessionSteps.Run(host, sim =>
                {
                    squad = (Entity<Sim>)Global(sim, "squad");
                    soldier = (Entity<Sim>)Global(sim, "soldier");
                    stopped = soldier.GetComponent<PositionComponent>().Position2;
                });
                WaitFrames(host, 5);
                SessionSteps.Run(host, sim => later = soldier.GetComponent<PositionComponent>().Position2);
                Assert.Equal(stopped, later);

                int membersRemoved = -1, membersAdded = -1;
                bool groupKnownRemoved = true;
                RunScript(host, "ai.RemoveFromGroup(squad, { soldier })");
                WaitFrames(host, 2);
                SessionSteps.Run(host, sim =>
                {
                    membersRemoved = squad.GetComponent<AIGroupComponent<Sim>>().Members.Count;
                    groupKnownRemoved = soldier.GetComponent<AIGroupMemberComponent<Sim>>().AIGroupEntity.IsValid;
                });
                RunScript(host, "ai.AddToGroup(squad, { soldier })");
                WaitFrames(host, 2);
                Entity<Sim> groupAdded = Entity<Sim>.None;
                SessionSteps.Run(host, sim =>
                {
                    membersAdded = squad.GetComponent<AIGroupComponent<Sim>>().Members.Count;
                    groupAdded = soldier.GetComponent<AIGroupMemberComponent<Sim>>().AIGroupEntity;
                });

                Assert.Equal(0, membersRemoved);
                Assert.False(groupKnownRemoved);
                Assert.Equal(1, membersAdded);
                Assert.Equal(squad, groupAdded);
            });
        }

        // The script's query of its group's members gives it the soldier.
        [Fact]
        public void TheScriptsQueryOfItsGroupsMembersGivesItItsSoldier()
        {
            InSession(host =>
            {
                RunScript(host, "members = ai.GetGroupMembers(squad)");
                WaitFrames(host, 2);
                SessionSteps.Run(host, sim => Assert.Equal((Entity<Sim>)Global(sim, "soldier"), Assert.Single((Collection<Entity<Sim>>)Global(sim, "members"))));
            });
        }

        // A spawn for no owner is refused with the actions module's report, and the session and
        // the script go on.
        [Fact]
        public void ACallWithAWrongArgumentReportsTheModulesErrorAndTheSessionGoesOn()
        {
            InSession(host =>
            {
                var errors = new StringWriter();
                TextWriter standardError = System.Console.Error;
                System.Console.SetError(TextWriter.Synchronized(new TeeWriter(standardError, errors)));
                try
                {
                    RunScript(host, "refused = actions.SpawnEntityFromBlueprint(nil, nil, assets.GetCarbonAssetByName(\"Sentry\", \"EntityBlueprint\"))");
                    Assert.True(host.WaitUntil(() => errors.ToString().Contains("Trying to spawn entity from an invalid Entity!"), SessionSteps.Timeout));
                }
                finally
                {
                    System.Console.SetError(standardError);
                }

                double framesThen = (double)Global(host, "frames");
                WaitFrames(host, 3);
                Assert.True((double)Global(host, "frames") >= framesThen + 3);
                Assert.False(((Entity<Sim>)Global(host, "refused")).IsValid);
            });
        }

        // The local player's slot brings the session's difficulty and game mode as its metagame
        // data; they are written to the persistence file and read back from it.
        [Fact]
        public void TheSessionKeepsTheLocalPlayersDifficultyAndModeAndPersistsThem()
        {
            string persistence = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "persist" + Guid.NewGuid().ToString("N"));
            string persistedFolder = Carbon.Core.FileSystem.PersistentDataPath;
            Carbon.Core.FileSystem.PersistentDataPath = persistence;
            try
            {
                InSession(host =>
                {
                    string difficulty = null, mode = null, readBack = null;
                    SessionSteps.Run(host, sim =>
                    {
                        var service = Field<ServiceContext>(sim, "mContext").Get<SessionScriptService>();
                        difficulty = service.GetValue<string>(SessionScriptService.MetaDataType.Difficulty);
                        mode = service.GetValue<string>(SessionScriptService.MetaDataType.GameMode);
                        service.WritePersistence();
                        service.Difficulty = "Easy";
                        service.ReadPersistence();
                        readBack = service.Difficulty;
                    });

                    Assert.Equal("Hard", difficulty);
                    Assert.Equal("Skirmish", mode);
                    Assert.Equal("Hard", readBack);
                    Assert.True(File.Exists(System.IO.Path.Combine(persistence, "PersistenceData.sav")));
                }, "{[\"LocalMetagame\"]={[\"Difficulty\"]=\"Hard\",[\"GameMode\"]=\"Skirmish\"}}");
            }
            finally
            {
                Carbon.Core.FileSystem.PersistentDataPath = persistedFolder;
                if (Directory.Exists(persistence))
                {
                    Directory.Delete(persistence, true);
                }
            }
        }

        // A callback's Lua error does not keep the next listener of its event from running, and a
        // removed listener runs no more.
        [Fact]
        public void AListenersErrorSparesTheOthersAndARemovedListenerRunsNoMore()
        {
            InSession(host =>
            {
                RunScript(host, "bad = function() badRuns = (badRuns or 0) + 1; error('boom') end\n" +
                                "events.AddListener(ScriptEventTypes.PowerupPickedUp, bad)\n" +
                                "events.AddListener(ScriptEventTypes.PowerupPickedUp, function() after = (after or 0) + 1 end)");
                WaitFrames(host, 2);
                SessionSteps.Run(host, sim => sim.Post(PowerUpPickedUpEvent.GetEvent(Entity<Sim>.None, null, sim.LocalCommander, "north", Target<Sim>.None)));
                RunScript(host, "events.RemoveListener(ScriptEventTypes.PowerupPickedUp, bad)");
                WaitFrames(host, 2);
                SessionSteps.Run(host, sim => sim.Post(PowerUpPickedUpEvent.GetEvent(Entity<Sim>.None, null, sim.LocalCommander, "north", Target<Sim>.None)));

                Assert.Equal(1.0, Global(host, "badRuns"));
                Assert.Equal(2.0, Global(host, "after"));
                Assert.Equal(2.0, Global(host, "pickups"));
            });
        }

        // A listener that removes itself while its event runs spares the listeners after it, and
        // runs no more.
        [Fact]
        public void AListenerRemovingItselfWhileItsEventRunsSparesTheListenersAfterIt()
        {
            InSession(host =>
            {
                RunScript(host, "once = function() onceRuns = (onceRuns or 0) + 1; events.RemoveListener(ScriptEventTypes.PowerupPickedUp, once) end\n" +
                                "events.AddListener(ScriptEventTypes.PowerupPickedUp, once)\n" +
                                "events.AddListener(ScriptEventTypes.PowerupPickedUp, function() after = (after or 0) + 1 end)");
                WaitFrames(host, 2);
                SessionSteps.Run(host, sim => sim.Post(PowerUpPickedUpEvent.GetEvent(Entity<Sim>.None, null, sim.LocalCommander, "north", Target<Sim>.None)));
                WaitFrames(host, 2);
                SessionSteps.Run(host, sim => sim.Post(PowerUpPickedUpEvent.GetEvent(Entity<Sim>.None, null, sim.LocalCommander, "north", Target<Sim>.None)));
                WaitFrames(host, 2);

                Assert.Equal(1.0, Global(host, "onceRuns"));
                Assert.Equal(2.0, Global(host, "after"));
                Assert.Equal(2.0, Global(host, "pickups"));
            });
        }

        // Talking heads of one commander queue by priority: a line of the current line's priority
        // waits, a higher one takes the current line down and shows at once.
        [Fact]
        public void ATalkingHeadOfHigherPriorityTakesTheCurrentLineDownAndOneOfEqualPriorityWaits()
        {
            InSession(host =>
            {
                // The mission's own line (a second long) is over.
                WaitFrames(host, 12);
                int shown = host.EventsSeen.Count(e => e == nameof(ShowTalkingHeadEvent));
                int hidden = host.EventsSeen.Count(e => e == nameof(HideTalkingHeadEvent));

                RunScript(host, "talkingheads.ShowTalkingHead(commanders[1], 'Portraits', 'A', 'first', 'vo', 5, 1, nil)\n" +
                                "talkingheads.ShowTalkingHead(commanders[1], 'Portraits', 'B', 'second', 'vo', 5, 1, nil)\n" +
                                "talkingheads.ShowTalkingHead(commanders[1], 'Portraits', 'C', 'urgent', 'vo', 5, 2, nil)\n" +
                                "shownAll = true");
                Assert.True(host.WaitUntil(() => host.EventsSeen.Count(e => e == nameof(ShowTalkingHeadEvent)) >= shown + 2, SessionSteps.Timeout));
                WaitFrames(host, 2);

                Assert.Equal(true, Global(host, "shownAll"));
                Assert.Equal(shown + 2, host.EventsSeen.Count(e => e == nameof(ShowTalkingHeadEvent)));
                Assert.Equal(hidden + 1, host.EventsSeen.Count(e => e == nameof(HideTalkingHeadEvent)));
            });
        }

        // When a line finishes while another waits, only the finished line's callback runs (as
        // not skipped); the waiting line's callback waits with it.
        [Fact]
        public void AFinishedTalkingHeadRunsItsOwnCallbackAndTheWaitingLinesWaits()
        {
            InSession(host =>
            {
                // The mission's own line (a second long) is over.
                WaitFrames(host, 12);
                RunScript(host, "talkingheads.ShowTalkingHead(commanders[1], 'Portraits', 'A', 'first', 'vo', 1, 1, function(skipped) firstSkipped = skipped end)\n" +
                                "talkingheads.ShowTalkingHead(commanders[1], 'Portraits', 'B', 'second', 'vo', 30, 1, function(skipped) secondSkipped = skipped end)");
                WaitFrames(host, 20);

                Assert.Equal(false, Global(host, "firstSkipped"));
                Assert.Null(Global(host, "secondSkipped"));
            });
        }

        // A level script of its own (beside the sentry posts) spawns two sentries on the first
        // frame, one at its owner (the post) and one at the waypoint marker; each stands on its
        // place, and the script's print reaches the log.
        [Fact]
        public void ALevelScriptsUnitSpawnedAtAMarkerStandsOnItAndItsPrintReachesTheLog()
        {
            string script = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "level" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(script + ".lua", "function Init(frameLength)\n" +
                "    if frameLength ~= nil and atMarker == nil then\n" +
                "        local sentry = assets.GetCarbonAssetByName('Sentry', 'EntityBlueprint')\n" +
                "        atPost = actions.SpawnEntityFromBlueprint(entities[1], nil, sentry)\n" +
                "        atMarker = actions.SpawnEntityFromBlueprint(entities[1], entities[2], sentry)\n" +
                "        print('two sentries posted')\n" +
                "    end\n" +
                "end\n");
            var log = new StringWriter();
            TextWriter standardError = System.Console.Error;
            System.Console.SetError(TextWriter.Synchronized(new TeeWriter(standardError, log)));
            try
            {
                SessionSteps.InSession(SessionSteps.StartChangedSession(data =>
                {
                    data[2]["ScriptModule"] = script;
                    data[2]["PlacedEntitiesLayer"] = 6403;
                }), host =>
                {
                    Assert.True(host.WaitUntil(() => log.ToString().Contains("two sentries posted"), SessionSteps.Timeout));
                    SessionSteps.Run(host, sim =>
                    {
                        var places = (LuaTable)Global(sim, "entities");
                        Assert.Equal(((Entity<Sim>)places[1]).GetComponent<PositionComponent>().Position2, ((Entity<Sim>)Global(sim, "atPost")).GetComponent<PositionComponent>().Position2);
                        Assert.Equal(((Entity<Sim>)places[2]).GetComponent<PositionComponent>().Position2, ((Entity<Sim>)Global(sim, "atMarker")).GetComponent<PositionComponent>().Position2);
                    });
                });
            }
            finally
            {
                System.Console.SetError(standardError);
                File.Delete(script + ".lua");
            }
        }

        // Writes to both writers, so the console keeps what the test reads.
        private sealed class TeeWriter : TextWriter
        {
            private readonly TextWriter mFirst;
            private readonly TextWriter mSecond;

            public TeeWriter(TextWriter first, TextWriter second)
            {
                mFirst = first;
                mSecond = second;
            }

            public override Encoding Encoding => mFirst.Encoding;

            public override void Write(char value)
            {
                mFirst.Write(value);
                mSecond.Write(value);
            }

            public override void Write(string value)
            {
                mFirst.Write(value);
                mSecond.Write(value);
            }

            public override void WriteLine(string value)
            {
                mFirst.WriteLine(value);
                mSecond.WriteLine(value);
            }
        }
    }
}

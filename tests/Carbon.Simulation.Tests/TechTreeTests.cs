using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using Carbon.Simulation.SaveLoad;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // The tech tree processor in sessions of the example host over the shipped data: a Barracks
    // (made in a step for the local commander) casts "Grant Drills" and "Revoke Drills" (a
    // ModifyTechAction adding or removing the tech Drills on its principal, the Barracks), "Unlock
    // Drill" (an UnlockAbilityAction for the ability Drill, whose required tech is Drills, on the
    // commander's tree), "Unlock Roster Tech" (an UnlockAllTechForRosterAction) and "Research
    // Drills" (the tech produced for the commander). The checkpoint lookup keeps Drills.
    [Collection(ExampleHostCollection.Name)]
    public class TechTreeTests
    {
        private const int kMaxFrames = 60;

        private sealed class Scene
        {
            public ExampleHost Host;
            public Entity<Sim> Commander;
            public Entity<Sim> Barracks;
            public TechAttributes Drills;
            public readonly ConcurrentQueue<(Entity<Sim> Owner, TechAttributes Tech, ModificationOperation Operation, TechState State)> Modified =
                new ConcurrentQueue<(Entity<Sim>, TechAttributes, ModificationOperation, TechState)>();
        }

        // A session of the shipped data in campaign mode, its checkpoints in the folder.
        private static ExampleHost StartCampaign(string checkpointFolder)
        {
            string dataFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "techdata-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataFolder);
            var data = JsonNode.Parse(File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "data", "game.json"))).AsArray();
            foreach (JsonNode entry in data)
            {
                if ((string)entry["type"] == "SimulationBaseSettings")
                {
                    entry["IsCampaignMode"] = true;
                }
            }
            File.WriteAllText(System.IO.Path.Combine(dataFolder, "game.json"), data.ToJsonString());
            var host = new ExampleHost(dataFolder) { CheckpointFolder = checkpointFolder };
            Directory.Delete(dataFolder, true);
            host.Start();
            Assert.True(host.WaitUntil(() => host.Frames.LastProcessedSimFrame.Absolute >= 1, SessionSteps.Timeout));
            return host;
        }

        private static Collection<Entity<Sim>> Commanders(Sim.Simulation sim)
        {
            var commanders = new Collection<Entity<Sim>>();
            foreach (Entity<Sim> entity in sim.EntitySystem.QueryAlive().HasAll<Commander<Sim>>())
            {
                commanders.Add(entity);
            }
            return commanders;
        }

        private static Scene Start() => Start(SessionSteps.StartSession());

        private static Scene Start(ExampleHost host)
        {
            var scene = new Scene { Host = host };
            scene.Commander = scene.Host.Controller.LocalSimCommander;
            scene.Drills = scene.Host.Database.GetObject<TechAttributes>("Drills");
            scene.Host.Controller.SimEventSystem.AddHandler<TechModifiedEvent<Sim>>(e => scene.Modified.Enqueue((e.TechOwner, e.TechAttributes, e.TechModifyOperation, e.CurrentTechState)));
            SessionSteps.Run(scene.Host, sim =>
            {
                scene.Barracks = sim.MakeAndInitializeEntity(new EntityMakerPayload<SimCreationPayload>
                {
                    Label = "Barracks",
                    Blueprint = sim.AttributeDB.GetObject<EntityBlueprint>("Barracks"),
                    LifetimeStage = EntityLifetimeStage.Completed,
                    CreationPayload = new SimCreationPayload
                    {
                        CommanderEntity = scene.Commander,
                        ParentEntity = scene.Commander,
                        HasPosition = true,
                        Position = new Vector3(20, 0, 20),
                        HasOrientation = true,
                    },
                });
            }, untilNextFrame: true);
            return scene;
        }

        private static void Cast(Scene scene, string ability)
        {
            var casters = new Collection<Entity<Sim>>();
            casters.Add(scene.Barracks);
            var command = new AbilityCommand();
            command.Setup(scene.Host.Database.GetObject<AbilityAttributes>(ability), casters, new Collection<Target<Sim>>(), OrderQueueOption.Enqueue);
            command.Initialize(scene.Commander);
            Assert.True(scene.Host.Controller.ScheduleCommand(command));
        }

        private static T Read<T>(Scene scene, Func<T> read)
        {
            T value = default;
            SessionSteps.Run(scene.Host, sim => value = read(), untilNextFrame: true);
            return value;
        }

        private static bool StepUntil(Scene scene, Func<bool> condition)
        {
            for (int i = 0; i < kMaxFrames; ++i)
            {
                if (Read(scene, condition))
                {
                    return true;
                }
            }
            return false;
        }

        private static TechState? StateOn(Entity<Sim> owner, TechAttributes tech) => owner.GetComponent<TechTreeComponent<Sim>>()?.GetTechState(tech);

        [Fact]
        public void AModifyTechActionCompletesTheTechOnItsPrincipalsTreeAndItsUndoOperationTakesItOff()
        {
            Scene scene = Start();
            try
            {
                Cast(scene, "Grant Drills");
                Assert.True(StepUntil(scene, () => StateOn(scene.Barracks, scene.Drills) == TechState.Completed));
                Assert.Equal(new[] { (scene.Barracks, scene.Drills, ModificationOperation.Add, TechState.Completed) }, scene.Modified.ToArray());
                Assert.Null(Read(scene, () => StateOn(scene.Commander, scene.Drills)));

                Cast(scene, "Revoke Drills");
                Assert.True(StepUntil(scene, () => StateOn(scene.Barracks, scene.Drills) == null));
                Assert.Equal((scene.Barracks, scene.Drills, ModificationOperation.Remove, TechState.Completed), scene.Modified.ToArray()[1]);
                Assert.Equal(2, scene.Modified.Count);
            }
            finally
            {
                SessionSteps.EndSession(scene.Host);
            }
        }

        // Two owners completing the same tech in one tick (the barracks' tree and its commander's)
        // each get it, and the frame goes on.
        [Fact]
        public void TwoOwnersCompletingOneTechInATickBothHoldIt()
        {
            Scene scene = Start();
            try
            {
                SessionSteps.Run(scene.Host, sim =>
                {
                    sim.Post(ModifyTechEvent<Sim>.GetEvent(scene.Barracks, scene.Drills, ModificationOperation.Add));
                    sim.Post(ModifyTechEvent<Sim>.GetEvent(scene.Commander, scene.Drills, ModificationOperation.Add));
                }, untilNextFrame: true);
                Assert.True(StepUntil(scene, () => StateOn(scene.Barracks, scene.Drills) == TechState.Completed && StateOn(scene.Commander, scene.Drills) == TechState.Completed));
                Assert.Equal(2, scene.Modified.Count);
            }
            finally
            {
                SessionSteps.EndSession(scene.Host);
            }
        }

        [Fact]
        public void AnUnlockAbilityActionAtCommanderLevelCompletesTheAbilitysRequiredTechOnTheCommandersTree()
        {
            Scene scene = Start();
            try
            {
                Cast(scene, "Unlock Drill");
                Assert.True(StepUntil(scene, () => StateOn(scene.Commander, scene.Drills) == TechState.Completed));
                // The unlock adds it to the tree completed; what requires the tech is told once.
                Assert.Equal(new[] { (scene.Commander, scene.Drills, ModificationOperation.Add, TechState.Completed) }, scene.Modified.ToArray());
                Assert.Null(Read(scene, () => StateOn(scene.Barracks, scene.Drills)));
                // The change came during the caster's own abilities pass: its "Drill", which
                // requires the tech, has its requirements met on the next pass.
                Assert.True(StepUntil(scene, () => scene.Barracks.GetComponent<AbilityCollectionComponent>().Abilities.First(a => a.Attributes.Name == "Drill").TechRequirementsMet));
            }
            finally
            {
                SessionSteps.EndSession(scene.Host);
            }
        }

        // The session's player slot has the Barracks in its roster, and the Barracks' ability Drill
        // requires Drills.
        [Fact]
        public void AnUnlockAllTechForRosterActionUnlocksTheTechsOfTheRosterUnitsAbilitiesForTheCommander()
        {
            Scene scene = Start();
            try
            {
                Cast(scene, "Unlock Roster Tech");
                Assert.True(StepUntil(scene, () => StateOn(scene.Commander, scene.Drills) == TechState.Completed));
                Assert.Equal(new[] { (scene.Commander, scene.Drills, ModificationOperation.Add, TechState.Completed) }, scene.Modified.ToArray());
                Assert.Null(Read(scene, () => StateOn(scene.Barracks, scene.Drills)));
            }
            finally
            {
                SessionSteps.EndSession(scene.Host);
            }
        }

        // A campaign checkpoint keeps the commander's completed techs that the checkpoint lookup
        // names (Drills); a load request gives them back through ModifyTechEvent.
        [Fact]
        public void ACheckpointLoadCompletesTheSavedTechOnTheCommandersTree()
        {
            string checkpointFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "techcheckpoints-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(checkpointFolder);
            try
            {
                Scene first = Start(StartCampaign(checkpointFolder));
                try
                {
                    Cast(first, "Unlock Drill");
                    Assert.True(StepUntil(first, () => StateOn(first.Commander, first.Drills) == TechState.Completed));
                    SessionSteps.Run(first.Host, sim => sim.Post(SetCampaignProgressEvent.GetEvent("Drills", sim.LocalCommander, Commanders(sim), new Dictionary<string, string>())));
                    first.Host.Controller.FlushEvents();
                }
                finally
                {
                    SessionSteps.EndSession(first.Host);
                }

                Scene second = Start(StartCampaign(checkpointFolder));
                try
                {
                    Assert.Null(Read(second, () => StateOn(second.Commander, second.Drills)));
                    SessionSteps.Run(second.Host, sim => sim.Post(LoadCampaignCheckpointEvent.GetEvent(sim.LocalCommander, Commanders(sim))), untilNextFrame: true);
                    Assert.Equal(TechState.Completed, Read(second, () => StateOn(second.Commander, second.Drills)));
                    Assert.Equal(new[] { (second.Commander, second.Drills, ModificationOperation.Add, TechState.Completed) }, second.Modified.ToArray());
                }
                finally
                {
                    SessionSteps.EndSession(second.Host);
                }
            }
            finally
            {
                Directory.Delete(checkpointFolder, true);
            }
        }

        // The research goes through the processor too: a tech the commander holds already is not
        // completed a second time (its cost is still taken by the production).
        [Fact]
        public void ResearchingATechTheCommanderHoldsAlreadyChangesNothingOnItsTree()
        {
            Scene scene = Start();
            try
            {
                Cast(scene, "Unlock Drill");
                Assert.True(StepUntil(scene, () => StateOn(scene.Commander, scene.Drills) == TechState.Completed));

                Cast(scene, "Research Drills");
                Assert.True(StepUntil(scene, () => scene.Barracks.GetComponent<ProductionComponent>().GetQueue(0).ProductionQueueCollection.Count == 1));
                Assert.True(StepUntil(scene, () => scene.Barracks.GetComponent<ProductionComponent>().GetQueue(0).ProductionQueueCollection.Count == 0));
                Assert.Single(scene.Modified);
                Assert.Equal(TechState.Completed, Read(scene, () => StateOn(scene.Commander, scene.Drills)));
                Assert.Equal(1, Read(scene, () => scene.Commander.GetComponent<TechTreeComponent<Sim>>().TechStateToTechDictionary[TechState.Completed].GetValue(scene.Drills)));
            }
            finally
            {
                SessionSteps.EndSession(scene.Host);
            }
        }

        // The production locks: a research that starts holds its tech in production on the
        // Barracks' commander's tree (so it is not researched twice at once), a cancel takes it
        // off again, and a research that runs to its end completes it there.
        [Fact]
        public void AResearchThatStartsLocksItsTechOnTheCommandersTreeUntilItIsCancelledOrDone()
        {
            Scene scene = Start();
            var started = new ConcurrentQueue<(int ItemID, Tag QueueTag)>();
            scene.Host.Controller.SimEventSystem.AddHandler<ProductionStartedEvent<Sim>>(e => started.Enqueue((e.ItemID, e.QueueTag)));
            try
            {
                Cast(scene, "Research Drills");
                Assert.True(StepUntil(scene, () => StateOn(scene.Commander, scene.Drills) == TechState.InProduction));
                Assert.Empty(scene.Modified);
                Assert.True(started.TryPeek(out (int ItemID, Tag QueueTag) item));

                var cancel = new CancelProductionCommand();
                cancel.Setup(scene.Barracks, item.ItemID, item.QueueTag);
                cancel.Initialize(scene.Commander);
                Assert.True(scene.Host.Controller.ScheduleCommand(cancel));
                Assert.True(StepUntil(scene, () => StateOn(scene.Commander, scene.Drills) == null));
                Assert.Equal(0, Read(scene, () => scene.Barracks.GetComponent<ProductionComponent>().GetQueue(0).ProductionQueueCollection.Count));

                Cast(scene, "Research Drills");
                Assert.True(StepUntil(scene, () => StateOn(scene.Commander, scene.Drills) == TechState.InProduction));
                Assert.True(StepUntil(scene, () => StateOn(scene.Commander, scene.Drills) == TechState.Completed));
                Assert.Equal((scene.Commander, scene.Drills, TechState.Completed), Assert.Single(scene.Modified) is var m ? (m.Owner, m.Tech, m.State) : default);
            }
            finally
            {
                SessionSteps.EndSession(scene.Host);
            }
        }
    }
}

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
        private sealed class Scene : SessionScene
        {
            public Entity<Sim> Commander;
            public Entity<Sim> Barracks;
            public TechAttributes Drills;
            public readonly ConcurrentQueue<(Entity<Sim> Owner, TechAttributes Tech, ModificationOperation Operation, TechState State)> Modified =
                new ConcurrentQueue<(Entity<Sim>, TechAttributes, ModificationOperation, TechState)>();
        }

        // A session of the shipped data in campaign mode, its checkpoints in the folder.
        private static ExampleHost StartCampaign(string checkpointFolder) =>
            SessionSteps.StartChangedSession(data => SessionSteps.SetCampaignMode(data, true), 1, checkpointFolder);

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
            SessionSteps.Run(scene.Host, sim => scene.Barracks = SessionSteps.Make(sim, scene.Commander, "Barracks", new Vector2(20, 20)), untilNextFrame: true);
            return scene;
        }

        private static void Cast(Scene scene, string ability) => SessionSteps.Cast(scene.Host, ability, scene.Barracks);

        private static TechState? StateOn(Entity<Sim> owner, TechAttributes tech) => owner.GetComponent<TechTreeComponent<Sim>>()?.GetTechState(tech);

        [Fact]
        public void AModifyTechActionCompletesTheTechOnItsPrincipalsTreeAndItsUndoOperationTakesItOff() => SessionSteps.InSession(Start(), scene =>
        {
            Cast(scene, "Grant Drills");
            Assert.True(scene.StepUntil(() => StateOn(scene.Barracks, scene.Drills) == TechState.Completed));
            Assert.Equal(new[] { (scene.Barracks, scene.Drills, ModificationOperation.Add, TechState.Completed) }, scene.Modified.ToArray());
            Assert.Null(scene.Read(() => StateOn(scene.Commander, scene.Drills)));

            Cast(scene, "Revoke Drills");
            Assert.True(scene.StepUntil(() => StateOn(scene.Barracks, scene.Drills) == null));
            Assert.Equal((scene.Barracks, scene.Drills, ModificationOperation.Remove, TechState.Completed), scene.Modified.ToArray()[1]);
            Assert.Equal(2, scene.Modified.Count);
        });

        // The cast (of the Barracks) completes Drills on the commander's tree, the one change made
        // (the unlock adds it to the tree completed; what requires the tech is told once), and not
        // on the Barracks' tree.
        private static void CastCompletesDrillsOnTheCommandersTree(string ability) => SessionSteps.InSession(Start(), scene =>
        {
            Cast(scene, ability);
            Assert.True(scene.StepUntil(() => StateOn(scene.Commander, scene.Drills) == TechState.Completed));
            Assert.Equal(new[] { (scene.Commander, scene.Drills, ModificationOperation.Add, TechState.Completed) }, scene.Modified.ToArray());
            Assert.Null(scene.Read(() => StateOn(scene.Barracks, scene.Drills)));
            // The change came during the caster's own abilities pass: its "Drill", which
            // requires the tech, has its requirements met on the next pass.
            Assert.True(scene.StepUntil(() => scene.Barracks.GetComponent<AbilityCollectionComponent>().Abilities.First(a => a.Attributes.Name == "Drill").TechRequirementsMet));
        });

        // A tech requirement check sees the techs the entity holds: once Drills is completed on the
        // Barracks, a requirement of Drills is met on the first check (which fills the tree's
        // cache) and on the next (which reads it).
        [Fact]
        public void ATechRequirementCheckSeesTheTechsTheEntityHolds() => SessionSteps.InSession(Start(), scene =>
        {
            Cast(scene, "Grant Drills");
            Assert.True(scene.StepUntil(() => StateOn(scene.Barracks, scene.Drills) == TechState.Completed));
            var requirements = new Collection<TechAttributes> { scene.Drills };
            Assert.Equal((true, true), scene.Read(() => (TechTreeHelpers.MeetsTechRequirements(scene.Barracks, requirements, false), TechTreeHelpers.MeetsTechRequirements(scene.Barracks, requirements, false))));
        });

        // Two owners completing the same tech in one tick (the barracks' tree and its commander's)
        // each get it, and the frame goes on.
        [Fact]
        public void TwoOwnersCompletingOneTechInATickBothHoldIt() => SessionSteps.InSession(Start(), scene =>
        {
            SessionSteps.Run(scene.Host, sim =>
            {
                sim.Post(ModifyTechEvent<Sim>.GetEvent(scene.Barracks, scene.Drills, ModificationOperation.Add));
                sim.Post(ModifyTechEvent<Sim>.GetEvent(scene.Commander, scene.Drills, ModificationOperation.Add));
            }, untilNextFrame: true);
            Assert.True(scene.StepUntil(() => StateOn(scene.Barracks, scene.Drills) == TechState.Completed && StateOn(scene.Commander, scene.Drills) == TechState.Completed));
            Assert.Equal(2, scene.Modified.Count);
        });

        [Fact]
        public void AnUnlockAbilityActionAtCommanderLevelCompletesTheAbilitysRequiredTechOnTheCommandersTree() => CastCompletesDrillsOnTheCommandersTree("Unlock Drill");

        // The session's player slot has the Barracks in its roster, and the Barracks' ability Drill
        // requires Drills.
        [Fact]
        public void AnUnlockAllTechForRosterActionUnlocksTheTechsOfTheRosterUnitsAbilitiesForTheCommander() => CastCompletesDrillsOnTheCommandersTree("Unlock Roster Tech");

        // A campaign checkpoint keeps the commander's completed techs that the checkpoint lookup
        // names (Drills); a load request gives them back through ModifyTechEvent.
        [Fact]
        public void ACheckpointLoadCompletesTheSavedTechOnTheCommandersTree()
        {
            string checkpointFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "techcheckpoints-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(checkpointFolder);
            try
            {
                SessionSteps.InSession(Start(StartCampaign(checkpointFolder)), first =>
                {
                    Cast(first, "Unlock Drill");
                    Assert.True(first.StepUntil(() => StateOn(first.Commander, first.Drills) == TechState.Completed));
                    SessionSteps.Run(first.Host, sim => sim.Post(SetCampaignProgressEvent.GetEvent("Drills", sim.LocalCommander, Commanders(sim), new Dictionary<string, string>())));
                    first.Host.Controller.FlushEvents();
                });

                SessionSteps.InSession(Start(StartCampaign(checkpointFolder)), second =>
                {
                    Assert.Null(second.Read(() => StateOn(second.Commander, second.Drills)));
                    SessionSteps.Run(second.Host, sim => sim.Post(LoadCampaignCheckpointEvent.GetEvent(sim.LocalCommander, Commanders(sim))), untilNextFrame: true);
                    Assert.Equal(TechState.Completed, second.Read(() => StateOn(second.Commander, second.Drills)));
                    Assert.Equal(new[] { (second.Commander, second.Drills, ModificationOperation.Add, TechState.Completed) }, second.Modified.ToArray());
                });
            }
            finally
            {
                Directory.Delete(checkpointFolder, true);
            }
        }

        // The research goes through the processor too: a tech the commander holds already is not
        // completed a second time (its cost is still taken by the production).
        [Fact]
        public void ResearchingATechTheCommanderHoldsAlreadyChangesNothingOnItsTree() => SessionSteps.InSession(Start(), scene =>
        {
            Cast(scene, "Unlock Drill");
            Assert.True(scene.StepUntil(() => StateOn(scene.Commander, scene.Drills) == TechState.Completed));

            Cast(scene, "Research Drills");
            Assert.True(scene.StepUntil(() => scene.Barracks.GetComponent<ProductionComponent>().GetQueue(0).ProductionQueueCollection.Count == 1));
            Assert.True(scene.StepUntil(() => scene.Barracks.GetComponent<ProductionComponent>().GetQueue(0).ProductionQueueCollection.Count == 0));
            Assert.Single(scene.Modified);
            Assert.Equal(TechState.Completed, scene.Read(() => StateOn(scene.Commander, scene.Drills)));
            Assert.Equal(1, scene.Read(() => scene.Commander.GetComponent<TechTreeComponent<Sim>>().TechStateToTechDictionary[TechState.Completed].GetValue(scene.Drills)));
        });

        // The production locks: a research that starts holds its tech in production on the
        // Barracks' commander's tree (so it is not researched twice at once), a cancel takes it
        // off again, and a research that runs to its end completes it there.
        [Fact]
        public void AResearchThatStartsLocksItsTechOnTheCommandersTreeUntilItIsCancelledOrDone() => SessionSteps.InSession(Start(), scene =>
        {
            var started = new ConcurrentQueue<(int ItemID, Tag QueueTag)>();
            scene.Host.Controller.SimEventSystem.AddHandler<ProductionStartedEvent<Sim>>(e => started.Enqueue((e.ItemID, e.QueueTag)));
            Cast(scene, "Research Drills");
            Assert.True(scene.StepUntil(() => StateOn(scene.Commander, scene.Drills) == TechState.InProduction));
            Assert.Empty(scene.Modified);
            Assert.True(started.TryPeek(out (int ItemID, Tag QueueTag) item));

            var cancel = new CancelProductionCommand();
            cancel.Setup(scene.Barracks, item.ItemID, item.QueueTag);
            cancel.Initialize(scene.Commander);
            Assert.True(scene.Host.Controller.ScheduleCommand(cancel));
            Assert.True(scene.StepUntil(() => StateOn(scene.Commander, scene.Drills) == null));
            Assert.Equal(0, scene.Read(() => scene.Barracks.GetComponent<ProductionComponent>().GetQueue(0).ProductionQueueCollection.Count));

            Cast(scene, "Research Drills");
            Assert.True(scene.StepUntil(() => StateOn(scene.Commander, scene.Drills) == TechState.InProduction));
            Assert.True(scene.StepUntil(() => StateOn(scene.Commander, scene.Drills) == TechState.Completed));
            Assert.Equal((scene.Commander, scene.Drills, TechState.Completed), Assert.Single(scene.Modified) is var m ? (m.Owner, m.Tech, m.State) : default);
        });
    }
}

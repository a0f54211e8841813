/*
 * Plays campaign sessions through the example host to take checkpoints, read the checkpoint file
 * back, and load it into a fresh session. Helpers start a session with campaign mode set in the
 * data, find the single living armored scout and the living commanders, read inventory amounts,
 * and post the mission events that ask for a checkpoint or a load. A checkpoint is always taken in
 * one session that is then ended, and a second session started on the same folder loads it. Every
 * test except the first-session helper deletes its temporary folder in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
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
    // Campaign checkpoints in sessions of the example host: the shipped data in campaign mode,
    // with the checkpoint file in a folder the host names. The scout (armor, health 10 of 10,
    // supplies 2 of 5) is the commander's unit a checkpoint keeps; the commander holds 50
    // supplies; the checkpoint lookup restores the units' health only.
    [Collection(ExampleHostCollection.Name)]
    public class CheckpointsTests
    {
        /// <summary>
        /// Different from the scout's start at (10, 0, 8), so a restored position can be told apart
        /// from a fresh spawn.
        /// </summary>
        private static readonly Vector3 kMovedTo = new Vector3(20, 0, 30);

        private static string NewFolder(string name)
        {
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Campaign mode is switched on or off in the data before the host starts, and the host is
        /// given the checkpoint folder.
        /// </summary>
        private static ExampleHost Start(string checkpointFolder, bool campaign = true) =>
            SessionSteps.StartChangedSession(data => SessionSteps.SetCampaignMode(data, campaign), 1, checkpointFolder);

        /// <summary>
        /// Asserts that at most one living entity has armor, and returns None when the scout is
        /// gone, which the despawn test relies on.
        /// </summary>
        private static Entity<Sim> Scout(Sim.Simulation sim)
        {
            Entity<Sim> scout = Entity<Sim>.None;
            foreach (Entity<Sim> entity in sim.EntitySystem.QueryAlive().HasAll<ArmorComponent>())
            {
                Assert.Equal(Entity<Sim>.None, scout);
                scout = entity;
            }
            return scout;
        }

        /// <summary>
        /// Only living commanders are collected, and the whole set goes into the checkpoint and
        /// load events.
        /// </summary>
        private static Collection<Entity<Sim>> Commanders(Sim.Simulation sim)
        {
            var commanders = new Collection<Entity<Sim>>();
            foreach (Entity<Sim> entity in sim.EntitySystem.QueryAlive().HasAll<Commander<Sim>>())
            {
                commanders.Add(entity);
            }
            return commanders;
        }

        private static InventoryAttributes Inventory(Sim.Simulation sim, string name) => sim.AttributeDB.GetObject<InventoryAttributes>(name);

        /// <summary>
        /// Reads CurrentAmount from the entity's store for the inventory whose attributes are found
        /// by name.
        /// </summary>
        private static Real Amount(Sim.Simulation sim, Entity<Sim> entity, string inventory) => StoreHelper<Sim>.GetInventoryForEntity(entity, Inventory(sim, inventory)).CurrentAmount;

        // The checkpoint request of the mission script: the player's commander, all commanders and
        // the mission's own data.
        private static void RequestCheckpoint(ExampleHost host, string name)
        {
            SessionSteps.Run(host, sim => sim.Post(SetCampaignProgressEvent.GetEvent(name, sim.LocalCommander, Commanders(sim), new Dictionary<string, string> { { "act", "2" } })));
            // Events are flushed after the step, so the posted request has been processed before
            // the caller checks the file or ends the session.
            host.Controller.FlushEvents();
        }

        private static void RequestLoad(ExampleHost host)
        {
            // untilNextFrame lets a frame pass, so the load has taken effect before the next Run
            // inspects the entities.
            SessionSteps.Run(host, sim => sim.Post(LoadCampaignCheckpointEvent.GetEvent(sim.LocalCommander, Commanders(sim))), untilNextFrame: true);
        }

        // A first session: the scout is hurt to 4, carries 5 supplies and stands elsewhere, the
        // commander has 70 supplies; then the checkpoint "Bridge" is taken.
        private static void PlayToCheckpoint(string checkpointFolder)
        {
            ExampleHost host = Start(checkpointFolder);
            try
            {
                SessionSteps.Run(host, sim =>
                {
                    Entity<Sim> scout = Scout(sim);
                    sim.Post(SetInventoryValueEvent.GetEvent(scout, Inventory(sim, "Health"), 4));
                    sim.Post(SetInventoryValueEvent.GetEvent(scout, Inventory(sim, "Supplies"), 5));
                    sim.Post(SetInventoryValueEvent.GetEvent(sim.LocalCommander, Inventory(sim, "Supplies"), 70));
                    // The position is written straight onto the component in the same step as the
                    // posted inventory events.
                    scout.GetComponent<PositionComponent>().Position3 = kMovedTo;
                }, untilNextFrame: true);
                RequestCheckpoint(host, "Bridge");
            }
            finally
            {
                SessionSteps.EndSession(host);
            }
        }

        [Fact]
        public void ACheckpointWritesTheCommandersUnitsAndProgressToTheHostsFolder()
        {
            string checkpointFolder = NewFolder("checkpoints");
            try
            {
                PlayToCheckpoint(checkpointFolder);

                // The errored flag is checked first; a damaged file would report through it
                // instead of returning data.
                MissionSaveData? saved = SaveLoadManager.GetCampaignProgress(System.IO.Path.Combine(checkpointFolder, "campaign.json"), out bool errored);
                Assert.False(errored);
                CampaignProgressSaveData progress = saved.Value.missionData["Plain"];
                Assert.Equal("Bridge", progress.CheckPointName);
                Assert.Equal("2", progress.MissionSpecialData["act"]);
                CommanderSaveData commander = Assert.Single(progress.CommandersData);
                // The entries keyed 5500 and 5502 carry the values PlayToCheckpoint set: 4 of 10
                // health, 5 supplies on the scout, and 70 supplies on the commander.
                Assert.Equal((Real)70, commander.CommanderInventoryData["5502"].CurrentValue);
                EntitySaveData scout = Assert.Single(commander.EntityDataList);
                Assert.Equal(20u, scout.BlueprintID.Value);
                Assert.Equal(kMovedTo, scout.LocationData.Position);
                Assert.Equal((Real)4, scout.EntityInventoryData["5500"].CurrentValue);
                Assert.Equal((Real)10, scout.EntityInventoryData["5500"].MaxValue);
                Assert.Equal((Real)5, scout.EntityInventoryData["5502"].CurrentValue);
                // The saved entity must have a non-zero SaveID.
                Assert.NotEqual(0, scout.SaveID);
            }
            finally
            {
                Directory.Delete(checkpointFolder, true);
            }
        }

        // The new session's scout is the saved one (same blueprint, same start): it takes the saved
        // health and place; its supplies, which the lookup does not restore, stay as the blueprint
        // gives them; the commander gets its saved supplies back.
        [Fact]
        public void ASessionStartedFromTheCheckpointHasTheSavedUnitsWithTheirValues()
        {
            string checkpointFolder = NewFolder("checkpoints");
            PlayToCheckpoint(checkpointFolder);
            ExampleHost host = Start(checkpointFolder);
            try
            {
                // A null report means the checkpoint file was found and read without complaint at
                // start.
                Assert.Null(host.CheckpointReport);
                RequestLoad(host);
                SessionSteps.Run(host, sim =>
                {
                    Entity<Sim> scout = Scout(sim);
                    Assert.Equal((Real)4, Amount(sim, scout, "Health"));
                    // The checkpoint saved 5 supplies, but the scout shows the blueprint's 2,
                    // because the lookup does not restore supplies.
                    Assert.Equal((Real)2, Amount(sim, scout, "Supplies"));
                    Assert.Equal(kMovedTo, scout.GetComponent<PositionComponent>().Position3);
                    Assert.Equal(sim.LocalCommander, scout.GetComponent<CommanderOwnership<Sim>>().CommanderEntity);
                    Assert.Equal((Real)70, Amount(sim, sim.LocalCommander, "Supplies"));
                });
            }
            finally
            {
                SessionSteps.EndSession(host);
                Directory.Delete(checkpointFolder, true);
            }
        }

        [Theory]
        [InlineData(false, "There is no checkpoint file")]
        [InlineData(true, "is damaged")]
        public void AMissingOrDamagedCheckpointIsReportedAndTheSessionStartsWithoutIt(bool damaged, string report)
        {
            string checkpointFolder = NewFolder("checkpoints");
            if (damaged)
            {
                // The JSON is cut off after "Plain":, so the file exists but cannot be parsed,
                // which is the damaged case.
                File.WriteAllText(System.IO.Path.Combine(checkpointFolder, "campaign.json"), "{ \"VersionID\": 1, \"missionData\": { \"Plain\": ");
            }
            ExampleHost host = Start(checkpointFolder);
            try
            {
                // A substring match: a missing file gives "There is no checkpoint file" and a
                // cut-off file a report containing "is damaged".
                Assert.Contains(report, host.CheckpointReport);
                RequestLoad(host);
                SessionSteps.Run(host, sim =>
                {
                    Entity<Sim> scout = Scout(sim);
                    // With nothing to load, the scout keeps its start values: full health of 10 at
                    // (10, 0, 8).
                    Assert.Equal((Real)10, Amount(sim, scout, "Health"));
                    Assert.Equal(new Vector3(10, 0, 8), scout.GetComponent<PositionComponent>().Position3);
                });
            }
            finally
            {
                SessionSteps.EndSession(host);
                Directory.Delete(checkpointFolder, true);
            }
        }

        // A unit lost before the checkpoint is not brought back by the level: the new session's
        // copy of it is despawned when the checkpoint loads.
        [Fact]
        public void AUnitTheCheckpointLacksIsDespawnedWhenItLoads()
        {
            string checkpointFolder = NewFolder("checkpoints");
            ExampleHost host = Start(checkpointFolder);
            try
            {
                // The scout is despawned before the "Ambush" checkpoint, so the saved commander
                // has no units.
                SessionSteps.Run(host, sim => sim.Post(TriggerEntityDespawnEvent.GetEvent(Scout(sim))), untilNextFrame: true);
                RequestCheckpoint(host, "Ambush");
            }
            finally
            {
                SessionSteps.EndSession(host);
            }

            host = Start(checkpointFolder);
            try
            {
                // The second session's level spawns the scout again before the load is requested.
                SessionSteps.Run(host, sim => Assert.True(Scout(sim).IsValid));
                RequestLoad(host);
                // After the load, no living armored entity remains, so Scout returns None.
                SessionSteps.Run(host, sim => Assert.Equal(Entity<Sim>.None, Scout(sim)));
            }
            finally
            {
                SessionSteps.EndSession(host);
                Directory.Delete(checkpointFolder, true);
            }
        }

        // Outside the campaign the request is not handled: nothing is written.
        [Fact]
        public void OutsideCampaignModeACheckpointRequestWritesNothing()
        {
            string checkpointFolder = NewFolder("checkpoints");
            ExampleHost host = Start(checkpointFolder, campaign: false);
            try
            {
                RequestCheckpoint(host, "Bridge");
                // Checked right after RequestCheckpoint, whose event flush has already run.
                Assert.False(File.Exists(System.IO.Path.Combine(checkpointFolder, "campaign.json")));
            }
            finally
            {
                SessionSteps.EndSession(host);
                Directory.Delete(checkpointFolder, true);
            }
        }
    }
}

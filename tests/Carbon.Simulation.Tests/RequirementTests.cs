/*
 * Builds a data folder in which each case becomes a requirement record plus an
 * EntitiesConstructedCountStatAttributes stat that uses it as its entity filter, all tracked by
 * record 900. The test then starts an example host on that folder, posts one
 * ConstructionFinishedEvent for the unit that has an AggroComponent, and reads each stat's
 * per-player buffer: passing filters yield a sample of one and failing filters yield none. A
 * second test drives InventoryRequirement directly through SimRequirementValidator on a bare
 * entity holding 50 of 200 gold.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation;
using Carbon.Simulation.Data;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // The simulation's requirement validator, as the stats' entity filters use it: a finished
    // construction of the start unit (the Scout, blueprint 20, no tags, no store) is counted by
    // each stat whose filter it passes and by none whose filter it fails.
    [Collection(ExampleHostCollection.Name)]
    public class RequirementTests
    {
        /// <summary>
        /// Each case is a stat id, its requirement's JSON and whether the start unit passes it. The
        /// requirement ids 1001 to 1007 stay clear of the stat ids and of the tag, inventory and
        /// blueprint records at 1010, 1020 and 1030. The second, fourth, sixth and seventh cases
        /// fail because the unit has another blueprint, is past Production, lacks tag 1010 and has
        /// no store.
        /// </summary>
        private static readonly (int Stat, string Filter, bool Passes)[] kCases =
        {
            (1101, @"{ ""type"": ""EntityBlueprintRequirement"", ""id"": 1001, ""Blueprint"": 20 }", true),
            (1102, @"{ ""type"": ""EntityBlueprintRequirement"", ""id"": 1002, ""Blueprint"": 1030 }", false),
            (1103, @"{ ""type"": ""EntityLifetimeStageRequirement"", ""id"": 1003, ""Operation"": ""GreaterThanOrEqualTo"", ""LifetimeStage"": ""Instantiation"" }", true),
            (1104, @"{ ""type"": ""EntityLifetimeStageRequirement"", ""id"": 1004, ""Operation"": ""EqualTo"", ""LifetimeStage"": ""Production"" }", false),
            (1105, @"{ ""type"": ""TagRequirement"", ""id"": 1005, ""TagsFilter"": [ { ""Tag"": 1010, ""FilterState"": ""Excluded"" } ] }", true),
            (1106, @"{ ""type"": ""TagRequirement"", ""id"": 1006, ""TagsFilter"": [ { ""Tag"": 1010, ""FilterState"": ""Required"" } ] }", false),
            (1107, @"{ ""type"": ""InventoryRequirement"", ""id"": 1007, ""Inventory"": 1020, ""ComparisonMode"": ""GreaterThanOrEqualTo"", ""Value"": 0 }", false),
        };

        /// <summary>
        /// The callback edits the record array, and the returned string is the folder that
        /// WriteData wrote, which the test later hands to the host.
        /// </summary>
        private static string WriteFilteredStatsData() => SessionSteps.WriteData(data =>
        {
            // Records without an id are skipped before the cast, since casting a missing node
            // would throw. Record 900 holds the SimStatsToTrack list.
            JsonNode stats = data.First(entry => entry["id"] != null && (int)entry["id"] == 900);
            // These records are referenced by the tag, inventory and blueprint cases and must be
            // present for those cases to resolve.
            data.Add(JsonNode.Parse(@"{ ""type"": ""Tag"", ""id"": 1010, ""name"": ""Flying"", ""StringValue"": ""flying"" }"));
            data.Add(JsonNode.Parse(@"{ ""type"": ""InventoryAttributes"", ""id"": 1020, ""name"": ""Gold"" }"));
            data.Add(JsonNode.Parse(@"{ ""type"": ""EntityBlueprint"", ""id"": 1030, ""name"": ""Other"", ""ElementsArray"": [ 21 ] }"));
            foreach (var (stat, filter, _) in kCases)
            {
                JsonNode requirement = JsonNode.Parse(filter);
                data.Add(requirement);
                // Stat 1101, for example, becomes "Filtered 1101" with EntityFilter 1001. The id
                // is read back from the parsed requirement, and the name is how the test finds the
                // stat again through GetObject.
                data.Add(JsonNode.Parse(@"{ ""type"": ""EntitiesConstructedCountStatAttributes"", ""id"": " + stat + @", ""name"": ""Filtered " + stat + @""", ""EntityFilter"": " + (int)requirement["id"] + " }"));
                // Without its id in the tracked list of record 900, the stat would not be tracked
                // at all.
                stats["SimStatsToTrack"].AsArray().Add(stat);
            }
        });

        [Fact]
        public void AStatsEntityFilterCountsTheStartUnitOnlyWhereItsBlueprintLifetimeStageTagsAndInventoryPassTheRequirement()
        {
            string dataFolder = WriteFilteredStatsData();
            var host = new ExampleHost(dataFolder);
            // The folder is deleted before Start, so the host is expected to have read everything
            // it needs when it was constructed.
            System.IO.Directory.Delete(dataFolder, true);
            host.Start();
            try
            {
                // The loop keeps the last entity that has an AggroComponent and treats it as the
                // start unit. If no such entity exists, the unit stays None.
                Entity<Sim> unit = Entity<Sim>.None;
                foreach (Entity<Sim> entity in host.Controller.EntitySystem.Query().HasAll<AggroComponent>())
                {
                    unit = entity;
                }
                ((IEventSystem)host.Controller.SimEventSystem).Post(ConstructionFinishedEvent.GetEvent(unit));

                // The filter JSON serves as the failure message, so a failing assertion shows
                // which requirement was wrong.
                foreach (var (stat, filter, passes) in kCases.Where(c => c.Passes))
                {
                    var buffer = (PerPlayerStatBuffer)host.StatBuffers.GetBufferForStat(host.Database.GetObject<EntitiesConstructedCountStatAttributes>("Filtered " + stat).ID);
                    PerPlayerStatSample sample = default;
                    // The lambda writes each successful dequeue into sample, so once the wait
                    // succeeds, sample holds the stat's first value.
                    Assert.True(host.WaitUntil(() => buffer.Dequeue(out sample), TimeSpan.FromSeconds(10)), filter);
                    // One finished construction gives a count of exactly one.
                    Assert.Equal(Real.One, sample.Value);
                }
                // The samples of one step are made together, so the failing filters made none.
                foreach (var (stat, filter, passes) in kCases.Where(c => !c.Passes))
                {
                    var buffer = (PerPlayerStatBuffer)host.StatBuffers.GetBufferForStat(host.Database.GetObject<EntitiesConstructedCountStatAttributes>("Filtered " + stat).ID);
                    // This is an immediate check with no wait, which the comment above justifies.
                    Assert.False(buffer.Dequeue(out PerPlayerStatSample sample), filter);
                }
            }
            finally
            {
                // Teardown ignores the results so that Stop still runs even when the end command
                // or thread exit is never confirmed.
                host.Controller.ScheduleCommand(new SimCommandEnd());
                host.WaitUntil(() => host.Controller.ThreadsShouldExitNow, TimeSpan.FromSeconds(10));
                host.Stop();
            }
        }

        // An inventory requirement compares the subject's amount, or its fill in percent of its
        // cap, with its value.
        [Fact]
        public void AnInventoryRequirementComparesTheAmountOrThePercentOfTheCap()
        {
            // The same attributes object keys the capacity, the amount and the requirement, so all
            // three refer to one inventory.
            var gold = new InventoryAttributes();
            // The pool is initialized here and shut down in the finally block, so it is released
            // even when an assertion throws.
            InventoryManager<Sim>.InitializePool();
            try
            {
                var entities = new EntitySystem<Sim>(8, 4);
                Entity<Sim> unit = entities.CreateEntity("unit");
                var store = unit.AddComponent(new Store<Sim>());
                // With a cap of 200 and an amount of 50, the fill is 50 / 200 = 25 percent.
                store.InventoryManager.AddInventory(new InventoryCapacityAttributes { Inventory = gold.CreateEntityReference(), Maximum = 200, CapacityHardCap = 200 });
                store.InventoryManager.GetInventory(gold).SetCurrentAmount(50);
                var validator = new SimRequirementValidator();

                // Each call builds one requirement for the unit's gold and checks it with a fresh
                // RequirementContext.
                bool Check(OperationType operation, InventoryRequirement.ValueType mode, int value) =>
                    RequirementHelper<Sim>.CheckRequirements(validator, new RequirementContext<Sim>(unit),
                        new InventoryRequirement { Inventory = gold.CreateEntityReference(), ComparisonMode = operation, ValueMode = mode, Value = value });

                // In absolute mode, 50 >= 50 holds while 50 > 50 does not.
                Assert.True(Check(OperationType.GreaterThanOrEqualTo, InventoryRequirement.ValueType.Absolute, 50));
                Assert.False(Check(OperationType.GreaterThan, InventoryRequirement.ValueType.Absolute, 50));
                // In percentage mode, 25 percent equals 25 but is not >= 26.
                Assert.True(Check(OperationType.EqualTo, InventoryRequirement.ValueType.PercentageOfMaximum, 25));
                Assert.False(Check(OperationType.GreaterThanOrEqualTo, InventoryRequirement.ValueType.PercentageOfMaximum, 26));
            }
            finally
            {
                InventoryManager<Sim>.ShutdownPool();
            }
        }
    }
}

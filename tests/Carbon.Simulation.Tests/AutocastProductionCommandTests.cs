/*
 * Schedules the autocast toggle and the production cancel through the controller in a session
 * whose data gains a Heal ability and a tag named Barracks queue. It checks the request event each
 * command raises and that each command survives a write and read. Units are found by their
 * AggroComponent. Issue initializes a command with the local commander before scheduling it, and
 * handlers collect events into concurrent queues that the test thread polls with WaitUntil.
 * Obsolete warnings are switched off around the helpers and tests that use these commands.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Simulation;
using Carbon.Simulation.Commands;
using Carbon.Simulation.Data;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // The autocast toggle and the production cancel, scheduled through SimController in a session of
    // the example host whose data gets an ability and a queue tag.
    [Collection(ExampleHostCollection.Name)]
    public class AutocastProductionCommandTests
    {
        private static ExampleHost StartSession() => SessionSteps.StartChangedSession(data =>
        {
            data.Add(JsonNode.Parse(@"{ ""type"": ""AbilityAttributes"", ""id"": 1000, ""name"": ""Heal"" }"));
            // The tag is looked up by its name, and its ID is what the cancel command carries
            // after a read.
            data.Add(JsonNode.Parse(@"{ ""type"": ""Tag"", ""id"": 1001, ""name"": ""Barracks queue"", ""StringValue"": ""barracks"" }"));
        });

        /// <summary>
        /// Collects every entity with AggroComponent in query order and fails the test if there are
        /// none.
        /// </summary>
        private static List<Entity<Sim>> Units(ExampleHost host)
        {
            var units = new List<Entity<Sim>>();
            foreach (Entity<Sim> entity in host.Controller.EntitySystem.Query().HasAll<AggroComponent>())
            {
                units.Add(entity);
            }
            Assert.NotEmpty(units);
            return units;
        }

        private static void Issue(ExampleHost host, SimCommandBase command)
        {
            command.Initialize(host.Controller.LocalSimCommander);
            // The test fails if the controller does not accept the command.
            Assert.True(host.Controller.ScheduleCommand(command));
        }

#pragma warning disable 0618
        /// <summary>
        /// Builds the command but does not initialize it; callers either Issue it or initialize it
        /// themselves.
        /// </summary>
        private static ToggleAutocastAbilityCommand Toggle(ExampleHost host, Collection<Entity<Sim>> casters, bool activate)
        {
            var toggle = new ToggleAutocastAbilityCommand();
            toggle.Setup(host.Database.GetObject<AbilityAttributes>("Heal"), casters, activate);
            return toggle;
        }

        private static CancelProductionCommand Cancel(ExampleHost host, Entity<Sim> producer, int itemID)
        {
            var cancel = new CancelProductionCommand();
            cancel.Setup(producer, itemID, host.Database.GetObject<Tag>("Barracks queue"));
            return cancel;
        }

        [Fact]
        public void ToggleAutocastRequestsTheAutocastStateOfTheAbilityOnEachCaster() => SessionSteps.InSession(StartSession(), host =>
        {
            var requests = new ConcurrentQueue<(Entity<Sim> Caster, AbilityAttributes Ability, bool Active)>();
            host.Controller.SimEventSystem.AddHandler<SetAbilityAutocastStateEvent>(e => requests.Enqueue((e.CasterEntity, e.Ability, e.AutocastActive)));
            List<Entity<Sim>> units = Units(host);
            var casters = new Collection<Entity<Sim>>();
            // Takes the first and the last unit; with a single unit both entries are the same
            // entity.
            casters.Add(units[0]);
            casters.Add(units[units.Count - 1]);

            Issue(host, Toggle(host, casters, true));

            // One request per caster, arriving in caster order as the next assert expects.
            Assert.True(host.WaitUntil(() => requests.Count >= 2, TimeSpan.FromSeconds(10)));
            AbilityAttributes heal = host.Database.GetObject<AbilityAttributes>("Heal");
            Assert.Equal(new[] { (casters[0], heal, true), (casters[1], heal, true) }, requests.ToArray());
        });

        [Fact]
        public void ToggleAutocastSurvivesAWriteAndReadWithItsChecksum() => SessionSteps.InSession(StartSession(), host =>
        {
            var casters = new Collection<Entity<Sim>>();
            casters.Add(Units(host)[0]);
            ToggleAutocastAbilityCommand toggle = Toggle(host, casters, true);
            // Initialized before the write; the read copy is initialized separately with the same
            // commander.
            toggle.Initialize(host.Controller.LocalSimCommander);

            ToggleAutocastAbilityCommand read = SessionSteps.WriteAndRead(toggle);
            read.Initialize(host.Controller.LocalSimCommander);

            Assert.Equal(toggle.AbilityID, read.AbilityID);
            Assert.True(read.ActivateAutocast);
            // Assert.Single returns the only caster so it can be compared.
            Assert.Equal(casters[0], Assert.Single(read.CasterEntities));
            Assert.Equal(toggle.GetChecksum(), read.GetChecksum());
        });

        [Fact]
        public void CancelProductionRequestsTheCancelOfTheItemInTheTaggedQueue() => SessionSteps.InSession(StartSession(), host =>
        {
            var requests = new ConcurrentQueue<(Entity<Sim> Producer, int ItemID, Tag Tag)>();
            host.Controller.SimEventSystem.AddHandler<CancelProductionItemRequestEvent>(e => requests.Enqueue((e.Producer, e.ItemID, e.Tag)));
            Entity<Sim> producer = Units(host)[0];

            // Item id 3; the request must carry the producer, 3 and the tag object itself.
            Issue(host, Cancel(host, producer, 3));

            Assert.True(host.WaitUntil(() => requests.Count >= 1, TimeSpan.FromSeconds(10)));
            Assert.Equal(new[] { (producer, 3, host.Database.GetObject<Tag>("Barracks queue")) }, requests.ToArray());
        });

        [Fact]
        public void CancelProductionSurvivesAWriteAndRead() => SessionSteps.InSession(StartSession(), host =>
        {
            Entity<Sim> producer = Units(host)[0];
            // Unlike the toggle test, the command is not initialized before the round trip; only
            // the producer, the item id and the tag ID are checked.
            CancelProductionCommand read = SessionSteps.WriteAndRead(Cancel(host, producer, 5));

            Assert.Equal(producer, read.ProducerEntity);
            Assert.Equal(5, read.ItemID);
            Assert.Equal(host.Database.GetObject<Tag>("Barracks queue").ID, read.QueueTagID);
        });
#pragma warning restore 0618
    }
}

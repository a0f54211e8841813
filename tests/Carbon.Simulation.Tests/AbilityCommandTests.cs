/*
 * Checks the ability command in a session whose data gains an ability named Strike. Scheduling the
 * command through the controller must raise exactly one ability-order-created event carrying the
 * local commander, the ability, the caster and the target. Writing the command to a memory stream
 * and reading it into a fresh command must give back the same ability id, queue option, caster,
 * target and checksum, and must consume every written byte. Both tests build the command with
 * Create and call Initialize with the local commander before scheduling or writing it.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text.Json.Nodes;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation;
using Carbon.Simulation.Data;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // The player's ability command in a session of the example host whose scout takes ability
    // orders (its AbilityOrdersAttributes in the data), with an ability of its own.
    [Collection(ExampleHostCollection.Name)]
    public class AbilityCommandTests
    {
        /// <summary>
        /// The session data gains one AbilityAttributes entry, id 1040 named Strike, which the
        /// tests look up by name from the host database.
        /// </summary>
        private static ExampleHost StartSession() => SessionSteps.StartChangedSession(data =>
            data.Add(JsonNode.Parse(@"{ ""type"": ""AbilityAttributes"", ""id"": 1040, ""name"": ""Strike"" }")));

        /// <summary>
        /// Returns the single entity carrying AbilityOrdersComponent, or None if there is none; the
        /// assert in the loop fails the test if a second one turns up.
        /// </summary>
        private static Entity<Sim> Scout(ExampleHost host)
        {
            Entity<Sim> scout = Entity<Sim>.None;
            foreach (Entity<Sim> entity in host.Controller.EntitySystem.Query().HasAll<AbilityOrdersComponent>())
            {
                // Holds only on the first match, while scout is still None.
                Assert.Equal(Entity<Sim>.None, scout);
                scout = entity;
            }
            return scout;
        }

        /// <summary>
        /// Wraps one caster and one target in collections because Setup takes collections; the
        /// queue option is always Enqueue here, which the stream test checks after the read.
        /// </summary>
        private static AbilityCommand Create(AbilityAttributes ability, Entity<Sim> caster, Target<Sim> target)
        {
            var casters = new Collection<Entity<Sim>>();
            casters.Add(caster);
            var targets = new Collection<Target<Sim>>();
            targets.Add(target);
            var command = new AbilityCommand();
            command.Setup(ability, casters, targets, OrderQueueOption.Enqueue);
            return command;
        }

        [Fact]
        public void TheCommandBecomesTheCastersAbilityOrderIssuedByItsOwner() => SessionSteps.InSession(StartSession(), host =>
        {
            // A concurrent queue, since the handler may run on the simulation's thread while the
            // test thread polls the count.
            var seen = new ConcurrentQueue<(Entity<Sim> Commander, AbilityAttributes Ability, Entity<Sim> Caster, Target<Sim> Target)>();
            host.Controller.SimEventSystem.AddHandler<AbilityOrderCreatedEvent>(e => seen.Enqueue((e.Commander, e.Ability, e.Casters[0], e.Targets[0])));
            Entity<Sim> commander = host.Controller.LocalSimCommander;
            Entity<Sim> scout = Scout(host);
            AbilityAttributes strike = host.Database.GetObject<AbilityAttributes>("Strike");
            // A point target at a fixed position, compared back by value in the final assert.
            Target<Sim> target = Target<Sim>.Create(new Vector3(4, 0, 2));

            AbilityCommand command = Create(strike, scout, target);
            // Initialize gives the command its commander, which the event must report back as
            // Commander.
            command.Initialize(commander);
            // The test fails here if the controller does not accept the command.
            Assert.True(host.Controller.ScheduleCommand(command));

            // Waits up to ten seconds for exactly one event; the assert below reads that first
            // entry.
            Assert.True(host.WaitUntil(() => seen.Count == 1, TimeSpan.FromSeconds(10)));
            Assert.Equal((commander, strike, scout, target), seen.ToArray()[0]);
        });

        [Fact]
        public void TheCommandSurvivesAWriteAndReadThroughTheCommandStream() => SessionSteps.InSession(StartSession(), host =>
        {
            Entity<Sim> scout = Scout(host);
            AbilityAttributes strike = host.Database.GetObject<AbilityAttributes>("Strike");
            // Here the target is the scout itself, an entity target rather than the point target
            // of the first test.
            AbilityCommand command = Create(strike, scout, Target<Sim>.Create(scout));
            command.Initialize(host.Controller.LocalSimCommander);

            var stream = new MemoryStream();
            command.Write(new BinaryStreamWriter(stream));
            // Rewinds so the reader starts at the first byte written.
            stream.Position = 0;
            var read = new AbilityCommand();
            // The fresh command is initialized with the same commander as the written one before
            // Read runs.
            read.Initialize(host.Controller.LocalSimCommander);
            read.Read(new BinaryStreamReader(stream));

            Assert.Equal(strike.Id, read.AbilityID);
            Assert.Equal(OrderQueueOption.Enqueue, read.QueueOption);
            Assert.Equal(new[] { scout }, read.CasterEntities.ToArray());
            Assert.Equal(new[] { Target<Sim>.Create(scout) }, read.Targets.ToArray());
            Assert.Equal(command.GetChecksum(), read.GetChecksum());
            // Position equal to Length means Read consumed exactly the bytes that Write produced.
            Assert.Equal(stream.Length, stream.Position);
        });
    }
}

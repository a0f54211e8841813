/*
 * Adds a commander-relation attribute with HostileWhenAttacked set, and a blueprint holding it, to
 * the shipped data, then starts a session. A probe command runs on the simulation thread: it
 * builds commanders A and B and a unit owned by B, then drives CommanderRelationProcessor by hand
 * with two VitalTransactionCreatedEvents. After each event it records the relations that result in
 * its fields. The test thread asserts on those fields once the probe has run.
 */
using System;
using System.IO;
using System.Text.Json.Nodes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Core.Services;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Commands;
using Carbon.Simulation.Data;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // CommanderRelationProcessor, constructed and driven on the simulation thread of a running
    // session with the events it handles.
    [Collection(ExampleHostCollection.Name)]
    public class CommanderRelationsTests
    {
        // Commander A turns hostile when attacked; commander B does not. Damage to B's commander
        // from A leaves no relation, damage to A from B's unit makes both hostile to each other.
        private sealed class RelationProbe : ProbeCommand
        {
            /// <summary>
            /// Set by the test from the session's database before the probe runs; only commander A
            /// is initialised with it.
            /// </summary>
            public EntityBlueprint HostileWhenAttackedBlueprint;
            /// <summary>
            /// True if either commander holds a relation collection after the first event.
            /// </summary>
            public bool RelationAfterAttackOnB;
            public DiplomacyState AToB;
            public DiplomacyState BToA;

            protected override void Run(Sim.Simulation sim)
            {
                Entity<Sim> a = sim.MakeEntity("p5-a");
                a.AddComponent(Commander<Sim>.Reserve(null));
                a.AddComponent(EntityInitializationComponent<Sim>.Reserve(HostileWhenAttackedBlueprint));
                Entity<Sim> b = sim.MakeEntity("p5-b");
                b.AddComponent(Commander<Sim>.Reserve(null));
                Entity<Sim> unitOfB = sim.MakeEntity("p5-unit");
                unitOfB.AddComponent(CommanderOwnership<Sim>.Reserve(b));

                var processor = ByHand.Profiled(new CommanderRelationProcessor());
                processor.OnInitialize(sim);
                try
                {
                    sim.Post(VitalTransactionCreatedEvent<Sim>.GetEvent(b, new Transaction<Sim>(null, 5, TransactionOperator.Remove, a, Entity<Sim>.Invalid), Target<Sim>.Create(a), false));
                    // Each Process call handles the event posted just before it; NoRecord is
                    // passed as the consistency record.
                    processor.Process(sim, new NoRecord());
                    // The check is for the presence of the component, so even an empty collection
                    // would count as a relation.
                    RelationAfterAttackOnB = a.Has<CommanderRelationCollection<Sim>>() || b.Has<CommanderRelationCollection<Sim>>();

                    sim.Post(VitalTransactionCreatedEvent<Sim>.GetEvent(a, new Transaction<Sim>(null, 5, TransactionOperator.Remove, unitOfB, Entity<Sim>.Invalid), Target<Sim>.Create(unitOfB), false));
                    processor.Process(sim, new NoRecord());
                    // Each collection is indexed by the other commander, so A's entry for B and
                    // B's entry for A are read separately.
                    AToB = a.GetComponent<CommanderRelationCollection<Sim>>()[b].CurrentRelation;
                    BToA = b.GetComponent<CommanderRelationCollection<Sim>>()[a].CurrentRelation;
                }
                finally
                {
                    processor.OnShutdown(sim);
                }
            }
        }

        [Fact]
        public void AttackedCommanderThatTurnsHostileWhenAttackedBecomesHostileBothWays()
        {
            ExampleHost host = SessionSteps.StartChangedSession(data =>
            {
                data.Add(JsonNode.Parse(@"{ ""type"": ""CommanderRelationAttributes"", ""id"": 1000, ""name"": ""P5 hostile when attacked"", ""HostileWhenAttacked"": true }"));
                data.Add(JsonNode.Parse(@"{ ""type"": ""EntityBlueprint"", ""id"": 1001, ""name"": ""P5 commander"", ""ElementsArray"": [1000] }"));
            });

            var probe = new RelationProbe { HostileWhenAttackedBlueprint = host.Database.GetObject<EntityBlueprint>("P5 commander") };
            // Confirms the added blueprint carries the new attribute, so a failed data load fails
            // here instead of in the relation assertions.
            Assert.NotNull(probe.HostileWhenAttackedBlueprint.GetElement<CommanderRelationAttributes>());
            // InSession runs the probe through SessionSteps.Run, so its Run method executes on the
            // simulation thread.
            SessionSteps.InSession(host, _ => SessionSteps.Run(host, probe));

            Assert.False(probe.RelationAfterAttackOnB);
            Assert.Equal(DiplomacyState.Hostile, probe.AToB);
            Assert.Equal(DiplomacyState.Hostile, probe.BToA);
        }
    }
}

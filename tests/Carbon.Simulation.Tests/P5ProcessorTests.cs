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
    // TeamProcessor and CommanderRelationProcessor, constructed and driven on the simulation thread of
    // a running session with the events they handle.
    [Collection(ExampleHostCollection.Name)]
    public class P5ProcessorTests
    {
        private static T Prepare<T>(T processor) where T : SimProcessorBase
        {
            ((IUse<ScopeBasedProfiler<SimProfilerCategory>>)processor).Bind(new ScopeBasedProfiler<SimProfilerCategory>());
            return processor;
        }

        private static void Run(ExampleHost host, ProbeCommand probe)
        {
            try
            {
                SessionSteps.Run(host, probe);
            }
            finally
            {
                SessionSteps.EndSession(host);
            }
        }

        // A team of two stays active while one commander is left and is eliminated with the second.
        private sealed class TeamProbe : ProbeCommand
        {
            public ParticipationStatus AfterFirst;
            public ParticipationStatus AfterSecond;

            protected override void Run(Sim.Simulation sim)
            {
                var teamAttributes = new TeamAttributes { MaxPlayers = 2 };
                Entity<Sim> teamEntity = sim.MakeEntity("p5-team");
                Team<Sim> team = teamEntity.AddComponent(Team<Sim>.Reserve(teamAttributes));
                var teamMap = new TeamMap();
                teamMap.Add(teamAttributes, teamEntity);
                var commanders = new Entity<Sim>[2];
                for (int i = 0; i < commanders.Length; ++i)
                {
                    commanders[i] = sim.MakeEntity("p5-commander");
                    commanders[i].AddComponent(Commander<Sim>.Reserve(null)).Team = teamAttributes;
                    team.AddCommander(commanders[i]);
                }

                var processor = Prepare(new TeamProcessor());
                ((IUse<TeamMap>)processor).Bind(teamMap);
                processor.OnInitialize(sim);
                try
                {
                    sim.Post(CommanderEliminatedEvent<Sim>.GetEvent(commanders[0]));
                    processor.Process(sim, new NoRecord());
                    AfterFirst = team.CurrentParticipationStatus;
                    sim.Post(CommanderEliminatedEvent<Sim>.GetEvent(commanders[1]));
                    processor.Process(sim, new NoRecord());
                    AfterSecond = team.CurrentParticipationStatus;
                }
                finally
                {
                    processor.OnShutdown(sim);
                }
            }
        }

        [Fact]
        public void TeamIsEliminatedWhenItsLastCommanderIs()
        {
            var probe = new TeamProbe();
            Run(SessionSteps.StartSession(), probe);

            Assert.Equal(ParticipationStatus.Active, probe.AfterFirst);
            Assert.Equal(ParticipationStatus.Eliminated, probe.AfterSecond);
        }

        // Commander A turns hostile when attacked; commander B does not. Damage to B's commander
        // from A leaves no relation, damage to A from B's unit makes both hostile to each other.
        private sealed class RelationProbe : ProbeCommand
        {
            public EntityBlueprint HostileWhenAttackedBlueprint;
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

                var processor = Prepare(new CommanderRelationProcessor());
                processor.OnInitialize(sim);
                try
                {
                    sim.Post(VitalTransactionCreatedEvent<Sim>.GetEvent(b, new Transaction<Sim>(null, 5, TransactionOperator.Remove, a, Entity<Sim>.Invalid), Target<Sim>.Create(a), false));
                    processor.Process(sim, new NoRecord());
                    RelationAfterAttackOnB = a.Has<CommanderRelationCollection<Sim>>() || b.Has<CommanderRelationCollection<Sim>>();

                    sim.Post(VitalTransactionCreatedEvent<Sim>.GetEvent(a, new Transaction<Sim>(null, 5, TransactionOperator.Remove, unitOfB, Entity<Sim>.Invalid), Target<Sim>.Create(unitOfB), false));
                    processor.Process(sim, new NoRecord());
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
            Assert.NotNull(probe.HostileWhenAttackedBlueprint.GetElement<CommanderRelationAttributes>());
            Run(host, probe);

            Assert.False(probe.RelationAfterAttackOnB);
            Assert.Equal(DiplomacyState.Hostile, probe.AToB);
            Assert.Equal(DiplomacyState.Hostile, probe.BToA);
        }
    }
}

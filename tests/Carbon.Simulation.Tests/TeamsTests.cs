/*
 * Runs a TeamProbe command inside a session of the example host and then asserts the participation
 * statuses it recorded. The probe builds a team for two players with a TeamMap entry. It gives two
 * commanders the team's attributes and adds them to the team. It then binds the map to a profiled
 * TeamProcessor, initializes it, and posts one elimination before each of two Process calls,
 * reading the team's status after each. The processor is shut down in finally even if a step
 * throws.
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
    // TeamProcessor, constructed and driven on the simulation thread of a running session with
    // the events it handles.
    [Collection(ExampleHostCollection.Name)]
    public class TeamsTests
    {
        // A team of two stays active while one commander is left and is eliminated with the second.
        private sealed class TeamProbe : ProbeCommand
        {
            public ParticipationStatus AfterFirst;
            public ParticipationStatus AfterSecond;

            protected override void Run(Sim.Simulation sim)
            {
                // MaxPlayers of 2 matches the two commanders created below.
                var teamAttributes = new TeamAttributes { MaxPlayers = 2 };
                Entity<Sim> teamEntity = sim.MakeEntity("p5-team");
                Team<Sim> team = teamEntity.AddComponent(Team<Sim>.Reserve(teamAttributes));
                var teamMap = new TeamMap();
                // The processor is bound to this map below, and each commander's Team holds the
                // same attributes object used as the key here.
                teamMap.Add(teamAttributes, teamEntity);
                var commanders = new Entity<Sim>[2];
                for (int i = 0; i < commanders.Length; ++i)
                {
                    commanders[i] = sim.MakeEntity("p5-commander");
                    commanders[i].AddComponent(Commander<Sim>.Reserve(null)).Team = teamAttributes;
                    team.AddCommander(commanders[i]);
                }

                var processor = ByHand.Profiled(new TeamProcessor());
                ((IUse<TeamMap>)processor).Bind(teamMap);
                processor.OnInitialize(sim);
                try
                {
                    sim.Post(CommanderEliminatedEvent<Sim>.GetEvent(commanders[0]));
                    // Each elimination is posted before its own Process call, so each status read
                    // reflects exactly one more eliminated commander: one of two leaves the team
                    // Active, two of two eliminate it.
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
            SessionSteps.RunInSession(probe);

            Assert.Equal(ParticipationStatus.Active, probe.AfterFirst);
            Assert.Equal(ParticipationStatus.Eliminated, probe.AfterSecond);
        }
    }
}

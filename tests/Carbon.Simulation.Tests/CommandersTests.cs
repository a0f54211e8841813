/*
 * Runs probe commands inside a session so that CommanderProcessor and TeamProcessor are built and
 * driven on the simulation's own thread. TeamProbe sets up the shared fixture: a two-seat team,
 * two commanders in it, and both processors bound to one team map. Each subclass then changes the
 * state in Drive and copies what it sees into public fields. The test reads those fields back on
 * its own thread once RunInSession returns.
 */
using System;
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
    // CommanderProcessor, constructed and driven with TeamProcessor on the simulation thread of a
    // running session.
    [Collection(ExampleHostCollection.Name)]
    public class CommandersTests
    {
        // A team of two commanders with the commander and team processors bound to its team map.
        private abstract class TeamProbe : ProbeCommand
        {
            /// <summary>
            /// Filled in by Run before Drive is called, so subclasses can use them freely inside
            /// Drive.
            /// </summary>
            protected Entity<Sim>[] Commanders;
            protected Team<Sim> Team;
            protected CommanderProcessor CommanderProcessor;
            protected TeamProcessor TeamProcessor;

            protected override void Run(Sim.Simulation sim)
            {
                // Two seats, matching the two commanders made below.
                var teamAttributes = new TeamAttributes { MaxPlayers = 2 };
                Entity<Sim> teamEntity = sim.MakeEntity("q1-team");
                Team = teamEntity.AddComponent(Team<Sim>.Reserve(teamAttributes));
                var teamMap = new TeamMap();
                // Each commander's Team is later set to this same attributes instance, the one
                // this map entry is keyed by, and both processors get this map.
                teamMap.Add(teamAttributes, teamEntity);
                Commanders = new Entity<Sim>[2];
                // Both commanders join the team, so Team.CommanderCount starts at 2.
                for (int i = 0; i < Commanders.Length; ++i)
                {
                    Commanders[i] = sim.MakeEntity("q1-commander");
                    Commanders[i].AddComponent(Commander<Sim>.Reserve(null)).Team = teamAttributes;
                    Team.AddCommander(Commanders[i]);
                }

                CommanderProcessor = new CommanderProcessor();
                TeamProcessor = new TeamProcessor();
                // Each processor gets its own profiler and the shared team map before
                // OnInitialize. Binding comes first so that both services are in place when the
                // processor initializes.
                foreach (SimProcessorBase processor in new SimProcessorBase[] { CommanderProcessor, TeamProcessor })
                {
                    ((IUse<ScopeBasedProfiler<SimProfilerCategory>>)processor).Bind(new ScopeBasedProfiler<SimProfilerCategory>());
                    ((IUse<TeamMap>)processor).Bind(teamMap);
                    processor.OnInitialize(sim);
                }
                // The finally block shuts both processors down even when Drive throws. The session
                // then does not keep processors from a failed probe.
                try
                {
                    Drive(sim);
                }
                finally
                {
                    CommanderProcessor.OnShutdown(sim);
                    TeamProcessor.OnShutdown(sim);
                }
            }

            /// <summary>
            /// Runs after both processors are initialized and before either is shut down.
            /// </summary>
            protected abstract void Drive(Sim.Simulation sim);
        }

        // The first commander holds two flagships and loses them one by one.
        private sealed class FlagshipProbe : TeamProbe
        {
            public bool RemovedFirst;
            public int ActiveAfterFirst;
            public ParticipationStatus CommanderAfterFirst;
            public ParticipationStatus CommanderAfterSecond;
            public int ActiveAfterSecond;

            protected override void Drive(Sim.Simulation sim)
            {
                Entity<Sim> first = sim.MakeEntity("q1-flagship");
                Entity<Sim> second = sim.MakeEntity("q1-flagship");
                CommanderProcessor.AddEntityToFlagshipEntities(Commanders[0], first);
                CommanderProcessor.AddEntityToFlagshipEntities(Commanders[0], second);

                // The commander still holds the second flagship here, so the test expects it to
                // stay Active.
                RemovedFirst = CommanderProcessor.RemoveEntityFromFlagshipEntities(Commanders[0], first);
                // The participation status and commander count are only read after the team
                // processor has run. The test expects the effect of a removal to show up once
                // Process has run.
                TeamProcessor.Process(sim, new NoRecord());
                CommanderAfterFirst = Commanders[0].GetComponent<Commander<Sim>>().CurrentParticipationStatus;
                ActiveAfterFirst = Team.CommanderCount;

                // This removes the last flagship, which leaves the commander with none.
                CommanderProcessor.RemoveEntityFromFlagshipEntities(Commanders[0], second);
                TeamProcessor.Process(sim, new NoRecord());
                CommanderAfterSecond = Commanders[0].GetComponent<Commander<Sim>>().CurrentParticipationStatus;
                ActiveAfterSecond = Team.CommanderCount;
            }
        }

        /// <summary>
        /// Expected trace: after the first removal the commander is Active and 2 commanders count;
        /// after the second it is Eliminated and 1 commander counts.
        /// </summary>
        [Fact]
        public void CommanderIsEliminatedWhenItLosesItsLastFlagship()
        {
            var probe = new FlagshipProbe();
            SessionSteps.RunInSession(probe);

            Assert.True(probe.RemovedFirst);
            Assert.Equal(ParticipationStatus.Active, probe.CommanderAfterFirst);
            Assert.Equal(2, probe.ActiveAfterFirst);
            Assert.Equal(ParticipationStatus.Eliminated, probe.CommanderAfterSecond);
            Assert.Equal(1, probe.ActiveAfterSecond);
        }

        // A victory ends every remaining commander, and with them the team.
        private sealed class GameOverProbe : TeamProbe
        {
            public ParticipationStatus TeamAfter;
            public int ActiveAfter;

            protected override void Drive(Sim.Simulation sim)
            {
                // The event names only the first commander, yet the test expects all commanders to
                // be gone (count 0) after a single team pass.
                sim.Post(GameOverEvent.GetEvent(Commanders[0]));
                TeamProcessor.Process(sim, new NoRecord());
                ActiveAfter = Team.CommanderCount;
                TeamAfter = Team.CurrentParticipationStatus;
            }
        }

        [Fact]
        public void VictoryEliminatesTheRemainingCommandersAndTheirTeam()
        {
            var probe = new GameOverProbe();
            SessionSteps.RunInSession(probe);

            Assert.Equal(0, probe.ActiveAfter);
            Assert.Equal(ParticipationStatus.Eliminated, probe.TeamAfter);
        }
    }
}

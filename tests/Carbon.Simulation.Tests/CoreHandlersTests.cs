using System;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Commands;
using Carbon.Simulation.Data;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // The core's handlers in a session of the example host over the shipped data: the Scout
    // (blueprint 20) is tagged "scouting" by its tags attributes; the actions "Raise alert",
    // "Raise alert after a second" (a wait, then the raise) and "Stand down" (clears the tag, and
    // waits for "Is alert" to hold before it runs) are queued on it the way built code queues an
    // action (ActionHelper.TryExecuteAction) and run by the action collection processor.
    [Collection(ExampleHostCollection.Name)]
    public class CoreHandlersTests
    {
        private static Entity<Sim> Scout(ExampleHost host)
        {
            Entity<Sim> scout = Entity<Sim>.None;
            foreach (Entity<Sim> entity in host.Controller.EntitySystem.Query().HasAll<TagsComponent<Sim>>())
            {
                Assert.Equal(Entity<Sim>.None, scout);
                scout = entity;
            }
            Assert.True(scout.IsValid);
            return scout;
        }

        private static bool Holds(ExampleHost host, Entity<Sim> subject, string requirement)
        {
            return RequirementHelper<Sim>.CheckRequirements(new SimRequirementValidator(), new RequirementContext<Sim>(subject),
                                                            host.Database.GetObject<TagRequirement>(requirement));
        }

        private static void Queue(ExampleHost host, Sim.Simulation sim, Entity<Sim> entity, string action)
        {
            Assert.True(ActionHelper.TryExecuteAction(entity, host.Database.GetObject<ActionProviderBase>(action), sim));
        }

        // The tag ids are assigned when the data loads, so the blueprint's tag is set and the other
        // is not until the action sets it; both are read back through tag requirements.
        [Fact]
        public void TagsSetThroughChangeTagsActionAreReadBackByATagRequirement() => SessionSteps.InSession(host =>
        {
            Entity<Sim> scout = Scout(host);
            bool alertBefore = true, scoutingBefore = false, alertAfter = false, scoutingAfter = false;

            SessionSteps.Run(host, sim =>
            {
                alertBefore = Holds(host, scout, "Is alert");
                scoutingBefore = Holds(host, scout, "Is scouting");
                Queue(host, sim, scout, "Raise alert");
            }, untilNextFrame: true);
            SessionSteps.Run(host, sim =>
            {
                alertAfter = Holds(host, scout, "Is alert");
                scoutingAfter = Holds(host, scout, "Is scouting");
            });

            Assert.False(alertBefore);
            Assert.True(scoutingBefore);
            Assert.True(alertAfter);
            Assert.True(scoutingAfter);
        });

        // The raise follows a one-second wait in a sequence: the action collection runs the
        // sequence on with each frame's tick time (0.1 s), so the raise waits about ten frames;
        // then the collection is done and goes (its completion removes the component).
        [Fact]
        public void AnActionThatDependsOnAnotherWaitsForItThroughTheActionCollection() => SessionSteps.InSession(host =>
        {
            Entity<Sim> scout = Scout(host);
            bool alertWhenQueued = true, runningWhenQueued = false;
            uint queuedFrame = 0, alertFrame = 0;
            bool collectionAfter = true;

            SessionSteps.Run(host, sim =>
            {
                queuedFrame = sim.SimHead.Absolute;
                Queue(host, sim, scout, "Raise alert after a second");
                alertWhenQueued = Holds(host, scout, "Is alert");
                runningWhenQueued = scout.TryGetComponent(out ActionCollectionComponent collection) && collection.Children.Count == 1;
            }, untilNextFrame: true);
            for (int i = 0; i < 20 && alertFrame == 0; ++i)
            {
                SessionSteps.Run(host, sim =>
                {
                    if (Holds(host, scout, "Is alert"))
                    {
                        alertFrame = sim.SimHead.Absolute;
                        collectionAfter = scout.HasComponent<ActionCollectionComponent>();
                    }
                }, untilNextFrame: true);
            }

            Assert.False(alertWhenQueued);
            Assert.True(runningWhenQueued);
            // Ten frames of 0.1 s, one more where the fixed-point tenths fall short of a second.
            Assert.InRange(alertFrame - queuedFrame, 10u, 11u);
            Assert.False(collectionAfter);
        });

        // "Stand down" asks to keep trying while its principal requirement fails: it waits in the
        // scout's collection without clearing anything, and once the raise has set the tag it runs
        // and clears it again (the later modification wins).
        [Fact]
        public void AnActionWhosePrincipalRequirementFailsWaitsUntilItHoldsWhenAskedTo() => SessionSteps.InSession(host =>
        {
            Entity<Sim> scout = Scout(host);
            int waitingThreads = -1;
            bool alertAfterRaise = true, alertAtTheEnd = true, collectionAtTheEnd = true;

            SessionSteps.Run(host, sim => Queue(host, sim, scout, "Stand down"), untilNextFrame: true);
            SessionSteps.Run(host, sim =>
            {
                waitingThreads = scout.GetComponent<ActionCollectionComponent>().Children.Count;
                Queue(host, sim, scout, "Raise alert");
                alertAfterRaise = Holds(host, scout, "Is alert");
            }, untilNextFrame: true);
            SessionSteps.Run(host, sim =>
            {
                alertAtTheEnd = Holds(host, scout, "Is alert");
                collectionAtTheEnd = scout.HasComponent<ActionCollectionComponent>();
            });

            Assert.Equal(1, waitingThreads);
            Assert.True(alertAfterRaise);
            Assert.False(alertAtTheEnd);
            Assert.False(collectionAtTheEnd);
        });

        // The match turns a player's quit into its commander's elimination; its team, left
        // without an active commander, is eliminated on the team processor's next pass.
        [Fact]
        public void APlayersQuitEliminatesItsCommanderAndThenItsTeam() => SessionSteps.InSession(host =>
        {
            Entity<Sim> commander = host.Controller.LocalSimCommander;
            Team<Sim> team = null;
            foreach (Entity<Sim> entity in host.Controller.EntitySystem.Query().HasAll<Team<Sim>>())
            {
                team = entity.GetComponent<Team<Sim>>();
            }
            Assert.Equal(ParticipationStatus.Active, commander.GetComponent<Commander<Sim>>().CurrentParticipationStatus);
            Assert.Equal(ParticipationStatus.Active, team.CurrentParticipationStatus);

            Assert.True(host.Controller.ScheduleCommand(SimCommandFactory.CreatePlayerQuitCommand(commander)));

            Assert.True(host.WaitUntil(() => team.CurrentParticipationStatus == ParticipationStatus.Eliminated, SessionSteps.Timeout));
            Assert.Equal(ParticipationStatus.Eliminated, commander.GetComponent<Commander<Sim>>().CurrentParticipationStatus);
            Assert.Equal(0, team.CommanderCount);
        });

        // A game-over request is kept in the simulation's game-over request with its rank and
        // its delay, which is held to at most 15 seconds.
        [Fact]
        public void AGameOverRequestIsKeptWithItsRankAndItsDelay() => SessionSteps.InSession(host =>
        {
            Entity<Sim> commander = host.Controller.LocalSimCommander;
            bool active = false;
            Entity<Sim>[] rank = null;
            Real delay = Real.Zero;

            SessionSteps.Run(host, sim =>
            {
                sim.Post(RequestGameOverEvent.GetEvent(commander, (Real)20));
                active = sim.GameOverRequest.IsActive;
                rank = sim.GameOverRequest.CommanderRank.ToArray();
                delay = sim.GameOverRequest.Delay;
            });

            Assert.True(active);
            Assert.Equal(new[] { commander }, rank);
            Assert.Equal((Real)15, delay);
        });
    }
}

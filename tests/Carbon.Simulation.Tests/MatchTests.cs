using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Carbon.Core.Entities;
using Carbon.Simulation.Commands;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // Sessions of the example host with two human players hostile to each other: the player
    // (slot 0, team 1) and the rival (slot 1, team 2, at (40, 40)).
    public class MatchTests
    {
        private static ExampleHost StartRivals()
        {
            return SessionSteps.StartChangedSession(data =>
            {
                SessionSteps.AddSecondSlot(data, "Rival", "Human", 40, 40, 30);
                data[0]["PlayerLoadouts"][0]["HostilePlayerIndices"] = new JsonArray(1);
                data[0]["PlayerLoadouts"][1]["HostilePlayerIndices"] = new JsonArray(0);
            });
        }

        // The loadouts' hostile slots give the commanders' relations at the start.
        [Fact]
        public void TheCommandersOfHostileSlotsAreHostileFromTheFirstFrame() => SessionSteps.InSession(StartRivals(), host =>
        {
            Entity<Sim> player = host.Slots.GetControlEntityByPlayerSlot(0);
            Entity<Sim> rival = host.Slots.GetControlEntityByPlayerSlot(1);

            Assert.Equal(DiplomacyState.Hostile, SessionSteps.Read(host, () => CommanderRelationHelper.GetDiplomacyState(player, rival)));
            Assert.Equal(DiplomacyState.Hostile, SessionSteps.Read(host, () => CommanderRelationHelper.GetDiplomacyState(rival, player)));
        });

        // A quit eliminates the player's team; with the rival's team left the match requests game
        // over, and after the request's delay (a second: ten frames of 0.1) the game over names the rival
        // as victor, once: the player's second quit changes nothing.
        [Fact]
        public void AQuitLeavesTheOtherTeamWhichWinsAfterTheRequestsDelay() => SessionSteps.InSession(StartRivals(), host =>
        {
            Entity<Sim> player = host.Slots.GetControlEntityByPlayerSlot(0);
            Entity<Sim> rival = host.Slots.GetControlEntityByPlayerSlot(1);
            var requests = new ConcurrentQueue<uint>();
            var victors = new ConcurrentQueue<(Entity<Sim> Victor, uint Frame)>();
            host.Controller.SimEventSystem.AddHandler<RequestGameOverEvent>(e => requests.Enqueue(host.Frames.LastProcessedSimFrame.Absolute));
            host.Controller.SimEventSystem.AddHandler<GameOverEvent>(e => victors.Enqueue((e.VictoriousEntity, host.Frames.LastProcessedSimFrame.Absolute)));

            Assert.True(host.Controller.ScheduleCommand(SimCommandFactory.CreatePlayerQuitCommand(player)));
            Assert.True(host.WaitUntil(() => victors.Count == 1, SessionSteps.Timeout));
            Assert.True(host.Controller.ScheduleCommand(SimCommandFactory.CreatePlayerQuitCommand(player)));
            SessionSteps.Steps(host, 15);

            Assert.Single(requests);
            Assert.Equal(rival, Assert.Single(victors).Victor);
            // The request's own frame counts the first tenth of a second of the delay.
            Assert.Equal(9u, victors.ToArray()[0].Frame - requests.ToArray()[0]);
        });

        // A swap request from slot 0's commander to slot 1's exchanges the two slots' control
        // entities.
        [Fact]
        public void ASwapRequestExchangesTheSlotsOfTheTwoCommanders() => SessionSteps.InSession(StartRivals(), host =>
        {
            Entity<Sim> player = host.Slots.GetControlEntityByPlayerSlot(0);
            Entity<Sim> rival = host.Slots.GetControlEntityByPlayerSlot(1);

            ((ICommandScheduler)host.Controller).RequestSwapCommander(player, rival);
            SessionSteps.Steps(host, 1);

            Assert.True(host.WaitUntil(() => host.Slots.GetControlEntityByPlayerSlot(0) == rival, SessionSteps.Timeout));
            Assert.Equal(player, host.Slots.GetControlEntityByPlayerSlot(1));
        });
    }
}

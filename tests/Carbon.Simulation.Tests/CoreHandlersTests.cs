using System;
using Carbon.Core;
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
    // (blueprint 20) is tagged "scouting" by its tags attributes and casts the tag-changing
    // abilities: "Raise Alert" at a unit runs the action "Raise alert" (sets the unit's alert
    // tag); "Alert Later" and "Stand Down" queue their actions on the scout's action collection
    // as they are cast (their stateful triggers), which runs them: "Raise alert after a second"
    // (a wait, then the raise) and "Stand down" (clears the tag, and waits for "Is alert" to hold
    // before it runs).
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

        // Read on the simulation thread once the next frame is processed.
        private static bool HoldsNext(ExampleHost host, Entity<Sim> subject, string requirement) => SessionSteps.Read(host, () => Holds(host, subject, requirement));

        // The caster casts the ability (at the target, if any) and it becomes the caster's order.
        private static void Cast(ExampleHost host, string ability, Entity<Sim> caster, params Entity<Sim>[] target)
        {
            SessionSteps.Cast(host, host.Database.GetObject<AbilityAttributes>(ability), new[] { caster }, Array.ConvertAll(target, Target<Sim>.Create), untilOrdered: true);
        }

        // The tag ids are assigned when the data loads, so the blueprint's tag is set and the other
        // is not until the action sets it; both are read back through tag requirements.
        [Fact]
        public void TagsSetThroughChangeTagsActionAreReadBackByATagRequirement() => SessionSteps.InSession(host =>
        {
            Entity<Sim> scout = Scout(host);
            bool alertBefore = HoldsNext(host, scout, "Is alert");
            bool scoutingBefore = HoldsNext(host, scout, "Is scouting");

            Cast(host, "Raise Alert", scout, scout);
            bool alertAfter = SessionSteps.StepUntil(host, () => Holds(host, scout, "Is alert"), 5);

            Assert.False(alertBefore);
            Assert.True(scoutingBefore);
            Assert.True(alertAfter);
            Assert.True(HoldsNext(host, scout, "Is scouting"));
        });

        // The raise follows a one-second wait in a sequence: the action collection runs the
        // sequence on with each frame's tick time (0.1 s), so the raise waits about ten frames;
        // then the collection is done and goes (its completion removes the component).
        [Fact]
        public void AnActionThatDependsOnAnotherWaitsForItThroughTheActionCollection() => SessionSteps.InSession(host =>
        {
            Entity<Sim> scout = Scout(host);
            uint queuedFrame = 0, alertFrame = 0;
            // The frames of the queueing and of the raise are taken on the simulation thread as they are posted.
            SessionSteps.Run(host, sim =>
            {
                sim.AddHandler<EnqueueActionEvent>(e => queuedFrame = queuedFrame == 0 && e.ExecutingEntity == scout ? sim.SimHead.Absolute : queuedFrame);
                sim.AddHandler<ApplyTagsModificationEvent>(e => alertFrame = e.Entity == scout && e.Operation == ModificationOperation.Add ? sim.SimHead.Absolute : alertFrame);
            });
            Cast(host, "Alert Later", scout);
            bool alertWhenQueued = true, runningWhenQueued = false;
            SessionSteps.RunUntil(host, sim =>
            {
                alertWhenQueued = Holds(host, scout, "Is alert");
                return runningWhenQueued = scout.TryGetComponent(out ActionCollectionComponent collection) && collection.Children.Count == 1;
            });
            bool alert = SessionSteps.StepUntil(host, () => Holds(host, scout, "Is alert"), 20);
            bool collectionAfter = SessionSteps.Read(host, () => scout.HasComponent<ActionCollectionComponent>());

            Assert.False(alertWhenQueued);
            Assert.True(runningWhenQueued);
            Assert.True(alert);
            // Ten frames of 0.1 s, the first the frame it was queued in.
            Assert.Equal(9u, alertFrame - queuedFrame);
            Assert.False(collectionAfter);
        });

        // "Stand down" asks to keep trying while its principal requirement fails: it waits in the
        // scout's collection without clearing anything, and once the raise has set the tag it runs
        // and clears it again (the later modification wins).
        [Fact]
        public void AnActionWhosePrincipalRequirementFailsWaitsUntilItHoldsWhenAskedTo() => SessionSteps.InSession(host =>
        {
            Entity<Sim> scout = Scout(host);
            Cast(host, "Stand Down", scout);
            SessionSteps.Steps(host, 3);
            int waitingThreads = SessionSteps.Read(host, () => scout.GetComponent<ActionCollectionComponent>().Children.Count);
            bool alertWhileWaiting = HoldsNext(host, scout, "Is alert");

            Cast(host, "Raise Alert", scout, scout);
            bool collectionGone = SessionSteps.StepUntil(host, () => !scout.HasComponent<ActionCollectionComponent>(), 10);

            Assert.Equal(1, waitingThreads);
            Assert.False(alertWhileWaiting);
            Assert.True(collectionGone);
            Assert.False(HoldsNext(host, scout, "Is alert"));
            Assert.Equal(ActionResult.Success, SessionSteps.Read(host, () => scout.GetComponent<AbilityCollectionComponent>().Abilities.Find(host.Database.GetObject<AbilityAttributes>("Raise Alert")).LastCastActionResult));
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

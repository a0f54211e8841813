using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // Buffs in a session of the example host over the shipped data: the scout is buffable (its
    // aggro range can be buffed) and casts "Boost Range" at a unit, whose action, the range
    // boost, adds 2 to the unit's range for a second.
    [Collection(ExampleHostCollection.Name)]
    public class BuffsTests
    {
        internal static Entity<Sim> Scout(Sim.Simulation sim)
        {
            foreach (Entity<Sim> entity in sim.EntitySystem.Query().HasAll<BuffableComponent<Sim>>())
            {
                if (entity.GetComponent<EntityInitializationComponent<Sim>>().Blueprint.Name == "Scout")
                {
                    return entity;
                }
            }
            return Entity<Sim>.None;
        }

        private static Real Range(Entity<Sim> entity) => entity.GetBuffedElement<AggroAttributes, Sim>().Range;

        // The caster casts "Boost Range" at the unit.
        private static void Boost(ExampleHost host, Entity<Sim> caster, Entity<Sim> unit) =>
            SessionSteps.Cast(host, host.Database.GetObject<AbilityAttributes>("Boost Range"), new[] { caster }, new[] { Target<Sim>.Create(unit) }, untilOrdered: true);

        // The unit's range on each of the next frames, a change only where it differs from the last.
        private static List<Real> RangeChanges(ExampleHost host, Entity<Sim> unit, int frames)
        {
            var ranges = new List<Real>();
            for (int i = 0; i < frames; ++i)
            {
                Real range = SessionSteps.Read(host, () => Range(unit));
                if (ranges.Count == 0 || ranges[ranges.Count - 1] != range)
                {
                    ranges.Add(range);
                }
            }
            return ranges;
        }

        // The scout's "Boost Range", as its last cast ended.
        private static ActionResult LastBoost(ExampleHost host, Entity<Sim> scout) =>
            scout.GetComponent<AbilityCollectionComponent>().Abilities.Find(host.Database.GetObject<AbilityAttributes>("Boost Range")).LastCastActionResult;

        [Fact]
        public void TheRangeBoostRaisesTheScoutsRangeWhileItLastsAndTheRangeReturnsWhenItEnds() => SessionSteps.InSession(host =>
        {
            Entity<Sim> scout = default;
            uint raised = 0, returned = 0;
            // The frames of the buff's requests are taken on the simulation thread as they are posted.
            SessionSteps.Run(host, sim =>
            {
                scout = Scout(sim);
                sim.AddHandler<ModifyBuffRequestEvent>(e =>
                {
                    if (e.EntityToBuff == scout && e.BuffModification == ModificationOperation.Add)
                    {
                        raised = sim.SimHead.Absolute;
                    }
                    else if (e.EntityToBuff == scout)
                    {
                        returned = sim.SimHead.Absolute;
                    }
                });
            });

            Boost(host, scout, scout);
            bool wasRaised = SessionSteps.StepUntil(host, () => Range(scout) == 10, 20);
            bool wasReturned = SessionSteps.StepUntil(host, () => Range(scout) == 8, 20);

            // The wait takes a second, ten frames of a tenth, the first in the frame of the raise;
            // the sequence then ends and undoes the buff.
            Assert.True(wasRaised);
            Assert.True(wasReturned);
            Assert.Equal(9u, returned - raised);
            Assert.Equal(ActionResult.Success, SessionSteps.Read(host, () => LastBoost(host, scout)));
        });

        // With the range buff among the scout's starting buffs, the scout starts with its range
        // raised.
        [Fact]
        public void TheScoutStartsWithItsStartingBuffApplied() => SessionSteps.InSession(SessionSteps.StartChangedSession(data =>
        {
            data.Single(node => node["id"] != null && (int)node["id"] == 5800)["StartingBuffs"] = new JsonArray(5801);
        }), host =>
        {
            Real range = 0;
            SessionSteps.Run(host, sim => range = Range(Scout(sim)), untilNextFrame: true);
            Assert.Equal((Real)10, range);
        });

        // The scout boosts itself and, frames later, a second scout boosts it too: the stacks add
        // up, and each one's end takes its own stack off.
        [Fact]
        public void ASecondStackAddsTheBuffAgainAndEachUndoTakesOneStackOff() => SessionSteps.InSession(host =>
        {
            Entity<Sim> scout = default, second = default;
            SessionSteps.Run(host, sim =>
            {
                scout = Scout(sim);
                second = SessionSteps.Make(sim, host.Controller.LocalSimCommander, "Scout", new Vector2(9, 8));
            }, untilNextFrame: true);

            Boost(host, scout, scout);
            SessionSteps.Steps(host, 1);
            Boost(host, second, scout);
            List<Real> ranges = RangeChanges(host, scout, 20);

            // Combine adds the buff's value once per stack: 8, then 10, then 12 (the first stack may
            // be on before the first read).
            Assert.Equal(new Real[] { 10, 12, 10, 8 }, ranges.SkipWhile(range => range == 8));
        });

        [Fact]
        public void AnEntityImmuneToAbilitiesOrWithoutBuffsIsNotBuffed() => SessionSteps.InSession(host =>
        {
            Entity<Sim> scout = default, warded = default, transport = default;
            SessionSteps.Run(host, sim =>
            {
                scout = Scout(sim);
                warded = SessionSteps.Make(sim, host.Controller.LocalSimCommander, "Warded scout", new Vector2(9, 8));
                transport = SessionSteps.Make(sim, host.Controller.LocalSimCommander, "Transport", new Vector2(8, 9));
                Assert.True(warded.Has<BuffableComponent<Sim>>());
            }, untilNextFrame: true);

            Boost(host, scout, warded);
            List<Real> ranges = RangeChanges(host, warded, 4);
            ActionResult wardedResult = SessionSteps.Read(host, () => LastBoost(host, scout));
            // A boost of the scout itself between, so that each result is its own cast's.
            Boost(host, scout, scout);
            SessionSteps.RunUntil(host, sim => SessionSteps.Orders(scout) == 0 && Range(scout) == 8);
            ActionResult ownResult = SessionSteps.Read(host, () => LastBoost(host, scout));
            Boost(host, scout, transport);
            SessionSteps.Steps(host, 3);

            Assert.Equal(new Real[] { 8 }, ranges);
            Assert.Equal(ActionResult.Failure, wardedResult);
            Assert.Equal(ActionResult.Success, ownResult);
            Assert.Equal(ActionResult.Failure, SessionSteps.Read(host, () => LastBoost(host, scout)));
        });
    }
}

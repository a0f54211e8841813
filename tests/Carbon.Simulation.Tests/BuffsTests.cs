using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // Buffs in a session of the example host: the scout is buffable (its aggro range can be
    // buffed); the data's range boost adds 2 to it for half a second. The actions run on an action
    // thread for the scout, one execution per session step, as the program runs actions.
    [Collection(ExampleHostCollection.Name)]
    public class BuffsTests
    {
        private static readonly Real kTick = (Real)0.1;

        // The services actions run with: the session's entity process (the one the program gives
        // its actions, which post their requests to it).
        internal static ActionDependencies Dependencies(Sim.Simulation sim)
        {
            var dependencies = (ActionDependencies)RuntimeHelpers.GetUninitializedObject(typeof(ActionDependencies));
            typeof(ActionDependencies).GetField(nameof(ActionDependencies.EntityProcess)).SetValue(dependencies, sim);
            return dependencies;
        }

        // One execution of the action for the principal, with a tick's time on the thread.
        internal static ActionResult Run(Sim.Simulation sim, ActionProviderBase provider, ActionStateContainer state, Entity<Sim> principal, ActionThread thread, Entity<Sim> accessory = default)
        {
            var context = new ActionContext { Principal = principal, EfficiencyScalar = Real.One, Accessory = accessory.IsValid ? Target<Sim>.Create(accessory) : Target<Sim>.None };
            thread.SetRemainingTickTime(kTick);
            return provider.Action.Execute(state, ref context, Dependencies(sim), thread);
        }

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

        [Fact]
        public void TheRangeBoostRaisesTheScoutsRangeWhileItLastsAndTheRangeReturnsWhenItEnds()
        {
            Entity<Sim> scout = default;
            ActionProviderBase boost = null;
            ActionStateContainer state = null;
            var thread = new ActionThread();
            var results = new System.Collections.Generic.List<ActionResult>();
            var ranges = new System.Collections.Generic.List<Real>();

            var steps = new System.Action<Sim.Simulation>[8];
            for (int i = 0; i < steps.Length; ++i)
            {
                steps[i] = sim =>
                {
                    if (boost == null)
                    {
                        scout = Scout(sim);
                        boost = sim.AttributeDB.GetObject<ActionProviderBase>("Range boost");
                        state = boost.Action.GetStateContainer();
                    }
                    ranges.Add(Range(scout));
                    if (!results.Contains(ActionResult.Success))
                    {
                        results.Add(Run(sim, boost, state, scout, thread));
                    }
                };
            }
            SessionSteps.RunSteps(1, steps);

            // The wait takes half a second, five ticks of a tenth; the buff shows from the frame it
            // was requested in until the frame the sequence ends and undoes it.
            Assert.Equal(new[] { ActionResult.Executing, ActionResult.Executing, ActionResult.Executing, ActionResult.Executing, ActionResult.Success }, results);
            Assert.Equal(new Real[] { 8, 10, 10, 10, 10, 8, 8, 8 }, ranges);
        }

        [Fact]
        public void ASecondStackAddsTheBuffAgainAndEachUndoTakesOneStackOff()
        {
            Entity<Sim> scout = default;
            ActionProviderBase raise = null;
            ActionStateContainer first = null, second = null;
            var results = new System.Collections.Generic.List<ActionResult>();
            var ranges = new System.Collections.Generic.List<Real>();

            SessionSteps.RunSteps(1,
                sim =>
                {
                    scout = Scout(sim);
                    raise = sim.AttributeDB.GetObject<ActionProviderBase>("Raise scout range");
                    first = raise.Action.GetStateContainer();
                    results.Add(Run(sim, raise, first, scout, new ActionThread()));
                },
                sim =>
                {
                    ranges.Add(Range(scout));
                    second = raise.Action.GetStateContainer();
                    results.Add(Run(sim, raise, second, scout, new ActionThread()));
                },
                sim =>
                {
                    ranges.Add(Range(scout));
                    Assert.True(ActionHelper.TryUndo(raise.Action, first));
                },
                sim =>
                {
                    ranges.Add(Range(scout));
                    Assert.True(BuffableHelper.IsActiveBuffed(scout, sim.AttributeDB.GetObject<BuffAttributes>("Scout range buff")));
                    Assert.True(ActionHelper.TryUndo(raise.Action, second));
                },
                sim =>
                {
                    ranges.Add(Range(scout));
                    Assert.False(BuffableHelper.IsActiveBuffed(scout, sim.AttributeDB.GetObject<BuffAttributes>("Scout range buff")));
                });

            // Combine adds the buff's value once per stack: 8, then 10, then 12.
            Assert.Equal(new[] { ActionResult.Success, ActionResult.Success }, results);
            Assert.Equal(new Real[] { 10, 12, 10, 8 }, ranges);
        }

        [Fact]
        public void AnEntityImmuneToAbilitiesOrWithoutBuffsIsNotBuffed()
        {
            Entity<Sim> warded = default;
            Entity<Sim> commander = default;
            var results = new System.Collections.Generic.List<ActionResult>();
            Real range = 0;

            SessionSteps.InSession(host =>
            {
                commander = host.Controller.LocalSimCommander;
                SessionSteps.Run(host, sim =>
                {
                    var raise = sim.AttributeDB.GetObject<ActionProviderBase>("Raise scout range");
                    warded = SessionSteps.Make(sim, commander, "Warded scout", new Vector2(4, 4));
                    Assert.True(warded.Has<BuffableComponent<Sim>>());
                    results.Add(Run(sim, raise, raise.Action.GetStateContainer(), warded, new ActionThread()));
                    results.Add(Run(sim, raise, raise.Action.GetStateContainer(), commander, new ActionThread()));
                }, untilNextFrame: true);
                SessionSteps.Run(host, sim => range = Range(warded), untilNextFrame: true);
            });

            Assert.Equal(new[] { ActionResult.Failure, ActionResult.Failure }, results);
            Assert.Equal((Real)8, range);
        }
    }
}

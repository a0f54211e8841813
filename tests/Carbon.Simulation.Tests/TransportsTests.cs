using System;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // Transports in a session of the example host: the data's transport has one garrison slot and
    // the scout takes one. Load and unload orders are actions run for the transport (their
    // principal) with a unit as accessory, one execution per session step, as the program runs
    // actions.
    [Collection(ExampleHostCollection.Name)]
    public class TransportsTests
    {
        private static int SlotsTaken(Entity<Sim> transport) => HostHelper<Sim, HostComponent>.GetHostSlotsTaken(transport.GetComponent<HostComponent>());

        private static ActionResult Order(Sim.Simulation sim, string order, Entity<Sim> transport, Entity<Sim> unit)
        {
            var provider = sim.AttributeDB.GetObject<ActionProviderBase>(order);
            return BuffsTests.Run(sim, provider, provider.Action.GetStateContainer(), transport, new ActionThread(), unit);
        }

        // A session whose scout has been ordered into a transport standing east of it; the steps
        // run on the frames after.
        private static void WithLoadedScout(Action<Sim.Simulation, Entity<Sim>, Entity<Sim>, Entity<Sim>>[] steps)
        {
            SessionSteps.InSession(host =>
            {
                Entity<Sim> commander = host.Controller.LocalSimCommander;
                Entity<Sim> scout = default, transport = default;
                SessionSteps.Run(host, sim =>
                {
                    scout = BuffsTests.Scout(sim);
                    transport = SessionSteps.Make(sim, commander, "Transport", new Vector2(12, 8));
                    Assert.Equal(0, SlotsTaken(transport));
                    Assert.Equal(ActionResult.Success, Order(sim, "Load into transport", transport, scout));
                }, untilNextFrame: true);
                foreach (var step in steps)
                {
                    SessionSteps.Run(host, sim => step(sim, commander, scout, transport), untilNextFrame: true);
                }
            });
        }

        [Fact]
        public void ALoadOrderPutsTheUnitIntoTheTransportOffTheMap()
        {
            bool onMap = true, aboard = false;
            int slots = -1;
            WithLoadedScout(new Action<Sim.Simulation, Entity<Sim>, Entity<Sim>, Entity<Sim>>[]
            {
                (sim, commander, scout, transport) =>
                {
                    onMap = scout.Has<Position3DModel>();
                    aboard = scout.TryGetComponent(out OccupantComponent<Sim> occupant) && occupant.Host == transport;
                    slots = SlotsTaken(transport);
                },
            });

            Assert.False(onMap);
            Assert.True(aboard);
            Assert.Equal(1, slots);
        }

        [Fact]
        public void AnUnloadOrderPutsTheUnitBackOnTheMapBesideTheTransport()
        {
            ActionResult unload = ActionResult.Ready;
            bool aboard = true;
            int slots = -1;
            Vector3 at = default;
            WithLoadedScout(new Action<Sim.Simulation, Entity<Sim>, Entity<Sim>, Entity<Sim>>[]
            {
                (sim, commander, scout, transport) => unload = Order(sim, "Unload from transport", transport, scout),
                (sim, commander, scout, transport) =>
                {
                    aboard = scout.Has<OccupantComponent<Sim>>();
                    slots = SlotsTaken(transport);
                    at = scout.Get<Position3DModel>().Position;
                },
            });

            Assert.Equal(ActionResult.Success, unload);
            Assert.False(aboard);
            Assert.Equal(0, slots);
            // One cell east of the transport at (12, 8).
            Assert.Equal(new Vector3(new Vector2(13, 8), 0), at);
        }

        [Fact]
        public void AFullTransportRefusesTheNextUnit()
        {
            Entity<Sim> second = default;
            bool onMap = false, aboard = true;
            int slots = -1;
            WithLoadedScout(new Action<Sim.Simulation, Entity<Sim>, Entity<Sim>, Entity<Sim>>[]
            {
                (sim, commander, scout, transport) =>
                {
                    second = SessionSteps.Make(sim, commander, "Scout", new Vector2(6, 8));
                    Order(sim, "Load into transport", transport, second);
                },
                (sim, commander, scout, transport) =>
                {
                    onMap = second.Has<Position3DModel>();
                    aboard = second.Has<OccupantComponent<Sim>>();
                    slots = SlotsTaken(transport);
                },
            });

            Assert.True(onMap);
            Assert.False(aboard);
            Assert.Equal(1, slots);
        }

        [Fact]
        public void UnloadingAUnitNotAboardOrTwiceLeavesTheTransportAsItIs()
        {
            int slots = -1, slotsAfterTwice = -1;
            Vector3 at = default;
            WithLoadedScout(new Action<Sim.Simulation, Entity<Sim>, Entity<Sim>, Entity<Sim>>[]
            {
                (sim, commander, scout, transport) =>
                {
                    Entity<Sim> outside = SessionSteps.Make(sim, commander, "Scout", new Vector2(6, 8));
                    Order(sim, "Unload from transport", transport, outside);
                },
                (sim, commander, scout, transport) =>
                {
                    slots = SlotsTaken(transport);
                    Order(sim, "Unload from transport", transport, scout);
                    Order(sim, "Unload from transport", transport, scout);
                },
                (sim, commander, scout, transport) =>
                {
                    slotsAfterTwice = SlotsTaken(transport);
                    at = scout.Get<Position3DModel>().Position;
                },
            });

            Assert.Equal(1, slots);
            Assert.Equal(0, slotsAfterTwice);
            Assert.Equal(new Vector3(new Vector2(13, 8), 0), at);
        }
    }
}

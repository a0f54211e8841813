using System;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // Transports in a session of the example host over the shipped data: the transport has room
    // for two and the scout takes one; the transport's "Load" and "Unload" abilities, cast at a
    // unit, run the load and unload actions for the transport with the unit as accessory.
    [Collection(ExampleHostCollection.Name)]
    public class TransportsTests
    {
        private static int SlotsTaken(Entity<Sim> transport) => HostHelper<Sim, HostComponent>.GetHostSlotsTaken(transport.GetComponent<HostComponent>());

        private static bool Aboard(Entity<Sim> unit, Entity<Sim> transport) => unit.TryGetComponent(out OccupantComponent<Sim> occupant) && occupant.Host == transport;

        // The transport casts the order at the unit; the frames run until its orders are done.
        private static void Order(ExampleHost host, string order, Entity<Sim> transport, Entity<Sim> unit)
        {
            SessionSteps.Cast(host, host.Database.GetObject<AbilityAttributes>(order), new[] { transport }, new[] { Target<Sim>.Create(unit) }, untilOrdered: true);
            Assert.True(SessionSteps.StepUntil(host, () => SessionSteps.Orders(transport) == 0, 10));
        }

        // A session whose scout has been loaded into a transport standing east of it; the test
        // goes on with the host, the commander, the scout and the transport.
        private static void WithLoadedScout(Action<ExampleHost, Entity<Sim>, Entity<Sim>, Entity<Sim>> test)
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
                }, untilNextFrame: true);
                Order(host, "Load", transport, scout);
                test(host, commander, scout, transport);
            });
        }

        // A unit of the commander west of the transport, made in a step.
        private static Entity<Sim> AnotherScout(ExampleHost host, Entity<Sim> commander, int x)
        {
            Entity<Sim> scout = default;
            SessionSteps.Run(host, sim => scout = SessionSteps.Make(sim, commander, "Scout", new Vector2(x, 8)), untilNextFrame: true);
            return scout;
        }

        [Fact]
        public void ALoadOrderPutsTheUnitIntoTheTransportOffTheMap() => WithLoadedScout((host, commander, scout, transport) =>
        {
            Assert.False(SessionSteps.Read(host, () => scout.Has<Position3DModel>()));
            Assert.True(SessionSteps.Read(host, () => Aboard(scout, transport)));
            Assert.Equal(1, SessionSteps.Read(host, () => SlotsTaken(transport)));
        });

        [Fact]
        public void AnUnloadOrderPutsTheUnitBackOnTheMapBesideTheTransport() => WithLoadedScout((host, commander, scout, transport) =>
        {
            Order(host, "Unload", transport, scout);

            Assert.False(SessionSteps.Read(host, () => scout.Has<OccupantComponent<Sim>>()));
            Assert.Equal(0, SessionSteps.Read(host, () => SlotsTaken(transport)));
            // One cell east of the transport at (12, 8).
            Assert.Equal(new Vector3(new Vector2(13, 8), 0), SessionSteps.Read(host, () => scout.Get<Position3DModel>().Position));
        });

        // The transport takes a second scout and is full: a third stays on the map.
        [Fact]
        public void AFullTransportRefusesTheNextUnit() => WithLoadedScout((host, commander, scout, transport) =>
        {
            Entity<Sim> second = AnotherScout(host, commander, 6);
            Entity<Sim> third = AnotherScout(host, commander, 5);
            Order(host, "Load", transport, second);
            Order(host, "Load", transport, third);

            Assert.True(SessionSteps.Read(host, () => Aboard(second, transport)));
            Assert.True(SessionSteps.Read(host, () => third.Has<Position3DModel>()));
            Assert.False(SessionSteps.Read(host, () => third.Has<OccupantComponent<Sim>>()));
            Assert.Equal(2, SessionSteps.Read(host, () => SlotsTaken(transport)));
        });

        [Fact]
        public void UnloadingAUnitNotAboardOrTwiceLeavesTheTransportAsItIs() => WithLoadedScout((host, commander, scout, transport) =>
        {
            Order(host, "Unload", transport, AnotherScout(host, commander, 6));
            int slots = SessionSteps.Read(host, () => SlotsTaken(transport));
            Order(host, "Unload", transport, scout);
            Order(host, "Unload", transport, scout);

            Assert.Equal(1, slots);
            Assert.Equal(0, SessionSteps.Read(host, () => SlotsTaken(transport)));
            Assert.Equal(new Vector3(new Vector2(13, 8), 0), SessionSteps.Read(host, () => scout.Get<Position3DModel>().Position));
        });
    }
}

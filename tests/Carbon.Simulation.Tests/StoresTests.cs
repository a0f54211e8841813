/*
 * Inside a running session, a probe command builds a gold loadout (start 25, maximum 100),
 * initializes a new unit from it with StoreInitializer, and records the starting amount. It then
 * queues a removal of 10 and runs the session's own StoreProcessor for one step. After the session
 * ends, the test checks 25 before the removal and 15 after it.
 */
using System;
using System.Reflection;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Commands;
using Carbon.Simulation.Data;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // StoreProcessor with the StoreInitializer, constructed and driven on the simulation thread of
    // a running session.
    [Collection(ExampleHostCollection.Name)]
    public class StoresTests
    {
        // A unit whose blueprint carries an inventory loadout of gold (start 25, maximum 100) is
        // initialized, then 10 gold is removed through its transaction queue and a step runs.
        private sealed class StoreProbe : ProbeCommand
        {
            /// <summary>
            /// Both amounts are written during the probe's Run and asserted only after the session
            /// has ended.
            /// </summary>
            public Real StartingAmount;
            public Real AmountAfterRemove;

            protected override void Run(Sim.Simulation sim)
            {
                // The display name only labels this inventory; the same object keys the loadout,
                // the transaction and both lookups.
                var gold = new InventoryAttributes { DisplayName = "s1-gold" };
                var loadout = new InventoryLoadoutAttributes { Inventories = new InventoryCapacityCollection() };
                loadout.Inventories.Add(new InventoryCapacityAttributes
                {
                    Inventory = Reference.CreateEntityReference(gold),
                    StartingAmount = 25,
                    Maximum = 100,
                    CapacityHardCap = 100,
                });

                // The session's own StoreProcessor applies the queued transaction.
                var joined = (Collection<Processor<Sim, SimCreationPayload>>)typeof(Sim.Simulation)
                    .GetField("mProcessors", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sim);
                // The loop keeps the last StoreProcessor in the simulation's private processor
                // list, which was read by reflection above.
                StoreProcessor processor = null;
                for (int i = 0; i < joined.Count; ++i)
                {
                    processor = joined[i] as StoreProcessor ?? processor;
                }

                Entity<Sim> unit = sim.MakeEntity("s1-unit");
                // CreateInitializer returns a delegate, which is invoked here with the unit, the
                // loadout and null as its third argument.
                StoreInitializer<Sim>.CreateInitializer(sim)(unit, loadout, null);
                StartingAmount = StoreHelper<Sim>.GetInventoryForEntity(unit, gold).CurrentAmount;

                // The removal is only queued, so the amount does not change until the processor
                // runs.
                StoreHelper<Sim>.AddTransactionToInventory(unit, new Transaction<Sim>(gold, 10, TransactionOperator.Remove));
                // One step applies the queued transaction: 25 - 10 = 15.
                processor.Process(sim, new NoRecord());
                AmountAfterRemove = StoreHelper<Sim>.GetInventoryForEntity(unit, gold).CurrentAmount;
            }
        }

        [Fact]
        public void LoadoutInventoriesStartWithTheirAmountsAndQueuedTransactionsApply()
        {
            var probe = new StoreProbe();
            SessionSteps.InSession(host =>
            {
                SessionSteps.Run(host, probe);
            });

            Assert.Equal((Real)25, probe.StartingAmount);
            Assert.Equal((Real)15, probe.AmountAfterRemove);
        }
    }
}

/*
 * Drives TrickleProcessor by hand over a BareEntityProcess, with a frame controller fixed at ten
 * ticks per second. A mine entity gets a store whose transaction manager routes the gold inventory
 * to a queue the test owns. TrickleInitializer then attaches one trickle that adds 5 gold to the
 * caster every interval. Counting the queued transactions after each Process call shows when the
 * trickle fires.
 */
using System.Collections.Generic;
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    public class TricklesTests
    {
        /// <summary>
        /// Both frame numbers are always default; TicksPerSecond of 10 makes each step a tenth of a
        /// second.
        /// </summary>
        private sealed class Frames : IFrameController
        {
            public SimFrameNumber CurrentSimFrame => default;
            public SimFrameNumber LastProcessedSimFrame => default;
            public Real TicksPerSecond => 10;
        }

        [Fact]
        public void TrickleQueuesItsAmountOnTheFirstStepAndThenOncePerInterval()
        {
            var process = new BareEntityProcess();
            ((IUse<PoolConfigProvider>)process).Bind(new PoolConfigProvider());
            process.SetUp();
            var processor = new TrickleProcessor();
            try
            {
                ((IUse<IFrameController>)processor).Bind(new Frames());
                ((IUse<ScopeBasedProfiler<SimProfilerCategory>>)processor).Bind(new ScopeBasedProfiler<SimProfilerCategory>());
                processor.OnInitialize(process);

                var gold = new InventoryAttributes();
                Entity<Sim> mine = process.EntitySystem.CreateEntity("mine");
                var queue = new TransactionQueue<Sim>();
                mine.AddComponent(new Store<Sim>()).TransactionManager.AddTransactionQueue(gold, queue);

                var trickles = new TrickleAttributesCollection
                {
                    TrickleEntries = new List<TrickleAttributes>
                    {
                        new TrickleAttributes { IntervalLength = 1, Amount = 5, InventoryType = gold.CreateEntityReference(), Operator = TransactionOperator.Add, TargetType = TrickleTargetType.Caster },
                    },
                };
                // CreateInitializer returns a delegate, which is called here with the entity, the
                // trickle collection and a null third argument.
                TrickleInitializer.CreateInitializer(process)(mine, trickles, null);

                // The first Process call is expected to queue the trickle at once, before any
                // interval has passed.
                processor.Process(process, null);
                Transaction<Sim> first = Assert.Single(queue.Transactions);
                Assert.Equal((Real)5, first.Amount);
                Assert.Equal(TransactionOperator.Add, first.Operator);
                Assert.Equal(mine, first.SourceEntity);

                // Ten steps of a tenth of a second make one interval: one more trickle, not before.
                for (int step = 0; step < 9; step++)
                {
                    processor.Process(process, null);
                }
                Assert.Single(queue.Transactions);
                // This is the eleventh Process call in all: ten steps after the first trickle make
                // 10 × 0.1 = 1 second, equal to IntervalLength, so the second transaction appears
                // here and not on the nine calls before.
                processor.Process(process, null);
                Assert.Equal(2, queue.Transactions.Count);
            }
            finally
            {
                processor.OnShutdown(process);
                process.TearDown();
            }
        }
    }
}

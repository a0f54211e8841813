/*
 * Drives HitProcessor by hand over a BareEntityProcess, with the inventory manager pool
 * initialized around it. The game attributes name one vitals entry that tracks a health inventory,
 * and the target's store holds that inventory at 100 of 100. Two WeaponHitEvents from one shooter
 * and weapon are posted before a single Process call. The test checks the health lost, the single
 * HitEvent payload collected by a handler, and that a second Process call with nothing posted
 * changes neither. Pool shutdown and TearDown run in finally, after OnShutdown.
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
    public class WeaponHitsTests
    {
        [Fact]
        public void WeaponHitsOfAFrameDamageTheTargetEachAndReachTheHostAsOneHitEvent()
        {
            var process = new BareEntityProcess();
            ((IUse<PoolConfigProvider>)process).Bind(new PoolConfigProvider());
            process.SetUp();
            // Initialized before the processor and shut down in finally only after OnShutdown, so
            // the pool is in place for the whole time the processor is.
            InventoryManager<Sim>.InitializePool();
            var processor = new HitProcessor();
            try
            {
                var health = new InventoryAttributes();
                var gameAttributes = new GameAttributes
                {
                    VitalAttributes = new[] { new VitalsAttributes { TrackingInventory = health.CreateEntityReference() }.CreateEntityReference() },
                };
                ((IUse<GameAttributes>)processor).Bind(gameAttributes);
                ((IUse<ScopeBasedProfiler<SimProfilerCategory>>)processor).Bind(new ScopeBasedProfiler<SimProfilerCategory>());
                processor.OnInitialize(process);

                EntitySystem<Sim> entities = process.EntitySystem;
                Entity<Sim> shooter = entities.CreateEntity("shooter");
                Entity<Sim> weapon = entities.CreateEntity("weapon");
                Entity<Sim> target = entities.CreateEntity("target");
                var store = target.AddComponent(new Store<Sim>());
                store.InventoryManager.AddInventory(new InventoryCapacityAttributes { Inventory = health.CreateEntityReference(), Maximum = 100, CapacityHardCap = 100 });
                store.InventoryManager.GetInventory(health).SetCurrentAmount(100);

                var hits = new List<HitEvent.EventPayload>();
                process.AddHandler<HitEvent>(e => hits.AddRange(e.Payloads));

                // Two bullets of one burst: same shooter, target and weapon in one frame.
                var rifle = new WeaponAttributes { Amount = 15, Operator = VitalsOperator.Damage };
                for (int i = 0; i < 2; i++)
                {
                    process.Post(WeaponHitEvent.GetEvent(Target<Sim>.Create(target), Vector3.Zero, Vector3.Zero, rifle, weapon, shooter));
                }
                processor.Process(process, null);

                // 100 − 15 − 15 = 70: each posted hit is applied on its own, even though both
                // share shooter, target and weapon.
                Assert.Equal((Real)70, store.InventoryManager.GetInventory(health).CurrentAmount);
                HitEvent.EventPayload hit = Assert.Single(hits);
                Assert.Equal(shooter, hit.Source);
                Assert.Equal(HitEvent.HitType.Damage, hit.HitType);

                // The next frame starts empty: no record is applied twice.
                processor.Process(process, null);
                Assert.Equal((Real)70, store.InventoryManager.GetInventory(health).CurrentAmount);
                Assert.Single(hits);
            }
            finally
            {
                processor.OnShutdown(process);
                InventoryManager<Sim>.ShutdownPool();
                process.TearDown();
            }
        }
    }
}

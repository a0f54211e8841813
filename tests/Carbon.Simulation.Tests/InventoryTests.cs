/*
 * Tests InventoryManager and Inventory. The manager looks inventories up by their
 * InventoryAttributes and reuses released inventories from a static pool, which is set up and shut
 * down around the test. A single inventory caps additions at its maximum unless it has unlimited
 * capacity, in which case the active cap is the hard cap. Removal stops at empty, and both calls
 * return the amount actually changed. The Capacity helper builds the capacity attributes that
 * every inventory is reserved with.
 */
using Carbon.Attributes;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation;
using Carbon.Simulation.Data;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    public class InventoryTests
    {
        [Fact]
        public void InventoryManagerLooksInventoriesUpByResourceAndReusesReleasedOnes()
        {
            var gold = new InventoryAttributes();
            var wood = new InventoryAttributes();
            // The static pool must exist before AddInventory or ReserveInventory, and it is shut
            // down in finally.
            InventoryManager<Sim>.InitializePool();
            try
            {
                var manager = new InventoryManager<Sim>();
                manager.AddInventory(Capacity(gold, 100, 500, unlimited: false));
                manager.AddInventory(Capacity(wood, 10, 20, unlimited: true));

                Inventory goldInventory = manager.GetInventory(gold);
                // The inventory refers back to the attributes it was looked up by.
                Assert.Same(gold, goldInventory.Attributes.Inventory.Value);
                Assert.True(manager.GetInventory(wood).HasUnlimitedCapacity);
                Assert.True(manager.RemoveInventory(gold));
                // After removal, lookup gives null and ContainsInventory false.
                Assert.Null(manager.GetInventory(gold));
                Assert.False(manager.ContainsInventory(gold));

                InventoryManager<Sim>.ReleaseInventory(goldInventory);
                // The released gold inventory is handed out again, now reserved with wood's
                // capacity.
                Assert.Same(goldInventory, InventoryManager<Sim>.ReserveInventory(Capacity(wood, 1, 1, unlimited: false)));
            }
            finally
            {
                InventoryManager<Sim>.ShutdownPool();
            }
        }

        [Fact]
        public void InventoryClampsToItsMaximumUnlessUnlimitedAndReportsTheChangeMade()
        {
            var bounded = new Inventory();
            bounded.OnReserve(Capacity(new InventoryAttributes(), 100, 500, unlimited: false));
            // Bounded: the active cap is the maximum, 100, not the hard cap of 500.
            Assert.Equal((Real)100, bounded.ActiveCap);
            Assert.False(bounded.ActiveCapReachedAbsolute);
            // Adding 130 to an empty inventory with a cap of 100 adds only 100, and returns 100.
            Assert.Equal((Real)100, bounded.AddAmount(130));
            Assert.Equal((Real)100, bounded.CurrentAmount);
            // Asking for 150 with 100 held removes 100, and the inventory is left empty.
            Assert.Equal((Real)100, bounded.RemoveAmount(150));
            Assert.True(bounded.IsEmpty);

            var unlimited = new Inventory();
            unlimited.OnReserve(Capacity(new InventoryAttributes(), 100, 500, unlimited: true));
            // Unlimited: the active cap is the hard cap, 500.
            Assert.Equal((Real)500, unlimited.ActiveCap);
            // Adding 700 adds all 700, even though that is above the 500 cap.
            Assert.Equal((Real)700, unlimited.AddAmount(700));
        }

        // Removing more than is held from an unlimited inventory stops at the minimum and reports
        // what was held.
        [Fact]
        public void AnUnlimitedInventoryDoesNotGoBelowItsMinimum()
        {
            var unlimited = new Inventory();
            unlimited.OnReserve(Capacity(new InventoryAttributes(), 100, 500, unlimited: true));
            unlimited.AddAmount(30);
            // 30 held, 50 asked: 30 is removed and returned, leaving zero.
            Assert.Equal((Real)30, unlimited.RemoveAmount(50));
            Assert.Equal(Real.Zero, unlimited.CurrentAmount);
        }

        /// <summary>
        /// Builds capacity attributes whose inventory reference points at the given attributes.
        /// </summary>
        private static InventoryCapacityAttributes Capacity(InventoryAttributes inventory, int maximum, int hardCap, bool unlimited)
        {
            return new InventoryCapacityAttributes
            {
                Inventory = inventory.CreateEntityReference(),
                Maximum = maximum,
                CapacityHardCap = hardCap,
                HasUnlimitedCapacity = unlimited,
            };
        }
    }
}

/*
 * Defines upkeep in three types. UpkeepCost pairs an inventory cost with the interval at which it
 * is paid, and UpkeepCostCollection keys those costs by the inventory they draw on.
 * UpkeepCostTimer is an immutable record of the time since the last payment and the payments due
 * this tick.
 */
using Carbon.Attributes;
using Carbon.Core.Collections;
using Carbon.Core;
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation.Data
{
    public class UpkeepCost
    {
        private InventoryCost m_cost;
        private Real m_interval;

        [PropertyMetadataAttribute(true, "Inventory Cost", "Upkeep Cost", 
            "The actual inventory cost associated with this upkeep cost.")]
        public InventoryCost Cost
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_cost;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                m_cost = value;
            }
        }

        /// <summary>
        /// The zero minimum is attribute metadata only; the setter stores any Real.
        /// </summary>
        [ValueRangeAttribute(MinValue = 0)]
        [PropertyMetadataAttribute(true, "Interval", "Upkeep Cost", 
            "The interval at which the cost has to be payed")]
        public Real Interval
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_interval;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                m_interval = value;
            }
        }
    }

    public struct UpkeepCostTimer
    {
        /// <summary>
        /// Zero elapsed time and zero payments due; because the fields are readonly, a new timer
        /// must be built to record any change.
        /// </summary>
        public static readonly UpkeepCostTimer Default = new UpkeepCostTimer(Real.Zero, 0);

        public readonly Real TimeSinceLastPayment;
        public readonly int PaymentsToBeMadeThisTick;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UpkeepCostTimer(Real timeSinceLastPayment, int paymentsToBeMadeThisTick)
        {
            TimeSinceLastPayment = timeSinceLastPayment;
            PaymentsToBeMadeThisTick = paymentsToBeMadeThisTick;
        }
    }

    public class UpkeepCostCollection : KeyedCollection<InventoryAttributes, UpkeepCost>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override InventoryAttributes GetKeyForItem(UpkeepCost item)
        {
            // The key is read from the cost's inventory each time, so two upkeep costs on the same
            // inventory produce the same key.
            return item.Cost.Inventory;
        }
    }
}

using System;

namespace Carbon.Simulation
{
    /// <summary>
    /// Filter flags that can be used to refine a selection of AbilityOrders. Used in multi-selection scenarios to display UI
    /// based on the result of an AbilityOrder.
    /// </summary>
    [Flags]
    public enum AbilityOrderStatusFilter
    {
        /// <summary>
        /// Flags combine, so Active | Queued selects orders in either state, and None selects
        /// nothing.
        /// </summary>
        None = 0,
        Active = 1 << 0,
        Queued = 1 << 1,
    }
}

/*
 * Result flags of an inventory cost check: zero is success, and each failure sets its own bit, so
 * several failures can combine.
 */
using System;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    [Flags]
    public enum InventoryCostRequirementsCheckResult
    {
        Success                         = 0,
        Fail_NotEnoughResource          = 1,
        Fail_NotEnoughPrimaryResource   = 1 << 1,
        Fail_NotEnoughSecondaryResource = 1 << 2,
        Fail_NotEnoughTertiaryResource  = 1 << 3,
        Fail_NotEnoughQuaternaryResource  = 1 << 4,
        Fail_NotEnoughPlayerPopulation  = 1 << 5,
        Fail_NotEnoughVitals            = 1 << 6,

        /// <summary>
        /// Fail_Unhandled uses the sign bit, apart from every other flag.
        /// </summary>
        Fail_Unhandled                  = Int32.MinValue
    }
}

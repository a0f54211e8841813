/*
 * Unit of a transaction amount: a flat number, or a percentage of the current or maximum value.
 */
using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Map.Anchors;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public enum TransactionUnit
    {
        Flat                = 0,
        PercentageOfCurrent = 1,
        PercentageOfMaximum = 2
    }
}

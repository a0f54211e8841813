using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation
{
    public enum TransactionOperator
    {
        None = 0,
        Add = 1,
        Remove = 2,
        /// <summary>
        /// Another name for Add, used where an amount is appended to an inventory.
        /// </summary>
        Append = Add,
        Set = 3
    }
}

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
        Remove = 2
    }
}

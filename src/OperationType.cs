/*
 * The comparison operator a check applies between two values.
 */
namespace Carbon.Simulation
{
    public enum OperationType
    {
        EqualTo,
        GreaterThan,
        LessThan,
        GreaterThanOrEqualTo,
        LessThanOrEqualTo,
        NotEqualTo
    }
}

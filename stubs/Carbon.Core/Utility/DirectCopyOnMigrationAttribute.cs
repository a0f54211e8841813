// Stands in for the absent engine: marks a data member that data migration copies as is; and an assert helper.
using System;

namespace Carbon.Core.Utility
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class DirectCopyOnMigrationAttribute : Attribute
    {
    }

    public static class AssertUtility
    {
        public static void Assert(bool condition, string message = null)
        {
            if (!condition)
            {
                throw new CarbonException(message ?? "Assertion failed.");
            }
        }
    }
}

using System.Reflection;
using HCore = Carbon.Core;
using System.Runtime.CompilerServices;

using Carbon.Core;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// Defines a category of type that can be migrated. While the interface method is generic,
    ///     we cast it to `object` strictly due to performance concerns.
    /// </summary>
    public static class ReferenceMigrator
    {
        public static MethodInfo kCopyMethod;
        public static MethodInfo kMigrateMethod;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object Copy(object source, bool migrate, ObjectMigrationCharacteristics migrationCharacteristics)
        {
            // Copying references always returns null.
            Assert.Local(false, "This wasn't done yet, as it's (a) complicated, and, (b) rarely used.");

            return null;
        }


        /// <summary>
        /// Migrating references does nothing, so the destination is left as it was.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void MigrateData(object source, object destination,
                                       ObjectMigrationCharacteristics migrationCharacteristics)
        {
        }
    }
}

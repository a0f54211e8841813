/*
 * Declares the migrator slot for array types, which MigrationHelper selects whenever a type
 * reports IsArray. Copy first asserts that the target type is object[] or string[]. It then bails
 * and returns null. MigrateData raises an assertion failure and copies nothing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;

using HCore = Carbon.Core;

namespace Carbon.Simulation
{
    /// <summary>
    /// Defines a category of type that can be migrated. While the interface method is generic,
    /// we cast it to `object` strictly due to performance concerns.
    /// </summary>
    public static class ArrayMigrator
    {
        /// <summary>
        /// These public static method handles are not assigned in this class. MigrationHelper hands
        /// them out as the copy and migrate methods for array types.
        /// </summary>
        public static MethodInfo kCopyMethod;
        public static MethodInfo kMigrateMethod;

        private const int kEstimatedDuplicationClasses = 10 * 10;
        private static readonly Dictionary<Type, MigrationDelegate> mMigrationDelegateRegistry =
            new Dictionary<Type, MigrationDelegate>(kEstimatedDuplicationClasses);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object Copy(object source, bool migrate,
                                  ObjectMigrationCharacteristics migrationCharacteristics)
        {
            // Only object[] and string[] pass this check. Any other array type, such as int[],
            // triggers the local assertion with that type's name.
            Assert.Local(migrationCharacteristics.ObjectType == typeof(object[]) ||
                         migrationCharacteristics.ObjectType == typeof(string[]),
                    "Attempted to apply {0} to non-array ({1}).", nameof(ArrayMigrator),
                    migrationCharacteristics.ObjectType);
            // Bail stops the copy here. When Bail returns, the caller receives null rather than a
            // new array.
            Assert.Bail("Arrays are currently unsupported");
            return null;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void MigrateData(object source, object destination,
                                       ObjectMigrationCharacteristics migrationCharacteristics)
        {
            Assert.Fail("Arrays are currently unsupported");
        }
    }
}

/*
 * Chooses the copy and migrate method pair for a type. Checks run in a fixed order: array,
 * IList<>, EntityRef, Type, configuration data or delegate interface, and finally the type's own
 * public Copy and MigrateData.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Delegates;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    public static class MigrationHelper
    {
        /// <summary>
        /// Holds the reflected FieldInfo of ObjectMigrationCharacteristics.IsCDB, resolved once
        /// when the class initializes.
        /// </summary>
        public static readonly FieldInfo kMaintainClassReferencesField =
            typeof(ObjectMigrationCharacteristics).GetField(nameof(ObjectMigrationCharacteristics.IsCDB));

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetMigratorMethods(Type type, out MethodInfo copyMethod, out MethodInfo migrateMethod)
        {
            Type iListType = type.GetTypeInfo().GetInterfaceOfGenericTypeDefinition(typeof(IList<>));

            // A single-dimensional array also implements IList<T>. Testing IsArray first keeps
            // arrays on ArrayMigrator rather than IListMigrator.
            if (type.IsArray)
            {
                copyMethod = ArrayMigrator.kCopyMethod;
                migrateMethod = ArrayMigrator.kMigrateMethod;
            }
            else if (iListType != null)
            {
                copyMethod = IListMigrator.kCopyMethod;
                migrateMethod = IListMigrator.kMigrateMethod;
            }
            else if (type == typeof(EntityRef))
            {
                copyMethod = EntityRefMigrator.kCopyMethod;
                migrateMethod = EntityRefMigrator.kMigrateMethod;
            }
            else if (type == typeof(Type))
            {
                copyMethod = EntityRefMigrator.kCopyMethod;
                migrateMethod = EntityRefMigrator.kMigrateMethod;
            }
            else if (type.IsCDB() || (type.IsInterface && type.FullName.StartsWith("Carbon.Core.Delegates")))
            {
                copyMethod = ClassMigrator.kCopyObject;
                migrateMethod = ClassMigrator.kMigrateData;
            }
            else
            {
#pragma warning disable 168
                    Assert.Local(false, "{0} is not an identified {1} type.", type.FullName,
                        nameof(ObjectMigrator));
#pragma warning restore 168
                // GetMethod returns null when the type declares no public Copy or MigrateData, so
                // either out value may be null here.
                copyMethod = type.GetMethod("Copy");
                migrateMethod = type.GetMethod("MigrateData");
            }
        }
    }
}

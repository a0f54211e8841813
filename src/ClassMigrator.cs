using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// Defines a category of type that can be migrated. While the interface method is generic,
    ///     we cast it to `object` strictly due to performance concerns.
    /// </summary>
    public class ClassMigrator
    {
        // We have to load these manually because we cannot use C# nameof or Type to Reference
        //  a generic method such as Migrate() or Copy()
        public static readonly MethodInfo kCopyObject = typeof(ClassMigrator).GetMethod("Copy");
        /// <summary>
        /// The methods are found by name through reflection. Renaming Copy or MigrateData makes
        /// these fields null.
        /// </summary>
        public static readonly MethodInfo kMigrateData = typeof(ClassMigrator).GetMethod("MigrateData");

        private const int kEstimatedDuplicationClasses = 100;
        private static readonly Dictionary<Type, MigrationDelegate> mMigrationDelegateRegistry =
            new Dictionary<Type, MigrationDelegate>(kEstimatedDuplicationClasses);

        /// <summary>
        /// Checks whether <paramref name="objectType"/> is configuration data that this migrator handles.
        /// </summary>
        /// <param name="objectType"> The type that needs to be classified. </param>
        /// <returns> Whether the type can be migrated by this migrator. </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckTypeFilter(Type objectType)
        {
            // Only types that IsCDB accepts are handled by this migrator.
            return objectType.IsCDB();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object Copy(object source, bool migrate, ObjectMigrationCharacteristics migrationCharacteristics)
        {
            Assert.Fatal(source != null, "Can't copy a null object");

            Assert.Fatal(source != null, "{0} cannot have its type determined.", source);
            Assert.Fatal(source.GetType().IsCDB(), "{0} is not configuration data, however" +
                                                   " it is trying to be migrated with {1}.", source,
                nameof(ClassMigrator));

            Type sourceType = source.GetType();

            // A type without a parameterless constructor gives a null destination, and MigrateData
            // then fails its destination assertion.
            object destination = sourceType.GetConstructor(Type.EmptyTypes) == null
                ? null
                : Activator.CreateInstance(sourceType);

            MigrateData(source, destination, migrationCharacteristics);
            return destination;
        }

        /// <summary>
        /// Recursively copies all data from the entity, setting value types directly by
        /// value and passing the rest along to their own migration delegate.
        /// </summary>
        /// <param name="source"> The source of the migration. </param>
        /// <param name="destination"> The destination of the migration. </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void MigrateData(object source, object destination,
                                       ObjectMigrationCharacteristics migrationCharacteristics)
        {
            Assert.Fatal(source != null);

            Type type = source.GetType();

            // Just copy values for value types directly — no magic —
            //  the copy is the actual copy constructor, but that may change. But anything we can
            //  think of anything that isn't an array is going to end up:
            //      (a) Being a pure value type (copy directly, no need for a delegate)
            //      (b) Being an Entity<Sim> (needs its own special brand of migraiton)
            //      (c) Being some class hierarchzy deep down in CDB-land
            // Now, those aren't all going to be classes, and our delegates know about that.
            if (type.IsValueType)
            {
                EntityType.Copy(source, destination);
                return;
            }

            Assert.Local(destination != null, "Can't migrate from {0}", source);
            Assert.DebugOnly(
                type.IsCDB() ||
                type.IsSubclassOf(typeof(Delegate)) ||
                type.IsSubclassOf(typeof(Type)),
                "{0} was found to be neither CDB or value Type, although it is class type.", type.Name);

            // The whole object is copied first with EntityType.Copy, so the per-field copy below
            // replaces the nested configuration data with the fresh instances it migrates.
            EntityType.Copy(source, destination);
            foreach (FieldInfo field in source.GetFieldsRecursively())
            {
                // Fields that are not CDB, or that carry CopyOnMigrate, are copied by reference,
                // so source and destination share those objects.
                if (!field.FieldType.IsCDB() || field.GetCustomAttribute(typeof(CopyOnMigrateAttribute)) != null)
                {
                    field.SetValue(destination, field.GetValue(source));
                }
                else if (source is string)
                {
                    // Strings aren't migrated for efficiency's sake.
                    field.SetValue(destination, string.Copy((string) field.GetValue(source)));
                }
                else
                {
                    // A CDB field is copied through the migrator chosen for its declared type, so
                    // nested configuration data gets its own instance.
                    ObjectMigrationCharacteristics copyCharacteristics =
                        field.FieldType.GetMigrationCharacteristics (mMigrationDelegateRegistry);
                    field.SetValue(destination, copyCharacteristics.MigrateFromObject(field.GetValue(source), true));
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsCopyOnMigrateProperty(PropertyInfo property)
        {
            // This looks for the attribute by exact type, so subclasses of CopyOnMigrateAttribute
            // are not counted.
            bool toReturn = false;
            foreach (Attribute attribute in property.GetCustomAttributes(true))
            {
                if (attribute.GetType() == typeof(CopyOnMigrateAttribute))
                {
                    toReturn = true;
                    break;
                }
            }
            return toReturn;
        }
    }
}

/*
 * Migrates objects that implement IList<> through reflection. Copy builds a new List<> whose
 * element type is the first generic argument of the target type, then fills it with each source
 * element passed through the element type's migration delegate. MigrateData walks the
 * destination's class chain into a shared static stack and records every class that declares a
 * public static MigrateData. It then pops the whole stack and invokes MigrateData on each recorded
 * class, base classes first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

using Carbon.Core;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// Defines a category of type that can be migrated. While the interface method is generic,
    ///     we cast it to `object` strictly due to performance concerns.
    /// </summary>
    public static class IListMigrator
    {
        /// <summary>
        /// Not assigned in this class. MigrationHelper returns these as the method pair for
        /// IList&lt;&gt; types.
        /// </summary>
        public static MethodInfo kCopyMethod;
        public static MethodInfo kMigrateMethod;

        private const int kEstimatedDuplicationClasses = 10 * 10;
        private const int kEstimatedClassHierarchyDepth = 10;
        private static readonly Dictionary<Type, MigrationDelegate> mMigrationDelegateRegistry =
            new Dictionary<Type, MigrationDelegate>(kEstimatedDuplicationClasses);

        /// <summary>
        /// The stack is shared by all calls: MigrateData pushes the destination's class hierarchy onto
        /// it and pops it empty again.
        /// </summary>
        private static Stack<Type> sClassHierarchyScratchpad = new Stack<Type>(kEstimatedClassHierarchyDepth);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object Copy(object source, bool migrate, ObjectMigrationCharacteristics migrationCharacteristics)
        {
            // The element type comes from the source's IList<> interface, while the destination's
            // element type comes from migrationCharacteristics. The two can differ.
            Type iListType = source.GetType().GetTypeInfo().GetInterfaceOfGenericTypeDefinition(typeof(IList<>));
            Type underlyingType = iListType.GetGenericArguments()[0];

            Type destinationCollectionType = null;

            // For a non-generic target type, GetGenericArguments returns an empty array, so the
            // Length check below fails.
            Type[] collectionTypeParameters = migrationCharacteristics.ObjectType.GetGenericArguments();

#pragma warning disable 168
            AssertFatal.NotNull(collectionTypeParameters, "Destination collection type parameters could not be found");
            AssertFatal.True(collectionTypeParameters.Length > 0,
                "Destination collection type parameters could not be found");
#pragma warning restore 168

            // The destination is always List<T>, whatever concrete list the source was. For
            // example, a source of List<Foo> with ObjectType List<Foo> yields a new List<Foo>.
            destinationCollectionType = typeof(List<>).MakeGenericType(collectionTypeParameters[0]);
            AssertFatal.NotNull(destinationCollectionType,
                "{0} could not be migrated since its adjacency class is null.", underlyingType.Name);

            // The ?. makes destination null if List<T> had no parameterless constructor.
            IList destination = (IList) destinationCollectionType.GetConstructor(Type.EmptyTypes)?.Invoke(null);
            MigrationDelegate migrationDelegel = underlyingType.GetDelegate<MigrationDelegate>();
            IList sourceAsList = (IList) source;
            for (int i = 0; i < sourceAsList.Count; i++)
            {
                // Each element goes through the element type's delegate, so nested data is
                // migrated, not just referenced.
                destination.Add(migrationDelegel(sourceAsList[i]));
            }

            return destination;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void MigrateData(object source, object destination,
                                       ObjectMigrationCharacteristics migrationCharacteristics)
        {
#pragma warning disable 168
            Assert.Fatal(source != null, "Cannot migrate from null source");
            AssertFatal.NotNull(destination, "Cannot migrate to null destination");
#pragma warning restore 168

            // The destination's classes are pushed from its own type up to object, so the loop pops
            // the base classes first; a class that declares a static MigrateData is registered.
            for (Type hierarchyClass = destination.GetType(); hierarchyClass != null; hierarchyClass = hierarchyClass.BaseType)
            {
                // Example: for a destination of class B derived from A, this pushes B, then A,
                // then object. Popping then returns object, A and B in that order.
                sClassHierarchyScratchpad.Push(hierarchyClass);
                MethodInfo hierarchyMigrateMethod = hierarchyClass.GetMethod("MigrateData", BindingFlags.Public | BindingFlags.Static);
                if (hierarchyMigrateMethod != null)
                {
                    // The registry persists across calls. A class registered during an earlier
                    // migration still matches the ContainsKey test below.
                    mMigrationDelegateRegistry[hierarchyClass] = hierarchyMigrateMethod.CreateDelegate<MigrationDelegate>();
                }
            }

            // The count is read once and the loop pops that many entries, so the shared stack is
            // empty again when the method returns.
            for (int i = sClassHierarchyScratchpad.Count - 1; i >= 0; i--)
            {
                Type currentHierarchyClass = sClassHierarchyScratchpad.Pop();
                if (mMigrationDelegateRegistry.ContainsKey(currentHierarchyClass))
                {
                    // The method is looked up again by name with default binding and invoked
                    // through reflection, not through the stored delegate.
                    MethodInfo migrateMethod = currentHierarchyClass.GetMethod("MigrateData");
                    migrateMethod.Invoke(null, new[] {source, destination, migrationCharacteristics});
                }
            }
        }
    }
}

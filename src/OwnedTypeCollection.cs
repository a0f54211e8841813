/*
 * Tracks what a commander owns in two ways. One is flat lists of building and unit entities. The
 * other is containers of owned types, keyed by tag, owner and kind (building, unit or doodad).
 * Containers are made lazily by the kind-specific getters, and each new building container is also
 * registered once in a shared generic container. GetContainer and IsContainerInitialized only read
 * the map, and TallyLocalOwnedTypesKind sums resources across every container.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The entities a commander owns, by kind.
    /// </summary>
    public sealed class OwnedTypeCollection
    {
        public readonly Collection<Entity<Sim>> Buildings = new Collection<Entity<Sim>>();
        public readonly Collection<Entity<Sim>> Units = new Collection<Entity<Sim>>();
        /// <summary>
        /// Filled only by Get, so a key is present only after a kind-specific getter has been
        /// called for it.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<(int, int, TypesKind), OwnedTypeContainer> mContainers = new System.Collections.Generic.Dictionary<(int, int, TypesKind), OwnedTypeContainer>();
        /// <summary>
        /// Gathers every building container once, at the moment Get creates it.
        /// </summary>
        private readonly GenericOwnedTypeContainer mStructures = new GenericOwnedTypeContainer();

        /// <summary>
        /// Counts only the flat building and unit lists, not the typed containers.
        /// </summary>
        public int Count => Buildings.Count + Units.Count;

        /// <summary>
        /// Adds up the resources of every owned type, slot by slot, into the resources.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TallyLocalOwnedTypesKind(System.Func<OwnedType, int, int> resourceOf, Collection<int> resources)
        {
            foreach (OwnedTypeContainer container in mContainers.Values)
            {
                for (int t = 0; t < container.Types.Count; ++t)
                {
                    // Both limits apply, so a type with 2 resources and a resource list with 3
                    // slots adds into slots 0 and 1 only. Integer addition makes the result the
                    // same in any dictionary order.
                    for (int i = 0; i < resources.Count && i < container.Types[t].Resources.Count; ++i)
                    {
                        resources[i] += resourceOf(container.Types[t], i);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GenericOwnedTypeContainer GetGenericContainerOfKind<TKind>()
        {
            return mStructures;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsContainerInitialized(int tag, int owner)
        {
            // True if any of the three kinds has been created for this tag and owner.
            return mContainers.ContainsKey((tag, owner, TypesKind.Building)) || mContainers.ContainsKey((tag, owner, TypesKind.Unit)) || mContainers.ContainsKey((tag, owner, TypesKind.Doodad));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public OwnedTypeContainer GetContainer(int tag, int owner)
        {
            // Builds a fresh merged container on every call and creates no map entries. Adding
            // types to the result therefore leaves the stored containers unchanged.
            var all = new OwnedTypeContainer();
            // Merges in a fixed order (buildings, then units, then doodads), so types are always
            // listed in that order.
            foreach (TypesKind kind in new[] { TypesKind.Building, TypesKind.Unit, TypesKind.Doodad })
            {
                if (mContainers.TryGetValue((tag, owner, kind), out OwnedTypeContainer container))
                {
                    all.Types.AddRange(container.Types);
                }
            }
            return all;
        }

        public OwnedTypeContainer GetBuildingContainer(int tag, int owner) => Get(tag, owner, TypesKind.Building);

        public OwnedTypeContainer GetUnitContainer(int tag, int owner) => Get(tag, owner, TypesKind.Unit);

        public OwnedTypeContainer GetDoodadContainer(int tag, int owner) => Get(tag, owner, TypesKind.Doodad);

        [MethodImpl(MethodImplOptions.NoInlining)]
        private OwnedTypeContainer Get(int tag, int owner, TypesKind kind)
        {
            if (!mContainers.TryGetValue((tag, owner, kind), out OwnedTypeContainer container))
            {
                container = new OwnedTypeContainer();
                mContainers.Add((tag, owner, kind), container);
                // Only buildings join the shared container, and because this runs only on
                // creation, none is added twice.
                if (kind == TypesKind.Building)
                {
                    mStructures.Containers.Add(container);
                }
            }
            return container;
        }
    }
}

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;

namespace Carbon.Simulation
{
    /// <summary>
    /// Helpers that put a pooled component's containers back to empty when it is released.
    /// </summary>
    public static class SimulationUtility
    {
        /// <summary>
        /// Empties the collection, creating it when the component never had one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ResetCollection<T>(ref Collection<T> collection)
        {
            if (collection == null)
            {
                collection = new Collection<T>();
                return;
            }

            collection.Clear();
        }

        /// <summary>
        /// Empties a released component's collection for its next owner; a component that never
        /// had one has nothing to empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DeallocateEntityCollection<T>(Collection<T> collection)
        {
            if (collection != null)
            {
                collection.Clear();
            }
        }

        /// <summary>
        /// Empties the dictionary, creating it when the component never had one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ResetUnseededDictionary<TKey, TValue>(ref Dictionary<TKey, TValue> dictionary)
        {
            if (dictionary == null)
            {
                dictionary = new Dictionary<TKey, TValue>();
                return;
            }

            dictionary.Clear();
        }
    }
}

// Stands in for the absent engine: passes over lists and arrays with a context, as the AI's
// infrastructure calls them.
using System;
using System.Collections.Generic;

namespace Carbon.Core.Collections
{
    public static class CollectionIteration
    {
        public static void ForEach<T>(this IList<T> list, Action<T> action)
        {
            for (int i = 0; i < list.Count; ++i)
            {
                action(list[i]);
            }
        }

        public static void ForEach<T, TContext>(this Collection<T> collection, TContext context, Action<TContext, int, T> action)
        {
            for (int i = 0; i < collection.Count; ++i)
            {
                action(context, i, collection[i]);
            }
        }

        public static void ForEach<T, TContext>(this T[] array, TContext context, Action<T, TContext> action)
        {
            for (int i = 0; i < array.Length; ++i)
            {
                action(array[i], context);
            }
        }

        public static void ForEach<T>(this T[] array, T[] context, Action<T[], T> action)
        {
            for (int i = 0; i < array.Length; ++i)
            {
                action(context, array[i]);
            }
        }

                public static bool TrueForAll<T>(this T[] array, Func<T, bool> predicate)
        {
            for (int i = 0; i < array.Length; ++i)
            {
                if (!predicate(array[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public static bool TryFind<T>(this T[] array, T item, out int index)
        {
            index = Array.IndexOf(array, item);
            return index >= 0;
        }

        public static T Find<T, TContext>(this T[] array, TContext context, Func<TContext, T, bool> predicate)
        {
            for (int i = 0; i < array.Length; ++i)
            {
                if (predicate(context, array[i]))
                {
                    return array[i];
                }
            }

            return default;
        }
    }

    public static class ArrayCount
    {
        extension<T>(T[] array)
        {
            public int Count => array.Length;
        }
    }
}

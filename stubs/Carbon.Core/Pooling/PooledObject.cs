// Stands in for the absent engine: a shared pool of one object type; the reserve argument is a size hint.
namespace Carbon.Core.Pooling
{
    public static class PooledObject<T, TArg> where T : class, new()
    {
        private static readonly System.Collections.Generic.Stack<T> sFree = new System.Collections.Generic.Stack<T>();

        public static T Reserve(TArg hint)
        {
            lock (sFree)
            {
                return sFree.Count > 0 ? sFree.Pop() : new T();
            }
        }

        public static void Release(T item)
        {
            if (item == null)
            {
                return;
            }

            lock (sFree)
            {
                sFree.Push(item);
            }
        }
    }
}

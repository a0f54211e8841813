// Stands in for the absent engine: one shared empty array per element type.
namespace Carbon.Core.Collections
{
    public static class EmptyArray<T>
    {
        public static readonly T[] Empty = new T[0];
    }
}

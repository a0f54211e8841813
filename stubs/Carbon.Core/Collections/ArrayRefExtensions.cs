// Stands in for the absent engine: an array's elements by reference.
namespace Carbon.Core.Collections
{
    public static class ArrayRefExtensions
    {
        // For `foreach (ref var item in array.Ref())`.
        public static System.Span<T> Ref<T>(this T[] items) => items;
    }
}

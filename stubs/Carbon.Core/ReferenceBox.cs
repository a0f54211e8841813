// Stands in for the absent engine: a value kept in a box that its owner hands around by reference.
namespace Carbon.Core
{
    public sealed class ReferenceBox<T>
    {
        public T Value;

        public object Owner { get; private set; }

        public static ReferenceBox<T> Create(T value, object owner)
        {
            return new ReferenceBox<T> { Value = value, Owner = owner };
        }
    }
}

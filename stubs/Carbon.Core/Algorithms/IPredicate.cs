// Stands in for the absent engine: predicate over a value.
namespace Carbon.Core.Algorithms
{
    public interface IPredicate<T>
    {
        bool Invoke(T value);
    }
}

// Stands in for the absent engine: the factory settings that tune how pooled event collections
// are allocated and released. Allocation is the runtime's here, so the settings are kept only.
namespace Carbon.Core.Collections.Factories
{
    public static class SizeKind
    {
        public const int Small = 8;
        public const int Medium = 32;
    }

    public enum CollectionDirective
    {
        None,
        ReleaseAll,
    }

    public enum CollectionCloneability
    {
        Disabled,
        Enabled,
    }

    public sealed class CollectionFactory<T>
    {
        public int Size { get; private set; }
        public CollectionCloneability Cloneability { get; private set; }
        public CollectionDirective Directive { get; set; }

        public static void Create(ref CollectionFactory<T> factory, int size, CollectionCloneability cloneability)
        {
            factory = new CollectionFactory<T> { Size = size, Cloneability = cloneability };
        }
    }
}

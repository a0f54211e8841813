// Stands in for the absent engine: names an asset the host streams in (presentation only); null when no asset is set.
namespace Carbon.Attributes
{
    public sealed class StreamableAssetDescriptor
    {
        public static readonly StreamableAssetDescriptor kNoAsset = new StreamableAssetDescriptor();

        public string Path;

        public override bool Equals(object obj) => obj is StreamableAssetDescriptor other && other.Path == Path;

        public override int GetHashCode() => Path?.GetHashCode() ?? 0;
    }
}

// Stands in for the absent engine: names an asset the host streams in (presentation only).
namespace Carbon.Attributes
{
    public struct StreamableAssetDescriptor
    {
        public static readonly StreamableAssetDescriptor kNoAsset = default;

        public string Path;
    }
}

// Stands in for the absent engine: pool behaviour constants; the stand-in pools grow without limit.
namespace Carbon.Core.Pooling
{
    public abstract class PoolBehaviorBase<T>
    {
        public const int kUnlimitedPoolOverflow = -1;
    }
}

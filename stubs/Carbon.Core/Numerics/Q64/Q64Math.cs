// Stands in for the absent engine: scalar helpers over Q32.32 reals.
namespace Carbon.Core.Numerics.Q64
{
    public static class Q64Math
    {
        public static readonly Real Zero = Real.Zero;
    }
}

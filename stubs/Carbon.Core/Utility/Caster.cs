// Stands in for the absent engine: casts between generic type parameters known to match.
namespace Carbon.Core.Utility
{
    public static class Caster
    {
        public static bool IsType<TFrom, TTo>() => typeof(TFrom) == typeof(TTo);

        // The value as TTo, or the fallback when it is not one.
        public static TTo Cast<TFrom, TTo>(TFrom value, TTo fallback) => value is TTo cast ? cast : fallback;
    }
}

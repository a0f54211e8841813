// Stands in for the absent engine: physical and numerical fixed-point constants.
namespace Carbon.Core.Numerics.Q64
{
    public static class Constant
    {
        // The smallest positive Q32.32 value.
        public static readonly Real Epsilon = Real.FromRawValue(1);

        // 9.81 m/s^2 in Q32.32.
        public static readonly Real GravitationalAcceleration = Real.FromRawValue(42133629174L);
    }
}

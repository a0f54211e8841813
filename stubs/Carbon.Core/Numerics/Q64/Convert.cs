// Stands in for the absent engine: conversions of Real to host number types.
namespace Carbon.Core.Numerics.Q64
{
    public static class Convert
    {
        public static float ToSingle(Real value) => (float)value;
    }
}

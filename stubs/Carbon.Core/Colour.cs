// Stands in for the absent engine: an RGBA colour (presentation only).
namespace Carbon.Core
{
    public struct Colour
    {
        public static readonly Colour White = new Colour(1f, 1f, 1f, 1f);

        public Colour(float r, float g, float b, float a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public float R;
        public float G;
        public float B;
        public float A;

        public static bool operator ==(Colour a, Colour b) => a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A;

        public static bool operator !=(Colour a, Colour b) => !(a == b);

        public override bool Equals(object obj) => obj is Colour other && this == other;

        public override int GetHashCode() => (R, G, B, A).GetHashCode();
    }
}

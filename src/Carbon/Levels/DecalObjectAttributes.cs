/*
 * Plain data for one decal: transform, draw order, texture tiling, themed texture paths, tint and
 * draw flags; it has no behaviour.
 */
using Carbon.Core;

namespace Carbon.Levels
{
    public sealed class DecalObjectAttributes
    {
        public Transform3 Position;
        public int Order;
        public float TilingX;
        public float TilingY;
        public float SpecularPassthru;
        public string DiffuseTextureThemedPath;
        public string NormalTextureThemedPath;
        public string SurfaceTextureThemedPath;
        public Colour Tint;
        public bool DrawOverSetDec;
        public bool NormalsOnly;
        public string OutlinerPath;
    }
}

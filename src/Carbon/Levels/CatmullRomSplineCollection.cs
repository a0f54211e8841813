/*
 * Groups a named set of Catmull-Rom splines: a name string and an array of CatmullRomSpline, each
 * exposed through a non-inlined get/set property. Both fields start null, and the setter stores
 * the given array reference without copying or checking it.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Data;
using static System.Runtime.CompilerServices.MethodImplAttribute;
using static System.Runtime.CompilerServices.MethodImplOptions;
using System.Runtime.CompilerServices;

namespace Carbon.Levels
{
    public sealed class CatmullRomSplineCollection
    {
        string mName;
        CatmullRomSpline[] mSplines;

        [PropertyMetadata(true, "Spline Layer Name", "Misc", "Spline layer name")]
        public string Name { [MethodImpl(NoInlining)] get { return mName; } [MethodImpl(NoInlining)] set { mName = value; } }

        [PropertyMetadata(true, "Splines", "Misc", "Spline definitions")]
        public CatmullRomSpline[] Splines { [MethodImpl(NoInlining)] get { return mSplines; } [MethodImpl(NoInlining)] set { mSplines = value; } }
    }
}

/*
 * Holds a level's splines and builds a lookup from spline ID to spline on load.
 * IPostProcessed.OnLoad copies the Splines collection into a private dictionary, and GetSpline
 * reads only that dictionary, so OnLoad has to run before lookups find anything.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Data;
using System.Collections.Generic;
using static System.Runtime.CompilerServices.MethodImplAttribute;
using static System.Runtime.CompilerServices.MethodImplOptions;
using System.Runtime.CompilerServices;

namespace Carbon.Levels
{
    [AttributeType()]
    public class LevelSplineLayer : ObjectBase, IPostProcessed
    {
        Collection<CatmullRomSplineCollection> mSplineCollections;
        Collection<CatmullRomSpline> mSplines;

        [PropertyMetadata(true, "Level Spline Layers", "Misc", "Spline layer reference")]
        public Collection<CatmullRomSplineCollection> SplineCollections 
        {
            [MethodImpl(NoInlining)] get { return mSplineCollections; }
            [MethodImpl(NoInlining)] set { mSplineCollections = value; }
        }

        [PropertyMetadata(true, "Level Splines", "Misc", "Spline reference")]
        public Collection<CatmullRomSpline> Splines 
        {
            [MethodImpl(NoInlining)] get { return mSplines; }
            [MethodImpl(NoInlining)] set { mSplines = value; }
        }

        public Collection<SplineToPayload> SplineDecalInfo;

        Dictionary<SplineID, CatmullRomSpline> mSplinesDict;

        const int kDefaultSplineLayerCapacity = 20;
        const int kDefaultSplineCapacity = 20;

        [MethodImpl(NoInlining)]
        public CatmullRomSpline GetSpline(SplineID splineID)
        {
            // On any miss, including before OnLoad has built the dictionary, the result is
            // CatmullRomSpline's default value.
            CatmullRomSpline spline = default(CatmullRomSpline);
            if (mSplinesDict != null)
                mSplinesDict.TryGetValue(splineID, out spline);
            return spline;
        }

        [MethodImpl(NoInlining)]
        public bool HasSplines()
        {
            // Checks the source collection, not the dictionary, so the answer is correct even
            // before OnLoad.
            return mSplines != null && mSplines.Count > 0;
        }

        [MethodImpl(NoInlining)]
        void IPostProcessed.OnLoad(IAttributeDatabase database)
        {
            // Recreated on each call; a null Splines collection leaves it empty rather than null.
            mSplinesDict = new Dictionary<SplineID, CatmullRomSpline>(kDefaultSplineCapacity);
            if (mSplines == null)
                return;
            foreach (CatmullRomSpline spline in mSplines)
                mSplinesDict[spline.ID] = spline;
        }
    }
}

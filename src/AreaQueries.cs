/*
 * Finds the entities that overlap an area shape (rectangle, circle, ring or cone) placed at a
 * given center and facing, and appends them to a caller's collection through the game map's shape
 * overlap query. Query picks the shape by the attribute's runtime type: circles and rings get
 * their own query structs and return at once, while rectangles and cones are first turned into a
 * convex polygon that the shared call after the switch uses. Both polygon builders write into the
 * same static point and hull scratchpads, so every call reuses that storage.
 */
using Carbon.Core;
using Carbon.Core.Algorithms;
using Carbon.Core.Collections;
using Carbon.Core.CoordinateSystems;
using Carbon.Core.Entities;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public static class AreaQueries
    {
        /// <summary>
        /// Four is the most points any builder adds: the rectangle's four corners, while the cone
        /// adds three.
        /// </summary>
        private const int kMaxVerticesUsed = 4;

        /// <summary>
        /// Shared point buffer; GetRect and GetConeApproximation clear it before adding their
        /// points, then hand it to both the hull and the transform steps.
        /// </summary>
        private static readonly Collection< Vector2 >   sPointCloudScratchpad;
        private static readonly ConvexHullScratchpad    sConvexHullScratchpad;
        private static readonly ConvexPolygon           sConvexPolygonScratchpad = ConvexPolygon.Reserve( 10 );

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        static AreaQueries()
        {
            // The buffer is reserved for four points and then holds four default points until the
            // first builder clears it.
            sPointCloudScratchpad = Collection< Vector2 >.Reserve( kMaxVerticesUsed );
            for( var i = 0; i < kMaxVerticesUsed; ++i )
            {
                sPointCloudScratchpad.Add( default );
            }

            sConvexHullScratchpad = ConvexHullScratchpad.Reserve( kMaxVerticesUsed );
        }

        /// <summary>
        /// Only the rectangle and cone cases reach the call after the switch; any other attribute
        /// type is logged and adds nothing to foundEntities.
        /// </summary>
        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        public static void Query< TPredicate >( AreaBase areaAttributes, Vector2 center, Orientation2 facing, Collection< Entity< Sim > > foundEntities, TPredicate predicate ) where TPredicate : ITargetFilterPredicate< Sim >
        {
            // Assigned only by the rectangle and cone cases, which break out to the shared query
            // below.
            ConvexPolygonQuery shapeQuery;

            switch( areaAttributes )
            {
                case AreaRectAttributes rect:
                {
                    shapeQuery = GetRect( rect, center, facing );

                    break;
                }

                case AreaCircleAttributes circle:
                {
                    // The facing is not used here, because a circle looks the same at any
                    // orientation.
                    var query = new CircleQuery( circle.Radius, center );

                    var gameMap = areaAttributes.Globals().MapData.GameMap;

                    gameMap.GetEntitiesOverlappingWithShapes( foundEntities, query, predicate );
                    return;
                }

                case AreaRingAttributes ring:
                {
                    var query = new RingQuery( ring.InnerRadius, ring.OuterRadius, center );

                    var gameMap = areaAttributes.Globals().MapData.GameMap;

                    gameMap.GetEntitiesOverlappingWithShapes( foundEntities, query, predicate );
                    return;
                }

                case AreaConeAttributes cone:
                {
                    shapeQuery = GetConeApproximation( cone, center, facing );

                    break;
                }

                default:
                    // An unknown type is reported by its debug name and the query is skipped.
                    LogWriter.Game.Error.Write( "Unsupported area attribute: " + areaAttributes.Attributes().DebugName() );
                    return;
            }

            var gameMap2 = areaAttributes.Globals().MapData.GameMap;

            gameMap2.GetEntitiesOverlappingWithShapes( foundEntities, shapeQuery, predicate );
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        private static ConvexPolygonQuery GetRect( AreaRectAttributes rect, Vector2 center, Orientation2 facing )
        {
            // The rectangle is built at the default position with the Exterior size, then its
            // corners are moved and turned into place by the matrix below.
            var baseRect = new Rect( default, rect.Exterior.Value );

            // The corners are not added in winding order; the hull step builds the polygon from
            // the point set.
            sPointCloudScratchpad.Clear();
            sPointCloudScratchpad.Add( baseRect.Corner( RectCorner.BottomLeft ) );
            sPointCloudScratchpad.Add( baseRect.Corner( RectCorner.TopLeft ) );
            sPointCloudScratchpad.Add( baseRect.Corner( RectCorner.BottomRight ) );
            sPointCloudScratchpad.Add( baseRect.Corner( RectCorner.TopRight ) );

            var convexHull   = Shape.ConvexHullOf( sPointCloudScratchpad, sConvexHullScratchpad );
            var translate    = Matrix33.MakeTranslation( center );
            var rotate       = Matrix33.MakeRotation( facing.Angle );
            // The shape is built at the local origin, so the composed translation and rotation
            // place it at center turned by facing.Angle.
            var transformed  = Matrix33.Multiply( translate, rotate );
            var translatedCH = Shape.Transform( convexHull, transformed, sPointCloudScratchpad, sConvexHullScratchpad );

            return new ConvexPolygonQuery( translatedCH );
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        private static ConvexPolygonQuery GetConeApproximation( AreaConeAttributes cone, Vector2 center, Orientation2 facing )
        {
            // Worked example: an arc of 90 degrees gives a half arc of 45, so the edges lie at -45
            // and +45 degrees.
            var halfArc = cone.ArcDegrees.Value * Real.OneHalf;

            var radius     = cone.Radius.Value;
            var leftAngle  = new Orientation2( new Degree( -halfArc ) );
            var rightAngle = new Orientation2( new Degree( halfArc ) );

            // With radius 10 and a half arc of 45, leftEdge is about (7.07, -7.07) and rightEdge
            // about (7.07, 7.07), so the cone points along +X before rotation.
            var leftEdge  = new Vector2( radius * Trigonometry.Cos( leftAngle ), radius * Trigonometry.Sin( leftAngle ) );
            var rightEdge = new Vector2( radius * Trigonometry.Cos( rightAngle ), radius * Trigonometry.Sin( rightAngle ) );

            sPointCloudScratchpad.Clear();
            // The apex sits at the origin, so the triangle apex, left edge, right edge stands in
            // for the cone and leaves out the curved band beyond the chord.
            sPointCloudScratchpad.Add( default );
            sPointCloudScratchpad.Add( leftEdge );
            sPointCloudScratchpad.Add( rightEdge );

            var convexHull   = Shape.ConvexHullOf( sPointCloudScratchpad, sConvexHullScratchpad );
            var translate    = Matrix33.MakeTranslation( center );
            var rotate       = Matrix33.MakeRotation( facing.Angle );
            var transformed  = Matrix33.Multiply( translate, rotate );
            var translatedCH = Shape.Transform( convexHull, transformed, sPointCloudScratchpad, sConvexHullScratchpad );

            return new ConvexPolygonQuery( translatedCH );
        }

        /// <summary>
        /// Circular area query: a square bound for coarse filtering plus an exact circle test.
        /// </summary>
        private struct CircleQuery : IShapeQuery
        {
            public Rect BoundingRect { [ MethodImpl( MethodImplOptions.NoInlining ) ] get; [ MethodImpl( MethodImplOptions.NoInlining ) ] private set; }

            private Circle mCircle;

            [ MethodImpl( MethodImplOptions.NoInlining ) ]
            public CircleQuery( Real radius, Vector2 center )
            {
                // Radius 3 gives a diameter of 6, so the bound is 6 by 6.
                var diameter = radius + radius;

                BoundingRect = new Rect( center, diameter, diameter );
                mCircle      = new Circle( center, radius );
            }

            [ MethodImpl( MethodImplOptions.NoInlining ) ]
            bool IShapeQuery.Overlaps( Circle circle )
            {
                return mCircle.IsOverlappedBy( circle );
            }
        }

        /// <summary>
        /// Ring area query: the outer circle limits the area and the inner circle cuts a hole in
        /// it.
        /// </summary>
        private struct RingQuery : IShapeQuery
        {
            public Rect BoundingRect { [ MethodImpl( MethodImplOptions.NoInlining ) ] get; [ MethodImpl( MethodImplOptions.NoInlining ) ] private set; }
            
            private Circle mInnerCircle;
            
            private Circle mOuterCircle;

            [ MethodImpl( MethodImplOptions.NoInlining ) ]
            public RingQuery( Real innerRadius, Real outerRadius, Vector2 center )
            {
                // The bound comes from the outer radius alone, since the hole does not shrink the
                // area's extent.
                var diameter = outerRadius + outerRadius;

                BoundingRect = new Rect( center, diameter, diameter );
                mInnerCircle      = new Circle( center, innerRadius );
                mOuterCircle      = new Circle( center, outerRadius );
            }

            [ MethodImpl( MethodImplOptions.NoInlining ) ]
            bool IShapeQuery.Overlaps( Circle circle )
            {
                // Excludes a circle when it lies wholly within the inner radius, wherever it sits
                // inside the hole.
                var offset = circle.Center - mInnerCircle.Center;
                // Worked example with an inner radius of 5: a circle of radius 2 has a margin of
                // 3, so it sits in the hole at offset 2 (4 ≤ 9) but not at offset 4 (16 > 9),
                // where it crosses the inner edge.
                var margin = mInnerCircle.Radius - circle.Radius;
                // The radius check is needed because squaring drops the sign: with radius 7 the
                // margin is -2, and an offset of 1 would still pass 1 ≤ 4 without it.
                var insideHole = circle.Radius <= mInnerCircle.Radius && offset.X * offset.X + offset.Y * offset.Y <= margin * margin;
                return mOuterCircle.IsOverlappedBy( circle ) && !insideHole;
            }
        }

        /// <summary>
        /// Query for the rectangle and cone polygons; the bound is the polygon's axis-aligned box
        /// and the exact test is polygon against circle.
        /// </summary>
        private struct ConvexPolygonQuery : IShapeQuery
        {
            public Rect BoundingRect { [ MethodImpl( MethodImplOptions.NoInlining ) ] get; [ MethodImpl( MethodImplOptions.NoInlining ) ] private set; }

            private ConvexPolygon mConvexPolygon;

            [ MethodImpl( MethodImplOptions.NoInlining ) ]
            public ConvexPolygonQuery( ConvexPolygon convexPolygon )
            {
                BoundingRect = convexPolygon.GetAxisAlignedBoundingBox();
                mConvexPolygon = convexPolygon;
            }

            [ MethodImpl( MethodImplOptions.NoInlining ) ]
            bool IShapeQuery.Overlaps( Circle circle )
            {
                return mConvexPolygon.IsOverlappedBy( circle );
            }
        }
    }
}

/*
 * Extension methods on IPolyline for linear referencing. They locate a point or a subcurve by
 * measure (M) value, read the M at a distance along the line, snap a point onto the line, test
 * whether another polyline's ends lie within a tolerance, and build a multi-line diagnostic
 * string. The measure-based methods share one guard order: reject NaN or infinite measures, then
 * null or empty shapes, then shapes that are not M aware, and only then call IMSegmentation. The
 * subcurve variant that reports a LocatingError passes the detail codes from
 * GetSubcurveBetweenMsEx to AnalyzeMRelation, which turns them into an error and a flag saying
 * whether to discard the shape.
 */
using System;
using System.Text;

using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods
{
    public static class PolylineExtensionMethods
    {
        /// <summary>
        /// Detail codes that GetSubcurveBetweenMsEx writes into its two ref arguments, one per
        /// requested end. AnalyzeMRelation compares them by equality, not as bit masks, so an
        /// unlisted value matches none of its early checks and is treated as not matched.
        /// </summary>
        private const int MRelationMatched = 1;
        private const int MRelationBeyondStart = 2;
        private const int MRelationBeyondEnd = 3;
        private const int MRelationEmptyShape = 16;
        private const int MRelationNoMs = 32;
        private const int MRelationEmptyShapeNoMs = 48;

        /// <summary>
        /// Returns true only for a Z-aware, Z-simple polyline made of straight segments whose Z
        /// range is a real number and not flat zero; every other case, including null, returns
        /// false.
        /// </summary>
        public static bool Supports3D(this IPolyline polyline)
        {
            if( polyline == null ) { return false; }

            IZAware zAware = polyline as IZAware;
            if( zAware != null && zAware.ZAware && zAware.ZSimple ) {
                // HasNonLinearSegments fills the flag through ref, and any arc or Bezier segment
                // makes the polyline count as not 3D.
                bool hasNonLinearSegments = false;
                (polyline as ISegmentCollection).HasNonLinearSegments( ref hasNonLinearSegments );
                if( hasNonLinearSegments ) { return false; }

                IZCollection zCollection = polyline as IZCollection;
                // Z values that are all zero count as no Z: ZMin 0 and ZMax 0 gives false, while
                // ZMin 0 and ZMax 5 gives true.
                return zCollection != null && ! Double.IsNaN( zCollection.ZMin ) && ! Double.IsNaN( zCollection.ZMax ) && ( zCollection.ZMin != 0 || zCollection.ZMax != 0 );
            }

            return false;
        }

        /// <summary>
        /// GetPointsAtM can return several points when the route's measures reach the same value
        /// more than once; the first non-empty point in collection order wins. The result is null
        /// for a bad measure, for a shape that is null, empty or not M aware, and when nothing
        /// matches.
        /// </summary>
        public static IPoint GetFirstPointAtM( this IPolyline polyline, double measure, double lateralOffset = 0 )
        {
            if( measure.IsNaNOrInfinity() ) { return null; }
            if( polyline.IsNullOrEmpty() || ! polyline.IsMAware() ) { return null; }

            IMSegmentation mSeg = polyline as IMSegmentation;
            if( mSeg == null ) { return null; }

            IGeometryCollection geometryCollection = mSeg.GetPointsAtM( measure, lateralOffset );
            if( geometryCollection != null ) {
                for( int i = 0; i < geometryCollection.GeometryCount; i++ ) {
                    IPoint result = geometryCollection.get_Geometry( i ) as IPoint;
                    if( ! result.IsNullOrEmpty() ) { return result; }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the part of the route between the two measures, or null when the guards fail or
        /// no part is found. With a zero offset the segmentation result is returned as it is;
        /// otherwise a mitered offset copy is built from it.
        /// </summary>
        public static IPolyline GetSubcurveBetweenMs( this IPolyline polyline, double fromM, double toM, double lateralOffset = 0 )
        {
            if( fromM.IsNaNOrInfinity() || toM.IsNaNOrInfinity() ) { return null; }
            if( polyline.IsNullOrEmpty() || ! polyline.IsMAware() ) { return null; }

            IMSegmentation mSeg = polyline as IMSegmentation;
            if( mSeg == null ) { return null; }

            IGeometryCollection geometryCollection = mSeg.GetSubcurveBetweenMs( fromM, toM );
            if( geometryCollection.GeometryCount > 0 ) {
                if( lateralOffset == 0 ) {
                    return geometryCollection as IPolyline;
                }

                // Cloning and then emptying gives a new geometry of the same class to receive the
                // offset, so the subcurve stays unchanged and can serve as the source curve.
                IConstructCurve pathConstructCurve = (IConstructCurve)( (IClone)geometryCollection ).Clone();
                ( (IPolyline)pathConstructCurve ).SetEmpty();
                object offsetTypeEnumValue = esriConstructOffsetEnum.esriConstructOffsetMitered;
                // The mitered option extends offset corners to a point; the last argument is left
                // as Type.Missing.
                pathConstructCurve.ConstructOffset( (IPolyline)geometryCollection, lateralOffset, ref offsetTypeEnumValue, Type.Missing );
                return pathConstructCurve as IPolyline;
            }

            return null;
        }

        public static IPolyline GetSubcurveBetweenMsWithLocError( this IPolyline polyline, double fromM, double toM, out LocatingError locError )
        {
            // Takes the M tolerance from the polyline's spatial reference through Maybe.Select,
            // with double.Epsilon as its default, and then defers to the overload that takes an
            // explicit tolerance.
            double mTolerance = Maybe.Select( polyline, pl => pl.SpatialReference.GetMTolerance(), double.Epsilon );
            return GetSubcurveBetweenMsWithLocError( polyline, fromM, toM, mTolerance, out locError );
        }

        /// <summary>
        /// The checks run in a fixed order, and the first failure sets locError and returns null: a
        /// bad measure, then an empty shape, then a shape that is not M aware, then a zero-length
        /// range. Only after all of these does the segmentation call run.
        /// </summary>
        public static IPolyline GetSubcurveBetweenMsWithLocError( this IPolyline polyline, double fromM, double toM, double mTolerance, out LocatingError locError )
        {
            if( fromM.IsNaNOrInfinity() || toM.IsNaNOrInfinity() ) {
                locError = LocatingError.LOCATING_E_INVALIDMEASURE;
                return null;
            }

            if( polyline.IsNullOrEmpty() ) {
                locError = LocatingError.LOCATING_E_ROUTE_SHAPE_EMPTY;
                return null;
            }

            IMSegmentation2 mSeg2 = polyline as IMSegmentation2;
            if( mSeg2 == null || ! polyline.IsMAware() ) {
                locError = LocatingError.LOCATING_E_ROUTE_NOT_MAWARE;
                return null;
            }

            // A range whose ends IsWithinTolerance treats as equal under mTolerance has no length,
            // so it gets LOCATING_E_NULL_EXTENT instead of a degenerate subcurve.
            if( fromM.IsWithinTolerance( toM, mTolerance ) ) {
                locError = LocatingError.LOCATING_E_NULL_EXTENT;
                return null;
            }

            int fromDetails = 0;
            int toDetails = 0;
            IPolyline subcurve = mSeg2.GetSubcurveBetweenMsEx( fromM, toM, ref fromDetails, ref toDetails ) as IPolyline;
            bool ignoreShape;
            AnalyzeMRelation( fromDetails, toDetails, fromM, toM, mTolerance, subcurve, out locError, out ignoreShape );
            // An empty subcurve is a failure even when the analysis reported OK. In that case the
            // error is narrowed: a route that is not M simple gets ROUTE_MS_NULL, and any other
            // route gets CANT_FIND_LOCATION.
            if( ignoreShape || subcurve.IsNullOrEmpty() ) {
                if( locError == LocatingError.LOCATING_OK ) {
                    if( ! ( (IMAware)polyline ).MSimple ) {
                        locError = LocatingError.LOCATING_E_ROUTE_MS_NULL;
                    } else {
                        locError = LocatingError.LOCATING_E_CANT_FIND_LOCATION;
                    }
                }
                return null;
            }

            // This line is reached with LOCATING_OK or with a partial-match error, so callers must
            // check locError even when the subcurve is not null.
            return subcurve;
        }

        /// <summary>
        /// The checks run in order and the first match wins. An empty shape or missing Ms on either
        /// end, or both ends beyond the same end of the route, discard the shape. Ends whose detail
        /// code is not matched give partial-match errors. When both ends match, the subcurve's end
        /// measures are compared with the requested ones: asking for 0 to 100 and getting a
        /// subcurve from 5 to 100 gives FROM_PARTIAL_MATCH.
        /// </summary>
        private static void AnalyzeMRelation( int fromDetails, int toDetails, double fromM, double toM, double mTolerance, IPolyline subcurve,
                                              out LocatingError locError, out bool ignoreShape )
        {
            locError = LocatingError.LOCATING_OK;
            ignoreShape = false;

            if( fromDetails == MRelationEmptyShape
                || toDetails == MRelationEmptyShape ) {
                ignoreShape = true;
                locError = LocatingError.LOCATING_E_ROUTE_SHAPE_EMPTY;
                return;
            }

            if( fromDetails == MRelationEmptyShapeNoMs
                || toDetails == MRelationEmptyShapeNoMs
                || fromDetails == MRelationNoMs
                || toDetails == MRelationNoMs ) {
                ignoreShape = true;
                locError = LocatingError.LOCATING_E_ROUTE_MS_NULL;
                return;
            }

            // Because && binds tighter than ||, this tests both ends beyond the start, or both
            // ends beyond the end. A range with one end beyond the start and the other beyond the
            // end covers the whole route and falls through to the partial-match checks.
            if( fromDetails == MRelationBeyondStart
                && toDetails == MRelationBeyondStart
                || fromDetails == MRelationBeyondEnd
                && toDetails == MRelationBeyondEnd ) {
                ignoreShape = true;
                locError = LocatingError.LOCATING_E_CANT_FIND_EXTENT;
                return;
            }

            if( fromDetails != MRelationMatched
                && toDetails != MRelationMatched ) {
                locError = LocatingError.LOCATING_E_FROM_TO_PARTIAL_MATCH;
                return;
            }

            if( fromDetails != MRelationMatched ) {
                locError = LocatingError.LOCATING_E_FROM_PARTIAL_MATCH;
                return;
            }

            if( toDetails != MRelationMatched ) {
                locError = LocatingError.LOCATING_E_TO_PARTIAL_MATCH;
                return;
            }

            // When the subcurve is null or empty both flags stay false, so locError stays OK and
            // the caller handles the empty shape itself.
            bool fromMDifferent = false;
            bool toMDifferent = false;
            if( ! subcurve.IsNullOrEmpty() ) {
                fromMDifferent = ! fromM.IsWithinTolerance( subcurve.FromPoint.M, mTolerance );
                toMDifferent = ! toM.IsWithinTolerance( subcurve.ToPoint.M, mTolerance );
            }

            if( fromMDifferent && toMDifferent ) {
                locError = LocatingError.LOCATING_E_FROM_TO_PARTIAL_MATCH;
                return;
            }

            if( fromMDifferent ) {
                locError = LocatingError.LOCATING_E_FROM_PARTIAL_MATCH;
                return;
            }

            if( toMDifferent ) {
                locError = LocatingError.LOCATING_E_TO_PARTIAL_MATCH;
            }
        }

        /// <summary>
        /// Clamps the distance to the line's length and asks for Ms at that distance in map units,
        /// not as a ratio. Several Ms can come back where parts meet, and the first one that is not
        /// NaN is used. The result is NaN when none is found or the polyline lacks IMSegmentation.
        /// </summary>
        public static double GetMAtPoint( this IPolyline polyline, double distanceAlongCurve )
        {
            if( polyline == null || ! ( polyline is IMSegmentation ) ) {
                return Double.NaN;
            }

            double result = Double.NaN;
            // Only the upper bound is clamped; a negative distance is passed on unchanged.
            if( distanceAlongCurve > polyline.Length ) { distanceAlongCurve = polyline.Length; }

            double[] m = ( (IMSegmentation)polyline ).GetMsAtDistance( distanceAlongCurve, false ) as double[];
            for( int i = 0; i < m.Length; i++ ) {
                if( ! Double.IsNaN( m[i] ) ) {
                    result = m[i];
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the snapped point; for null or empty input this is an empty new point, not null.
        /// </summary>
        public static IPoint QueryClosestPoint( this IPolyline polyline, IPoint point )
        {
            IPoint snapPoint;
            double dist;
            QueryPointAndDistance( polyline, point, false, out snapPoint, out dist );
            return snapPoint;
        }

        /// <summary>
        /// With distanceAsRatio true the distance is reported as a fraction of the length, from 0
        /// to 1. esriNoExtension snaps points beyond either end onto that endpoint. The
        /// seven-argument call below binds to the IPolyline instance method, because instance
        /// members take precedence over this extension.
        /// </summary>
        public static void QueryPointAndDistance( this IPolyline polyline, IPoint point, bool distanceAsRatio, out IPoint snapPoint, out double distanceAlongCurve )
        {
            distanceAlongCurve = 0;
            double outOffset = 0;
            bool right = false;

            snapPoint = new PointClass();
            // An early return leaves snapPoint as an empty point and the distance at 0.
            if( polyline.IsNullOrEmpty() || point.IsNullOrEmpty() ) { return; }

            // Locate the right point from the input polyline
            polyline.QueryPointAndDistance( esriSegmentExtension.esriNoExtension, point, distanceAsRatio, snapPoint, ref distanceAlongCurve, ref outOffset, ref right );
        }

        /// <summary>
        /// Measures how far the second polyline's from point and to point lie from anywhere along
        /// the first polyline, not only from its ends. The two outputs refer to the second
        /// polyline's endpoints. A NaN tolerance gives false for both, an infinite one of either
        /// sign gives true for both, and a negative one uses its absolute value: -0.5 against a
        /// distance of 0.3 gives true.
        /// </summary>
        public static void Touches( this IPolyline firstPolyline, IPolyline secondPolyline, double tolerance, out bool firstPointTouches, out bool lastPointTouches )
        {
            firstPointTouches = false;
            lastPointTouches = false;
            if( firstPolyline == null || secondPolyline == null || firstPolyline.IsEmpty || secondPolyline.IsEmpty || double.IsNaN( tolerance ) ) { return; }

            if( double.IsInfinity( tolerance ) ) {
                firstPointTouches = true;
                lastPointTouches = true;
                return;
            }

            IPoint secondPolylineFromPoint = secondPolyline.FromPoint;
            IPoint secondPolylineToPoint = secondPolyline.ToPoint;
            IProximityOperator firstPolylineProximityOperator = firstPolyline as IProximityOperator;
            if( secondPolylineFromPoint == null || secondPolylineToPoint == null || firstPolylineProximityOperator == null || secondPolylineFromPoint.IsEmpty || secondPolylineToPoint.IsEmpty ) { return; }

            double distance1 = firstPolylineProximityOperator.ReturnDistance( secondPolylineFromPoint );
            double distance2 = firstPolylineProximityOperator.ReturnDistance( secondPolylineToPoint );

            if( tolerance < 0 ) { tolerance = -tolerance; }

            firstPointTouches = distance1 <= tolerance;
            lastPointTouches = distance2 <= tolerance;
        }

        /// <summary>
        /// Writes one labelled property per line for diagnostics. Called as polyline.ToString(),
        /// object.ToString is found first, so this method runs when it is called as
        /// PolylineExtensionMethods.ToString(polyline).
        /// </summary>
        public static string ToString( this IPolyline polyline )
        {
            if( polyline == null ) { return "null"; }

            return "Dimension: " + DimensionToString( polyline.Dimension ) + Environment.NewLine +
                   "Envelope: " + EnvelopeToString( polyline.Envelope ) + Environment.NewLine +
                   "GeometryType: " + GeometryTypeToString( polyline.GeometryType ) + Environment.NewLine +
                   "IsClosed: " + polyline.IsClosed + Environment.NewLine +
                   "IsEmpty: " + polyline.IsEmpty + Environment.NewLine +
                   "Length: " + polyline.Length + Environment.NewLine +
                   "IsMAware: " + IsMAware( polyline ) + Environment.NewLine +
                   "IsMSimple: " + IsMSimple( polyline ) + Environment.NewLine +
                   "IsKnownSimple: " + ( polyline as ITopologicalOperator ).IsKnownSimple + Environment.NewLine +
                   "IsSimple: " + ( polyline as ITopologicalOperator ).IsSimple + Environment.NewLine +
                   "SpatialReference: " + polyline.SpatialReference.ToString() + Environment.NewLine +
                   "Total Parts: " + GetGeometryCount( polyline ) + Environment.NewLine +
                   "Total Points : " + GetPointCount( polyline ) + Environment.NewLine +
                   "Points: " + PolylinePointsToString( polyline as IGeometryCollection ) + Environment.NewLine;
        }

        private static string DimensionToString( esriGeometryDimension dimension )
        {
            switch( dimension ) {
                case esriGeometryDimension.esriGeometryNoDimension: return "No Dimension";
                case esriGeometryDimension.esriGeometry0Dimension: return "0 Dimension (point or multipoint)";
                case esriGeometryDimension.esriGeometry1Dimension: return "1 Dimension (polyline)";
                case esriGeometryDimension.esriGeometry2Dimension: return "2 Dimension (polygon)";
                case esriGeometryDimension.esriGeometry25Dimension: return "2.5 Dimension (surface mesh)";
                case esriGeometryDimension.esriGeometry3Dimension: return "3 Dimension";
                default: return "";
            }
        }

        /// <summary>
        /// Produces text such as "X[0,10] Y[2,5] Z[...] M[...]", and "empty" for a null or empty
        /// envelope.
        /// </summary>
        private static string EnvelopeToString( IEnvelope envelope )
        {
            if( envelope.IsNullOrEmpty() ) { return "empty"; }

            return ( "X[" + envelope.XMin + "," + envelope.XMax + "] " +
                     "Y[" + envelope.YMin + "," + envelope.YMax + "] " +
                     "Z[" + envelope.ZMin + "," + envelope.ZMax + "] " +
                     "M[" + envelope.MMin + "," + envelope.MMax + "]" );
        }

        private static string GeometryTypeToString( esriGeometryType esriGeometryType )
        {
            switch( esriGeometryType ) {
                case esriGeometryType.esriGeometryNull: return "Null";
                case esriGeometryType.esriGeometryPoint: return "Point";
                case esriGeometryType.esriGeometryMultipoint: return "Multipoint";
                case esriGeometryType.esriGeometryPolyline: return "Polyline";
                case esriGeometryType.esriGeometryPolygon: return "Polygon";
                case esriGeometryType.esriGeometryEnvelope: return "Envelope";
                case esriGeometryType.esriGeometryPath: return "Path";
                case esriGeometryType.esriGeometryAny: return "Any";
                case esriGeometryType.esriGeometryMultiPatch: return "MultiPatch";
                case esriGeometryType.esriGeometryRing: return "Ring";
                case esriGeometryType.esriGeometryLine: return "Line";
                case esriGeometryType.esriGeometryCircularArc: return "CircularArc";
                case esriGeometryType.esriGeometryBezier3Curve: return "Bezier3Curve";
                case esriGeometryType.esriGeometryEllipticArc: return "EllipticArc";
                case esriGeometryType.esriGeometryBag: return "Bag";
                case esriGeometryType.esriGeometryTriangleStrip: return "TriangleStrip";
                case esriGeometryType.esriGeometryTriangleFan: return "TriangleFan";
                case esriGeometryType.esriGeometryRay: return "Ray";
                case esriGeometryType.esriGeometrySphere: return "Sphere";
                case esriGeometryType.esriGeometryTriangles: return "Triangles";
                default: return "";
            }
        }

        /// <summary>
        /// Returns "True" or "False", or a message when the geometry lacks IMAware; IsMSimple
        /// follows the same pattern.
        /// </summary>
        private static string IsMAware( IPolyline polyline )
        {
            IMAware polylineMaware = polyline as IMAware;
            if( polylineMaware == null ) { return "IMAware is not supported"; }

            return polylineMaware.MAware.ToString();
        }

        private static string IsMSimple( IPolyline polyline )
        {
            IMAware polylineMaware = polyline as IMAware;
            if( polylineMaware == null ) { return "IMAware is not supported"; }

            return polylineMaware.MSimple.ToString();
        }

        private static string GetGeometryCount( IPolyline polyline )
        {
            IGeometryCollection polylineGeometryCollection = polyline as IGeometryCollection;
            if( polylineGeometryCollection == null ) { return "IGeometryCollection is not supported"; }

            return polylineGeometryCollection.GeometryCount.ToString();
        }

        private static string GetPointCount( IPolyline polyline )
        {
            IPointCollection polylinePointCollection = polyline as IPointCollection;
            if( polylinePointCollection == null ) { return "IPointCollection is not supported"; }

            return polylinePointCollection.PointCount.ToString();
        }

        /// <summary>
        /// Nests parentheses as the whole line, then each part, then each point written as x,y,z,m,
        /// so a one-part line with two points reads "(((0,0,0,0)(10,0,0,10)))". A part that is not
        /// a point collection writes "()". Numbers are formatted in the current culture by
        /// StringBuilder.Append.
        /// </summary>
        private static string PolylinePointsToString( IGeometryCollection geometryCollection )
        {
            if( geometryCollection == null ) { return "empty"; }

            var pointString = new StringBuilder();
            pointString.Append( "(" );
            for( int n = geometryCollection.GeometryCount, i = 0; i < n; i++ ) {
                pointString.Append( "(" );
                IPointCollection pointCollection = geometryCollection.get_Geometry( i ) as IPointCollection;
                if( pointCollection != null ) {
                    for( int j = 0; j < pointCollection.PointCount; j++ ) {
                        pointString.Append( "(" );
                        IPoint point = pointCollection.get_Point( j );
                        if( point == null ) {
                            pointString.Append( "null" );
                        } else {
                            pointString.Append( point.X ).Append( "," ).Append( point.Y ).Append( "," ).Append( point.Z ).Append( "," ).Append( point.M );
                        }
                        pointString.Append( ")" );
                    }
                }
                pointString.Append( ")" );
            }
            pointString.Append( ")" );

            return pointString.ToString();
        }
    }
}

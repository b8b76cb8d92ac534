/*
 * Geometry utilities: emptiness and Z/M checks, curve densification, simplification, unions, and
 * projection that prefers a fixed table of geographic transformations. The static constructor
 * fills DefaultGeoTransforms once. ProjectWithBestTransformation scans that list in order and uses
 * the first entry whose Matches accepts the source and target codes, falling back to a plain
 * Project otherwise. DensifyCurveSegments ends by calling Simplify, so its result is already
 * simplified.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;
using NLog;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods
{
    public static class GeometryExtensionMethods
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// One table entry: a pair of geographic codes, the transformation between them, and an
        /// optional list of projected codes that limits when the entry applies.
        /// </summary>
        private class DefaultGeoTransform
        {
            public int FromGeoWKID;
            public int ToGeoWKID;
            public IGeoTransformation GeoTransformation;
            public List<int> FilterProjectedWKIDs;

            /// <summary>
            /// Write-only property: assigning a code builds the transformation object through the
            /// spatial reference factory. A failure here propagates out of the static constructor's
            /// object initializer.
            /// </summary>
            public int TransformWKID
            {
                set => GeoTransformation = (IGeoTransformation)GdbFactory.CreateSpatialReferenceFactory().CreateGeoTransformation(value);
            }

            /// <summary>
            /// A non-empty filter applies only when at least one side has a projected code. In that
            /// case one of those codes must be in the list. Purely geographic pairs skip the
            /// filter. The pair then matches forward, or in reverse when the from and to codes are
            /// swapped.
            /// </summary>
            public bool Matches(int fromGeoSR, int toGeoSR, int fromProjSR, int toProjSR, out esriTransformDirection transformDir)
            {
                transformDir = esriTransformDirection.esriTransformForward;

                if (!Utils.ExtensionMethods.IsEmpty(FilterProjectedWKIDs))
                {
                    if (fromProjSR > 0 || toProjSR > 0)
                    {
                        bool isFilterMatch = false;
                        foreach (var filterProjWkid in FilterProjectedWKIDs)
                        {
                            if (fromProjSR > 0 && fromProjSR == filterProjWkid)
                            {
                                isFilterMatch = true;
                                break;
                            }

                            if (toProjSR > 0 && toProjSR == filterProjWkid)
                            {
                                isFilterMatch = true;
                                break;
                            }
                        }

                        if (!isFilterMatch)
                            return false;
                    }
                }

                if (fromGeoSR == FromGeoWKID && toGeoSR == ToGeoWKID)
                    return true;

                if (fromGeoSR == ToGeoWKID && toGeoSR == FromGeoWKID)
                {
                    transformDir = esriTransformDirection.esriTransformReverse;
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Order matters because the first match wins. For a geographic-only pair from 4326 to
        /// 4152, the filter on the first entry is skipped and that entry matches in reverse. The
        /// later 4326-to-4152 entry is reached only when a projected code is present that is not in
        /// the first entry's filter.
        /// </summary>
        private static readonly IList<DefaultGeoTransform> DefaultGeoTransforms = new List<DefaultGeoTransform>();

        /// <summary>
        /// If creating any transformation throws, the error is logged and the entries added before
        /// it remain. Later entries are then missing for the life of the process.
        /// </summary>
        static GeometryExtensionMethods()
        {
            try
            {
                DefaultGeoTransforms.Add(new DefaultGeoTransform { FilterProjectedWKIDs = new List<int> { 2868 }, FromGeoWKID = 4152, ToGeoWKID = 4326, TransformWKID = 1580 });
                DefaultGeoTransforms.Add(new DefaultGeoTransform { FromGeoWKID = 4326, ToGeoWKID = 4269, TransformWKID = 108282 });
                DefaultGeoTransforms.Add(new DefaultGeoTransform { FromGeoWKID = 4326, ToGeoWKID = 4152, TransformWKID = 108282 });
                DefaultGeoTransforms.Add(new DefaultGeoTransform { FromGeoWKID = 4267, ToGeoWKID = 4326, TransformWKID = 1173 });
                DefaultGeoTransforms.Add(new DefaultGeoTransform { FromGeoWKID = 4267, ToGeoWKID = 4269, TransformWKID = 1241 });
                DefaultGeoTransforms.Add(new DefaultGeoTransform { FromGeoWKID = 4617, ToGeoWKID = 4326, TransformWKID = 1946 });
            }
            catch (Exception ex)
            {
                _logger.ErrorException("Unable to build list of default geographic transformations.", ex);
            }
        }

        /// <summary>
        /// Any exception from reading IsEmpty is swallowed, and the geometry is treated as empty.
        /// </summary>
        public static bool IsNullOrEmpty(this IGeometry geometry)
        {
            try
            {
                return geometry is null || geometry.IsEmpty;
            }
            catch
            {
                // not much we can do here
            }
            return true;
        }

        public static bool IsZAware(this IGeometry geometry)
        {
            return geometry is IZAware && ((IZAware)geometry).ZAware;
        }

        public static bool IsMAware(this IGeometry geometry)
        {
            return geometry is IMAware && ((IMAware)geometry).MAware;
        }

        /// <summary>
        /// A null, empty or non-segment geometry reports no curves.
        /// </summary>
        public static bool HasNonLinearSegments(this IGeometry geometry)
        {
            if (IsNullOrEmpty(geometry))
                return false;

            var geometryCol = geometry as ISegmentCollection;
            if (geometryCol is null)
                return false;

            var hasCurves = false;
            geometryCol.HasNonLinearSegments(ref hasCurves);
            return hasCurves;
        }

        /// <summary>
        /// Replaces each circular, Bezier or elliptic segment in place with the densified straight
        /// segments of a one-segment copy. Step sizes come from two registry values, each
        /// defaulting to 0.1. A negative value leaves the geometry untouched.
        /// </summary>
        public static void DensifyCurveSegments(this IGeometry geometry, bool checkForCurves = false)
        {
            if (checkForCurves && !HasNonLinearSegments(geometry))
                return;

            var segCol = geometry as ISegmentCollection;
            if (segCol is null || segCol.SegmentCount == 0)
                return;

            var isZ = geometry is IZAware && ((IZAware)geometry).ZAware;

            var maxSegLength = RegistryHelper.GetRegistryDoubleKey(@"SOFTWARE\EsriLocationReferencing", "DensifyMaxSegmentLength") ?? 0.1;
            var maxDeviation = RegistryHelper.GetRegistryDoubleKey(@"SOFTWARE\EsriLocationReferencing", "DensifyMaxDeviation") ?? 0.1;

            if (maxSegLength < 0 || maxDeviation < 0)
                return;

            for (var i = 0; i < segCol.SegmentCount; i++)
            {
                var seg = segCol.Segment[i];
                if (seg.GeometryType != esriGeometryType.esriGeometryCircularArc &&
                    seg.GeometryType != esriGeometryType.esriGeometryBezier3Curve &&
                    seg.GeometryType != esriGeometryType.esriGeometryEllipticArc)
                {
                    continue;
                }

                // An emptied clone gives a polycurve of the same kind to hold the single curved
                // segment for Densify.
                var lineClone = geometry.Clone() as IPolycurve3;
                if (lineClone is null)
                    continue;

                lineClone.SetEmpty();

                var lineCloneSegCol = lineClone as ISegmentCollection;
                lineCloneSegCol.AddSegment(seg.Clone());

                lineClone.Densify(maxSegLength, maxDeviation);

                if (lineCloneSegCol.SegmentCount <= 0)
                    continue;

                segCol.ReplaceSegmentCollection(i, 1, lineCloneSegCol);

                // Skips over the inserted segments. A curve at index 2 that becomes 5 segments
                // fills 2 to 6, so i is set to 6, and the loop's i++ moves on to 7.
                i += lineCloneSegCol.SegmentCount - 1;
            }

            // Tells the geometry that its segments were edited directly so that cached state is
            // refreshed.
            segCol.SegmentsChanged();

            // densify updates all points to be non-empty z-values
            // here we clean up any instances of Z-values not being specified only because the source geometry was not Z-aware
            var geomPts = geometry as IPointCollection;
            if (isZ && geomPts != null)
            {
                for (var j = 0; j < geomPts.PointCount; j++)
                {
                    var pt = geomPts.Point[j];
                    if (pt.Z.IsNaNOrInfinity())
                    {
                        pt.Z = 0d;
                        geomPts.UpdatePoint(j, pt);
                    }
                }
            }

            // Always simplifies as planar, including single-part polylines.
            Simplify(geometry, true, true);
        }

        public static void DropMs(this IGeometry geometry)
        {
            if (IsNullOrEmpty(geometry))
                return;

            var geomM = geometry as IMAware;
            geomM?.DropMs();
        }

        /// <summary>
        /// Both outputs stay NaN when the geometry has no measure segmentation or is empty.
        /// </summary>
        public static void GetMinMaxMeasures(this IGeometry geom, out double mMin, out double mMax)
        {
            mMin = double.NaN;
            mMax = double.NaN;

            if (!(geom is IMSegmentation mSeg) || IsNullOrEmpty(geom))
                return;

            mMin = mSeg.MMin;
            mMax = mSeg.MMax;
        }

        /// <summary>
        /// Ensures Geometry is Simple by checking and simplifying if needed, use this method to determine Geometry object types to apply the correct simplification "Planar" or "NonPlanar"
        /// </summary>
        /// <param name="geometry"></param>
        /// <param name="planar"></param>
        public static void Simplify(this IGeometry geometry, bool planar = true, bool simplifySinglePartPolylines = true)
        {
            // Assumes the geometry is a geometry collection. A single-part geometry is left alone
            // only when simplifySinglePartPolylines is false.
            if ((geometry as IGeometryCollection).GeometryCount <= 1 && !simplifySinglePartPolylines)
                return;

            // Clearing IsKnownSimple forces the simplify to run instead of being skipped.
            var simpleTest = geometry as ITopologicalOperator2;
            simpleTest.IsKnownSimple = false;
            // Planar polylines use SimplifyEx. Everything else, including non-planar polylines,
            // uses the general Simplify.
            if (geometry is IPolyline4 && planar)
                (geometry as IPolyline4).SimplifyEx(true);
            else
                simpleTest.Simplify();
        }

        /// <summary>
        /// Performs a GeometryBag union
        /// </summary>
        internal static IGeometry Union(this IGeometryCollection geometryCollection, bool simplify = false)
        {
            // The result is always a polyline. The collection is handed over as an IEnumGeometry,
            // so it must expose that interface as well.
            if (geometryCollection is null || geometryCollection.GeometryCount == 0)
                return null;

            ITopologicalOperator2 topoOp = new PolylineClass();
            topoOp.ConstructUnion(geometryCollection as IEnumGeometry);

            if (simplify)
            {
                topoOp.IsKnownSimple = false;
                topoOp.Simplify();
            }

            return (IGeometry)topoOp;
        }

        /// <summary>
        /// Does nothing when either argument is null. Exceptions while reading codes or calling
        /// ProjectEx are logged and fall through to the plain Project below, as does finding no
        /// matching entry.
        /// </summary>
        public static void ProjectWithBestTransformation(this IGeometry geom, ISpatialReference toSR)
        {
            if (geom is null || toSR is null)
                return;

            try
            {
                var fromProjCode = GetPCSFactoryCode(geom.SpatialReference);
                var toProjCode = GetPCSFactoryCode(toSR);

                var fromGeoCode = GetGCSFactoryCode(geom.SpatialReference);
                var toGeoCode = GetGCSFactoryCode(toSR);

                foreach (var dt in DefaultGeoTransforms)
                {
                    if (!dt.Matches(fromGeoCode, toGeoCode, fromProjCode, toProjCode, out var transformDir))
                        continue;

                    // The entry's stored direction tells ProjectEx whether to apply the
                    // transformation forward or in reverse.
                    var geoTrans = dt.GeoTransformation;
                    ((IGeometry2)geom).ProjectEx(toSR, transformDir, geoTrans, false, 0, 0);
                    return;
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorException("Unable to project geometry using geographic transformation.", ex);
            }

            geom.Project(toSR);
        }

        /// <summary>
        /// Gives 0 for anything that is not a projected system, which the table's filters never
        /// list.
        /// </summary>
        private static int GetPCSFactoryCode(ISpatialReference sr)
        {
            return sr is IProjectedCoordinateSystem ? ((IProjectedCoordinateSystem)sr).FactoryCode : 0;
        }

        /// <summary>
        /// A projected system reports its underlying geographic code. No entry uses 0, so an
        /// unknown system matches nothing.
        /// </summary>
        private static int GetGCSFactoryCode(ISpatialReference sr)
        {
            if (sr is IProjectedCoordinateSystem)
                return ((IProjectedCoordinateSystem)sr).GeographicCoordinateSystem.FactoryCode;

            return sr is IGeographicCoordinateSystem ? ((IGeographicCoordinateSystem)sr).FactoryCode : 0;
        }
    }
}

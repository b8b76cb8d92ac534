/*
 * Finds route features by route ID in a route feature class and turns measure-based point and line
 * locations into point, multipoint or polyline shapes, with optional lateral offset. The
 * constructor reads the route class once and caches its spatial reference, Z-awareness, index
 * flags, the route ID field type and a delimited form of the route ID field name. Locate is the
 * main path: it collects every non-empty route shape with the requested ID into a geometry bag
 * through getRIDGeometries, then QueryEventShape sends the bag to locatePoint or locatePolyline.
 * Each of these asks every route part for points or subcurves at the converted measures and merges
 * the results into the caller's shape. The other public members build route filters, event row
 * fields and empty event shapes, all with the same cached spatial reference and Z setting.
 */
using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Location;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Carto;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    [Guid("391F5AFA-53D8-406F-AC88-A21EC8D436F9")] [ComVisible(true)]
    public class RouteMultiMeasureLocator : IRouteLocator2, IRouteLocator, ILocator, ILocatorDataset, IRouteMeasureLocatorImpl, IRouteEventLocatorImpl
    {
        /// <summary>
        /// Relation codes compared with the from and to relations that GetSubcurveBetweenMsEx
        /// returns in queryLineAtRouteMeasures; each one chooses which locating error a line event
        /// gets.
        /// </summary>
        private const int MRelationInside = 1;
        private const int MRelationBeforeBeginning = 2;
        private const int MRelationAfterEnd = 3;
        private const int MRelationEmptyRoute = 16;
        private const int MRelationNonSimple = 32;
        private const int MRelationNonSimpleFromTo = 48;

        /// <summary>
        /// Subfield list "shape, routeID" built once in the constructor, so route filters from
        /// BuildRouteFilter fetch only the geometry and the route ID.
        /// </summary>
        private readonly string _routeSubFields;
        private readonly RouteMultiMeasureLocatorName _routeMultiMeasureLocatorName;
        /// <summary>
        /// Reusable point holding the GPS X/Y during point locating; locatePoint re-creates it if
        /// it is null and empties it before each reuse.
        /// </summary>
        private IPoint _point;
        /// <summary>
        /// Output point passed to GetMAtPoint with each GPS lookup; nothing in this class reads it
        /// afterwards.
        /// </summary>
        private readonly IPoint _outPoint;
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        internal RouteMultiMeasureLocator(RouteMultiMeasureLocatorName routeMultiMeasureLocatorName, IFeatureClass routeFeatureClass)
        {
            _routeMultiMeasureLocatorName = routeMultiMeasureLocatorName;

            RouteFeatureClass = routeFeatureClass;

            MeasureUnit = routeMultiMeasureLocatorName.RouteMeasureUnit;

            RouteIDFieldName = routeMultiMeasureLocatorName.RouteIDFieldName;

            RouteIDIsUnique = routeMultiMeasureLocatorName.RouteIDIsUnique;

            // Joined with ", " so the value can go straight into IQueryFilter.SubFields.
            _routeSubFields =
                RouteFeatureClass.ShapeFieldName + ", " +
                RouteIDFieldName;

            // Every event shape and route filter made here is tagged with this spatial reference
            // or projected into it.
            SpatialReference = ((IGeoDataset)RouteFeatureClass).SpatialReference;

            RouteIDFieldIndex = RouteFeatureClass.FindField(RouteIDFieldName);

            IWorkspace wkSpace = ((IDataset)RouteFeatureClass).Workspace;
            ISQLSyntax sqlSyntax = wkSpace as ISQLSyntax;
            
            // Starts as the plain field name and stays that way when the workspace has no
            // ISQLSyntax or the class is a relationship query table.
            RouteIDFieldNameDelimited = RouteIDFieldName;

            if (sqlSyntax != null)
                if (!(RouteFeatureClass is IRelQueryTable))
                {
                    string owner, dbo, table, column;
                    // Splits a name such as owner.table.column into its parts; any part not
                    // present in the name comes back empty.
                    sqlSyntax.ParseColumnName(RouteIDFieldName, out owner, out dbo, out table, out column);
                    string prefix = sqlSyntax.GetSpecialCharacter(esriSQLSpecialCharacters.esriSQL_DelimitedIdentifierPrefix);
                    string suffix = sqlSyntax.GetSpecialCharacter(esriSQLSpecialCharacters.esriSQL_DelimitedIdentifierSuffix);

                    // The DBMS type enum is matched by its text, so any type whose name contains
                    // "SDE" skips the quoting below and its parts go to QualifyTableName as
                    // parsed.
                    if (!(wkSpace.GetDBMSType().ToString().Contains("SDE")))
                    {
                        // for simple workspaces (Access, SQLite, etc.) we don't want to deal with the quoting the Enterprise (SDE on DBMS) workspaces need!
                        if (!string.IsNullOrEmpty(owner))
                        {
                            // Each non-empty part is wrapped in the workspace's own delimiters;
                            // with [ and ] as delimiters, ROUTE_ID becomes [ROUTE_ID]. Missing
                            // parts become empty strings so the qualify calls get no nulls.
                            owner = prefix + owner + suffix; // so, quote the identifiers
                        }
                        else
                        {
                            owner = "";
                        }
                        if (!string.IsNullOrEmpty(dbo))
                        {
                            dbo = prefix + dbo + suffix;
                        }
                        else
                        {
                            dbo = "";
                        }
                        if (!string.IsNullOrEmpty(table))
                        {
                            table = prefix + table + suffix;
                        }
                        else
                        {
                            table = "";
                        }
                        if (!string.IsNullOrEmpty(column))
                        {
                            column = prefix + column + suffix;
                        }
                        else
                        {
                            column = "";
                        }
                    }

                    // If QualifyTableName throws, the error is swallowed and tableName stays
                    // empty, so the column is still qualified, just without a table.
                    string tableName = "";
                    try
                    {
                        tableName = sqlSyntax.QualifyTableName(owner, dbo, table);
                    } catch
                    {
                    }

                    // GetRouteFeatures uses this delimited name in its where clause, while
                    // getRIDGeometries uses the plain RouteIDFieldName.
                    RouteIDFieldNameDelimited = sqlSyntax.QualifyColumnName(tableName, column);
                }

            HasZs = RouteFeatureClass.HasZs();

            esriFieldType type = RouteFeatureClass.Fields.Field[RouteIDFieldIndex].Type;
            // GUID and GlobalID IDs count as strings, so the where clauses built later put these
            // values in quotes as well.
            RouteIDIsString = (type == esriFieldType.esriFieldTypeString || type == esriFieldType.esriFieldTypeGUID || type == esriFieldType.esriFieldTypeGlobalID);

            // Both flags stay false if the class returns no Indexes collection or no index covers
            // the field.
            HasSpatialIndex = false;
            RouteIDIsIndexed = false;

            IIndexes indexes = RouteFeatureClass.Indexes;

            IEnumIndex index;

            if (indexes != null)
            {
                // A field is treated as indexed as soon as the enumerator yields one index; the
                // kind of index is not checked.
                index = indexes.FindIndexesByFieldName(RouteFeatureClass.ShapeFieldName);
                if (index != null)
                {
                    index.Reset();
                    IIndex tempIndex = index.Next();
                    if (tempIndex != null)
                        HasSpatialIndex = true;
                }

                index = indexes.FindIndexesByFieldName(RouteIDFieldName);
                if (index != null)
                {
                    index.Reset();
                    IIndex tempIndex = index.Next();
                    if (tempIndex != null)
                        RouteIDIsIndexed = true;
                }
            }

            // Both points are built here; only _point is rebuilt later, in locatePoint, and only
            // if it has become null.
            _point = new PointClass();
            _outPoint = new PointClass();
        }

        #region IRouteLocator Members

        public IEnvelope Extent
        {
            get
            {
                IGeoDataset geoDataset = (IGeoDataset)RouteFeatureClass;
                // Gives null instead of throwing if the route class is not an IGeoDataset.
                return geoDataset?.Extent;
            }
        }

        /// <summary>
        /// Returns every matching route part as a geometry bag, not a merged polyline. The error
        /// starts as InvalidRID and stays so for a null or blank route ID; after that it is
        /// CannotFindRoute or OK, as set by getRIDGeometries.
        /// </summary>
        public void GetRouteGeometry(IRouteLocation routeLocation, out IGeometry routeGeometry,
                                     out esriLocatingError LocatingError)
        {
            routeGeometry = null;
            LocatingError = esriLocatingError.esriLocatingInvalidRID;
            if ((routeLocation == null) || (routeLocation.RouteID == null) ||
                 ((routeLocation.RouteID).ToString().IsNullOrWhiteSpace()))
            {
                return;
            }
            bool isMDirectionOffsetting = false;

            // Only IRouteLocation2 carries the M-direction flag; for other locations the parts
            // keep the digitized direction.
            if (routeLocation is IRouteLocation2)
            {
                isMDirectionOffsetting = ((IRouteLocation2)routeLocation).MDirectionOffsetting;
            }
            IGeometryCollection geoms;
            getRIDGeometries(routeLocation.RouteID, isMDirectionOffsetting, out geoms, out LocatingError);
            routeGeometry = (IGeometry)geoms;
        }

        public bool HasSpatialIndex
        {
            get; private set;
        }

        public bool HasZs
        {
            get; private set;
        }


        public IEnumRouteIdentifyResult Identify(IEnvelope searchEnvelope, string whereClause)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The error stays InvalidLocation for a null or blank route ID; otherwise it comes from
        /// getRIDGeometries, and from QueryEventShape once a route is found.
        /// </summary>
        public void Locate(IRouteLocation routeLocation, out IGeometry result, out esriLocatingError LocatingError)
        {
            result = null;
            LocatingError = esriLocatingError.esriLocatingInvalidLocation;
            if ((routeLocation == null) || (routeLocation.RouteID == null) ||
                ((routeLocation.RouteID).ToString().IsNullOrWhiteSpace()))
            {
                return;
            }

            // A point location gets a single Point, so locatePoint keeps only the first part that
            // matches; any other location gets a Polyline, which collects subcurves from every
            // part.
            if (routeLocation is IRouteMeasurePointLocation)
            {
                result = new PointClass();
            }
            else
            {
                result = new PolylineClass();
            }
            result.SpatialReference = SpatialReference;

            bool isMDirectionOffsetting = false;

            if (routeLocation is IRouteLocation2)
            {
                isMDirectionOffsetting = ((IRouteLocation2)routeLocation).MDirectionOffsetting;
            }

            IGeometryCollection geoms;
            getRIDGeometries(routeLocation.RouteID, isMDirectionOffsetting, out geoms, out LocatingError);
            // A GeometryBag can be read as IEnumGeometry, so the bag from getRIDGeometries is
            // walked directly without copying.
            IEnumGeometry enumRtes = (IEnumGeometry)geoms;

            if (LocatingError == esriLocatingError.esriLocatingOK)
                QueryEventShape(enumRtes, routeLocation, result, out LocatingError);
        }

        #region private methods

        /// <summary>
        /// Collects the shape of each feature with the given ID, also matching RouteWhereClause
        /// when one is set, into a new GeometryBag; the bag is returned empty rather than null on a
        /// miss. The error turns OK once one non-empty shape is added, so a route whose shapes are
        /// all empty still reports CannotFindRoute.
        /// </summary>
        private void getRIDGeometries(object routeId, bool mDirectionOffset, out IGeometryCollection geometryCollection, out esriLocatingError locatingError)
        {
            using (ComReleaser comReleaser = new ComReleaser())
            {
                geometryCollection = new GeometryBagClass();
                locatingError = esriLocatingError.esriLocatingCannotFindRoute;
                if (routeId == null)
                    return;

                IQueryFilter queryFilter = new QueryFilterClass();
                comReleaser.ManageLifetime(queryFilter);
                // The ID is appended as text through Enquote, with quoting depending on
                // RouteIDIsString; with ID 12 and a numeric field the clause reads "ROUTE_ID =
                // 12".
                queryFilter.WhereClause = RouteIDFieldName + " = " + routeId.ToString().Enquote(RouteIDIsString);

                if (!string.IsNullOrEmpty(RouteWhereClause))
                    queryFilter.WhereClause = "(" + queryFilter.WhereClause + ") and (" + RouteWhereClause + ")";

                // The cursor recycles its feature, which is why ShapeCopy is used: each stored
                // polyline is a separate copy that later rows do not overwrite.
                IFeatureCursor featureCursor = RouteFeatureClass.Search(queryFilter, true);
                comReleaser.ManageLifetime(featureCursor);

                IFeature feature;
                while ((feature = featureCursor.NextFeature()) != null)
                {
                    var route = feature.ShapeCopy as IPolyline;
                    if (!route.IsNullOrEmpty())
                    {
                        if (mDirectionOffset)
                        {
                            ((IMSegmentation3)route).OrientByMs();
                        }
                        geometryCollection.AddGeometry(route, Type.Missing, Type.Missing);
                        locatingError = esriLocatingError.esriLocatingOK;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns InvalidLocation with a null result when the event properties do not implement
        /// IREPropertiesImpl. Otherwise the row's values fill a new route location, and the error
        /// from Locate replaces the one from QueryLocation.
        /// </summary>
        public void LocateRow(IRouteEventProperties eventProperties, IRow row, out IGeometry result, out esriLocatingError locatingError)
        {
            locatingError = esriLocatingError.esriLocatingInvalidLocation;
            result = null;

            IREPropertiesImpl repImpl = eventProperties as IREPropertiesImpl;
            if (repImpl == null)
            {
                return;
            }

            IRouteLocation location;
            repImpl.ConstructLocation(out location);

            repImpl.QueryLocation(row, location, false, out locatingError);

            Locate(location, out result, out locatingError);
        }

        public esriUnits MeasureUnit
        {
            get; private set;
        }

        public IFeatureClass RouteFeatureClass
        {
            get; private set;
        }

        public int RouteIDFieldIndex
        {
            get; private set;
        }

        public string RouteIDFieldName
        {
            get; private set;
        }
        public string RouteIDFieldNameDelimited
        {
            get; private set;
        }

        public bool RouteIDIsIndexed
        {
            get; private set;
        }

        public bool RouteIDIsString
        {
            get; private set;
        }

        public bool RouteIDIsUnique
        {
            get; private set;
        }
        
        public string RouteWhereClause { get; set; }

        public ISpatialReference SpatialReference
        {
            get; private set;
        }

        #endregion

        #region ILocator Members
        public string Category
        {
            get { return FullName.Category; }
        }

        public string Description { get; set; }

        public string Name
        {
            get { return Resources.RouteMultiMeasureLocator; }
        }

        public ILocatorUI UserInterface
        {
            get { return null; }
        }

        public ILocatorName FullName
        {
            get
            {
                // IfNotNull gives null when the class is not an IDataset; that fails the type
                // test, so the stored name instance is returned.
                if ((RouteFeatureClass as IDataset).IfNotNull(dataset => dataset.Workspace) is IVersionedWorkspace)
                {
                    // For a versioned workspace the caller gets a clone of the locator name, not
                    // the instance held by this locator.
                    return _routeMultiMeasureLocatorName.Clone() as ILocatorName;
                }

                return _routeMultiMeasureLocatorName;
            }
        }

        public ILocatorWorkspace LocatorWorkspace
        {
            get { return null; }
        }
        #endregion

        #region ILocatorDataset, but the functions are from the original ILocatorManager
        /// <summary>
        /// Sets only these four properties; the cached values worked out in the constructor from
        /// the route class keep their earlier values.
        /// </summary>
        public void Initialize(IFeatureClass routeFClass,
                       string routeIDFieldName,
                       esriUnits measureUnits,
                       string routeWhereClause,
                       IRouteLocatorFactory factory)
        {
            RouteFeatureClass = routeFClass;
            RouteIDFieldName = routeIDFieldName;
            MeasureUnit = measureUnits;
            RouteWhereClause = routeWhereClause;
        }
        #endregion

        /// <summary>
        /// Without a spatial filter, or with one that has no geometry, the route filter is a plain
        /// QueryFilter carrying only subfields and RouteWhereClause. Otherwise it is a spatial
        /// filter on the route shape field that copies the search order and relation and uses the
        /// event geometry's envelope.
        /// </summary>
        public void BuildRouteFilter(IQueryFilter eventSourceFilter, double expandSpatialEnvelope, out IQueryFilter routeFilter)
        {
            routeFilter = new QueryFilterClass();

            ISpatialFilter eventSourceSpaFilter = eventSourceFilter as ISpatialFilter;
            if (eventSourceSpaFilter != null)
            {
                ISpatialFilter spaFilter = new SpatialFilterClass();
                IGeometry eventSourceGeom = eventSourceSpaFilter.Geometry;
                if (eventSourceGeom != null)
                {
                    spaFilter.GeometryField = RouteFeatureClass.ShapeFieldName;
                    spaFilter.SearchOrder = eventSourceSpaFilter.SearchOrder;
                    spaFilter.SpatialRel = eventSourceSpaFilter.SpatialRel;
                    // env and routeGeom are the same object, so projecting routeGeom also projects
                    // env. Expanding after the projection means expandSpatialEnvelope is in the
                    // route class's units.
                    var env = eventSourceGeom.Envelope;
                    var routeGeom = (IGeometry)env;
                    routeGeom.Project(SpatialReference);
                    // With asRatio false the expansion adds the amount to each side; a 10 x 10 box
                    // expanded by 5 becomes 20 x 20.
                    env.Expand(expandSpatialEnvelope, expandSpatialEnvelope, false);
                    spaFilter.Geometry = routeGeom;
                    // Returned route shapes come back in the route class's spatial reference
                    // whatever reference the event filter used.
                    spaFilter.set_OutputSpatialReference(RouteFeatureClass.ShapeFieldName, SpatialReference);
                    routeFilter = spaFilter;
                }
            }

            routeFilter.SubFields = _routeSubFields;
            // Set even when RouteWhereClause is null or empty, which replaces any where clause the
            // spatial filter may have had.
            routeFilter.WhereClause = RouteWhereClause;
        }

        public void ExtractRoute(IFeature routeFeature,
                                 out object rid,
                                 out IGeometry routeShape)
        {
            // A null feature is reported as a COM error carrying the InvalidRID code, not as a
            // null reference.
            if (routeFeature == null)
            {
                throw new COMException("", (int)esriLocatingError.esriLocatingInvalidRID);
            }

            // ShapeCopy keeps the returned shape separate from the feature, which may belong to a
            // recycling cursor.
            routeShape = routeFeature.ShapeCopy;
            rid = routeFeature.Value[RouteIDFieldIndex];
        }

        /// <summary>
        /// Makes an empty shape for the event type: a Point when point properties do not implement
        /// IRouteMeasurePointProperties2 or ask for point features, a Multipoint when they
        /// implement it and do not, a Polyline for line properties. Any other properties throw a
        /// COMException.
        /// </summary>
        public void CreateEventShape(IRouteEventProperties eventProperties,
                                     out IGeometry result)
        {
            if (eventProperties is IRouteMeasurePointProperties)
            {
                if (!(eventProperties is IRouteMeasurePointProperties2) ||
                    (eventProperties as IRouteMeasurePointProperties2).AsPointFeature)
                {
                    result = new PointClass();
                }
                else
                {
                    result = new MultipointClass();
                }
            }
            else if (eventProperties is IRouteMeasureLineProperties)
            {
                result = new PolylineClass();
            }
            else
            {
                throw new COMException(Resources.NotSupported, (int)esriLocatingError.esriLocatingInvalidRID);
            }

            ((IMAware)result).MAware = true;
            ((IZAware)result).ZAware = HasZs;
            // Every shape is M-aware, takes its Z-awareness from the route class, and carries the
            // route spatial reference, matching the geometry field from ConstructEventRowFields.
            result.SpatialReference = SpatialReference;
        }

        /// <summary>
        /// Dispatches by location type. A location that is neither point nor line, or any exception
        /// thrown while locating, ends as CannotFindLocation; exceptions are logged and not passed
        /// on.
        /// </summary>
        public void QueryEventShape(IEnumGeometry enumRtes,
                                    IRouteLocation location,
                                    IGeometry eventShp,
                                    out esriLocatingError locatingError)
        {
            try
            {
                locatingError = esriLocatingError.esriLocatingCannotFindLocation;
                if (location is IRouteMeasurePointLocation)
                {

                    // The error set by locatePoint is kept because the method returns here, before
                    // the fallback assignment at the end.
                    locatePoint(enumRtes, location, eventShp, ref locatingError);
                    return;
                }
                if (location is IRouteMeasureLineLocation)
                {
                    locatePolyline(enumRtes, location, eventShp, ref locatingError);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
            }
            locatingError = esriLocatingError.esriLocatingCannotFindLocation;
        }

        #region private methods

        /// <summary>
        /// Tries each route part in order. A single Point result takes the first part that yields
        /// points; a collection result gathers points from every part and then simplifies them. The
        /// error is taken from the last successful part, or from the last part tried when none
        /// succeed.
        /// </summary>
        private void locatePoint(IEnumGeometry enumRoutes, IRouteLocation location, IGeometry eventShp,
                                 ref esriLocatingError locatingError)
        {
            // NaN is rejected before unit conversion and leaves eventShp unchanged.
            if (double.IsNaN(((IRouteMeasurePointLocation)location).Measure))
            {
                locatingError = esriLocatingError.esriLocatingInvalidMeasure;
                return;
            }

            // Converts from the location's unit into the route unit, so the lookup uses the same
            // units as the route Ms.
            double measure = ((IRouteMeasurePointLocation)location).Measure.ConvertUnits(location.MeasureUnit, MeasureUnit);

            double offset = location.LateralOffset;
            // The offset sign flips because getRIDGeometries turned the parts by M; an offset of 5
            // becomes -5.
            if (offset != 0 && location is IRouteLocation2 && (location as IRouteLocation2).MDirectionOffsetting)
            {
                offset *= -1;
            }

            IGeometryCollection eventGeoms = eventShp as IGeometryCollection;
            // For a Point, eventGeoms is null and is never used, because the loop stops at the
            // first hit.
            bool returnMultipoint = !(eventShp is IPoint);

            bool gotOutput = false;
            esriLocatingError errorCode = esriLocatingError.esriLocatingCannotFindLocation;
            esriLocatingError errorReported = esriLocatingError.esriLocatingOK;
            enumRoutes.Reset();
            IGeometry geom;
            IGeometryCollection offsetGeom = null;
            while ((geom = enumRoutes.Next()) != null)
            {
                // An empty part records RouteShapeEmpty but does not stop the search; that code is
                // reported only if no later part yields output.
                if (geom.IsEmpty)
                {
                    errorCode = esriLocatingError.esriLocatingRouteShapeEmpty;
                    continue;
                }

                double realMeasure = measure;
                // For a GPS location the measure from the X/Y position is added to the stored
                // measure: with 100 stored and 250 found at the point, the lookup uses 350. If no
                // measure is found at that position the part is skipped.
                if (location is GPSRouteMeasurePointLocation)
                {
                    if (_point == null)
                    {
                        _point = new PointClass();
                    }
                    else
                    {
                        _point.SetEmpty();
                    }

                    _point.PutCoords(((GPSRouteMeasurePointLocation)location).X, ((GPSRouteMeasurePointLocation)location).Y);

                    double realtimeMeasure = new MeasureIdentifier(null, 9, false).GetMAtPoint(geom as IPolyline, _point, _outPoint);
                    if (double.IsNaN(realtimeMeasure))
                    {
                        continue;
                    }
                    realMeasure += realtimeMeasure;
                }

                bool flag = queryPointAtRouteMeasure(geom as IPolyline, realMeasure, offset, out offsetGeom, out errorCode);
                // A part that succeeds is projected into the event shape's spatial reference
                // before its points are kept or copied.
                if (flag && offsetGeom != null)
                {
                    ((IGeometry)offsetGeom).Project(eventShp.SpatialReference);
                    gotOutput = true;
                    errorReported = errorCode;
                    if (!returnMultipoint)
                        break;
                    else
                    {
                        eventGeoms.AddGeometryCollection(offsetGeom);
                    }
                }
            }
            if (gotOutput)
            {
                locatingError = errorReported;
            }

            else
            {
                // With no output the error is the last one recorded, such as RouteShapeEmpty from
                // an empty part or a measure error from queryPointAtRouteMeasure.
                locatingError = errorCode;
                return;
            }

            if (!returnMultipoint)
            {
                ((IClone)eventShp).Assign((IClone)offsetGeom.Geometry[0]);
                return;
            }
            if (eventGeoms.GeometryCount > 0)
            {
                ((ITopologicalOperator)eventGeoms).Simplify();
            }
        }

        /// <summary>
        /// Returns true with OK when GetPointsAtM yields at least one point. On no points the error
        /// depends on the route Ms: CannotFindLocation when the part is M-simple, RouteMeasuresNull
        /// when it is not.
        /// </summary>
        private static bool queryPointAtRouteMeasure(IPolyline routeGeometry, double measure, double offset,
                                                     out IGeometryCollection eventShape, out esriLocatingError locatingError)
        {
            locatingError = esriLocatingError.esriLocatingOK;

            IMSegmentation3 mSegmentation3 = (IMSegmentation3)routeGeometry;
            eventShape = mSegmentation3.GetPointsAtM(measure, offset);

            if (eventShape == null || eventShape.GeometryCount == 0)
            {
                if (((IMAware)routeGeometry).MSimple)
                {
                    locatingError = esriLocatingError.esriLocatingCannotFindLocation;
                }
                else
                {
                    locatingError = esriLocatingError.esriLocatingRouteMeasuresNull;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same loop as locatePoint but for subcurves between two measures. A result of type Line
        /// keeps only the first matching part; any other type, such as the Polyline from Locate,
        /// collects every part's subcurve.
        /// </summary>
        private void locatePolyline(IEnumGeometry enumRoutes, IRouteLocation location, IGeometry eventShp,
                                    ref esriLocatingError locatingError)
        {
            locatingError = esriLocatingError.esriLocatingOK;
            IRouteMeasureLineLocation measureLineLocation = (IRouteMeasureLineLocation)location;
            if (double.IsNaN(measureLineLocation.FromMeasure) || double.IsNaN(measureLineLocation.ToMeasure))
            {
                locatingError = esriLocatingError.esriLocatingInvalidMeasure;
                return;
            }

            // Both measures are converted separately into the route unit; their order is passed on
            // as given.
            double fromMeas = measureLineLocation.FromMeasure.ConvertUnits(location.MeasureUnit, MeasureUnit);
            double toMeas = measureLineLocation.ToMeasure.ConvertUnits(location.MeasureUnit, MeasureUnit);

            double offset = location.LateralOffset;
            if (offset != 0 && location is IRouteLocation2 && ((IRouteLocation2)location).MDirectionOffsetting)
            {
                offset *= -1;
            }

            var eventGeoms = (IGeometryCollection)eventShp;
            bool gotOutput = false;
            esriLocatingError errorCode = esriLocatingError.esriLocatingCannotFindLocation;
            esriLocatingError errorReported = esriLocatingError.esriLocatingOK;
            // Compared with esriGeometryLine, a single segment, so a Polyline from Locate or
            // CreateEventShape always takes the collecting branch.
            bool returnMany = eventShp.GeometryType != esriGeometryType.esriGeometryLine;
            enumRoutes.Reset();
            IGeometry geom;
            IGeometryCollection subcurve = null;
            while ((geom = enumRoutes.Next()) != null)
            {
                if (geom.IsEmpty)
                {
                    errorCode = esriLocatingError.esriLocatingRouteShapeEmpty;
                    continue;
                }

                bool flag = queryLineAtRouteMeasures(geom as IPolyline, fromMeas, toMeas, offset, out subcurve, out errorCode);
                if (flag && subcurve != null)
                {
                    ((IGeometry)subcurve).Project(eventShp.SpatialReference);
                    gotOutput = true;
                    // errorCode can hold a partial-match status here, so a located line may still
                    // report FromPartialMatch or similar.
                    errorReported = errorCode;
                    if (!returnMany)
                        break;
                    else
                        eventGeoms.AddGeometryCollection(subcurve);
                }
            }
            if (gotOutput)
            {
                locatingError = errorReported;
            }

            else
            {
                locatingError = errorCode;
                return;
            }

            if (!returnMany)
            {
                ((IClone)eventShp).Assign((IClone)subcurve.Geometry[0]);
                return;
            }
            // SimplifyNetwork runs only with two or more parts, merging touching subcurves from
            // different route parts into one network.
            if (eventGeoms.GeometryCount > 1)
            {
                ((IPolyline)eventGeoms).SimplifyNetwork();
            }
        }

        /// <summary>
        /// Extracts the subcurve between the two measures and offsets it when needed, then turns
        /// the relation codes into an error. Empty routes, non-simple Ms, and ranges lying wholly
        /// before or after the route return false; ranges that reach past one or both ends still
        /// return true with a partial-match status.
        /// </summary>
        private static bool queryLineAtRouteMeasures(IPolyline routeGeometry, double fromMeasure, double toMeasure,
                                                     double offset, out IGeometryCollection eventShape,
                                                     out esriLocatingError locatingError)
        {
            locatingError = esriLocatingError.esriLocatingOK;
            eventShape = null;
            IMSegmentation2 seg2 = (IMSegmentation2)routeGeometry;
            int fromRelation = 0;
            int toRelation = 0;
            // The relation outputs are set for both measures and compared with the MRelation
            // constants below.
            IGeometryCollection geoms = seg2.GetSubcurveBetweenMsEx(fromMeasure, toMeasure, ref fromRelation, ref toRelation);
            if (geoms == null || geoms.GeometryCount == 0)
            {
                locatingError = esriLocatingError.esriLocatingCannotFindLocation;
                return false;
            }

            IGeometryCollection offsetGeom;
            // A non-zero offset builds a new M-aware polyline parallel to the subcurve, with Z
            // taken from the subcurve; with zero offset the subcurve is used unchanged.
            if (offset != 0)
            {
                offsetGeom = new PolylineClass();
                ((IMAware)offsetGeom).MAware = true;
                ((IZAware)offsetGeom).ZAware = ((IZAware)geoms).ZAware;
                ((IConstructCurve)offsetGeom).ConstructOffset((IPolycurve)geoms, offset, Type.Missing, Type.Missing);
            }
            else
            {
                offsetGeom = geoms;
            }

            // The empty-route case is checked first, so an empty route never reports a non-simple
            // error.
            if (fromRelation == MRelationEmptyRoute)
            {
                locatingError = esriLocatingError.esriLocatingRouteShapeEmpty;
                return false;
            }
            if (fromRelation == MRelationNonSimpleFromTo ||
                toRelation == MRelationNonSimpleFromTo ||
                fromRelation == MRelationNonSimple ||
                toRelation == MRelationNonSimple)
            {
                locatingError = esriLocatingError.esriLocatingRouteMeasuresNull;
                return false;
            }

            // Both ends on the same side outside the route means no overlap; from before the start
            // and to after the end is only a partial match.
            if ((fromRelation == MRelationBeforeBeginning &&
                 toRelation == MRelationBeforeBeginning) ||
                (fromRelation == MRelationAfterEnd &&
                 toRelation == MRelationAfterEnd))
            {
                locatingError = esriLocatingError.esriLocatingCannotFindExtent;
                return false;
            }
            // Example: from before the start and to inside gives FromPartialMatch; both outside on
            // opposite sides gives FromToPartialMatch.
            if (fromRelation != MRelationInside &&
                toRelation != MRelationInside)
            {
                locatingError = esriLocatingError.esriLocatingFromToPartialMatch;
            }
            else if (fromRelation != MRelationInside)
            {
                locatingError = esriLocatingError.esriLocatingFromPartialMatch;
            }
            else if (toRelation != MRelationInside)
            {
                locatingError = esriLocatingError.esriLocatingToPartialMatch;
            }

            // An empty offset result fails only when no partial match was recorded; with a partial
            // status it is returned as success.
            if (offsetGeom.GeometryCount == 0 && locatingError == esriLocatingError.esriLocatingOK)
            {
                locatingError = esriLocatingError.esriLocatingInvalidLocation;
                return false;
            }

            eventShape = offsetGeom;
            return true;
        }
        #endregion

        #region IRouteEventLocatorImpl Members

        /// <summary>
        /// Returns a set of the features with this route ID, also matching RouteWhereClause when
        /// set; a null ID or one with empty text gives an empty set without querying.
        /// </summary>
        public ESRI.ArcGIS.esriSystem.ISet GetRouteFeatures(object rid)
        {
            if (rid == null || string.IsNullOrEmpty(rid.ToString()))
            {
                return new SetClass();
            }

            using (ComReleaser comReleaser = new ComReleaser())
            {
                IQueryFilter queryFilter = new QueryFilterClass();
                // Uses the delimited field name worked out in the constructor, not the plain name
                // that getRIDGeometries uses.
                queryFilter.WhereClause = RouteIDFieldNameDelimited + " = ";
                if (RouteIDIsString)
                {
                    // Apostrophes are doubled for SQL, so A'1 becomes 'A''1'.
                    queryFilter.WhereClause = queryFilter.WhereClause + "'" + rid.ToString().Replace("'", "''") + "'";
                }
                else
                {
                    // Non-string IDs are appended through their default ToString text.
                    queryFilter.WhereClause += rid;
                }

                if (!string.IsNullOrEmpty(RouteWhereClause))
                    queryFilter.WhereClause = queryFilter.WhereClause + " And (" + RouteWhereClause + ")";

                // A non-recycling cursor gives a separate feature object per row, which the set
                // needs to hold each one.
                IFeatureCursor featureCursor = RouteFeatureClass.Search(queryFilter, false);
                comReleaser.ManageLifetime(featureCursor);

                IFeature feature;
                ISet set = new SetClass();
                while ((feature = featureCursor.NextFeature()) != null)
                {
                    set.Add(feature);
                }
                return set;
            }
        }

        /// <summary>
        /// Copies a clone of each source field in order, then adds the optional error field and
        /// lastly the geometry field. The geometry field's type comes from the event properties and
        /// its spatial reference and Z setting from the route class, so rows match shapes from
        /// CreateEventShape.
        /// </summary>
        public IFields ConstructEventRowFields(IRouteEventProperties eventProperties,
                                               string shapeFieldName, IFields sourceFields)
        {
            IFieldsEdit flds = new FieldsClass();

            for (int i = 0; i < sourceFields.FieldCount; i++)
            {
                IField fld = sourceFields.Field[i];

                flds.AddField(fld.Clone());
            }

            IRouteEventProperties2 rep = eventProperties as IRouteEventProperties2;
            if (rep != null && rep.AddErrorField)
            {
                // The error field is a nullable, editable string of length 50.
                flds.AddField(createField(rep.ErrorFieldName, esriFieldType.esriFieldTypeString, 50));
            }

            IFieldEdit shpFld = new FieldClass();
            shpFld.Name = shapeFieldName;
            shpFld.Length = 0;
            shpFld.Precision = 0;
            shpFld.Scale = 0;
            shpFld.IsNullable = false;
            shpFld.Editable = false;
            shpFld.Type = esriFieldType.esriFieldTypeGeometry;

            IGeometryDef geomDef = new GeometryDefClass();
            IGeometryDefEdit geomDefEdit = (IGeometryDefEdit)geomDef;
            shpFld.GeometryDef = geomDef;

            geomDefEdit.GeometryType = ((IREPropertiesImpl)eventProperties).GeometryType;
            geomDefEdit.SpatialReference = SpatialReference;
            geomDefEdit.HasM = true;
            geomDefEdit.HasZ = HasZs;
            geomDefEdit.GridCount = 1;
            // One spatial grid level of size 0 is declared for the new geometry definition.
            geomDefEdit.set_GridSize(0, 0);

            flds.AddField(shpFld);

            return flds;
        }
        #endregion

        #region IRouteEventLocatorImpl Members

        public IEnumBSTR GetRouteAnomaliesFromCursor(IFeatureCursor pFeatCursor)
        {
            System.NotImplementedException ex = new System.NotImplementedException();
            Logger.WarnException("RouteMultiMeasureLocator.GetRouteAnomaliesFromCursor", ex);
            throw ex;
        }
        #endregion
        
        #region private methods

        /// <summary>
        /// Builds an editable field. Length is set only when positive, OID and GlobalID fields are
        /// never nullable whatever allowNulls says, and the geometry definition is used only for
        /// geometry fields.
        /// </summary>
        private static IField createField(string name, esriFieldType fieldType,
                                          int length, IGeometryDef geometryDefinition = null,
                                          bool allowNulls = true)
        {
            IFieldEdit shpFld = new FieldClass();
            shpFld.Name = name;

            shpFld.Type = fieldType;

            if (length > 0)
            {
                shpFld.Length = length;
            }

            switch (fieldType)
            {
                case esriFieldType.esriFieldTypeOID:
                case esriFieldType.esriFieldTypeGlobalID:
                    shpFld.IsNullable = false;
                    break;
                default:
                    shpFld.IsNullable = allowNulls;
                    break;
            }
            shpFld.Editable = true;

            if (geometryDefinition != null && fieldType == esriFieldType.esriFieldTypeGeometry)
            {
                shpFld.GeometryDef = geometryDefinition;
            }

            return shpFld;
        }

        #endregion
    }


}

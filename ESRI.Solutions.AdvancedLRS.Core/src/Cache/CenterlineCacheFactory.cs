using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ComReleaser = ESRI.Solutions.AdvancedLRS.Core.Utils.ComReleaser;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.Solutions.AdvancedLRS.Core.Cache
{
    /// <summary>
    /// A factory providing shape geometries from a centerline id.
    /// The shapes are kept in a cache based on a list of route ids
    /// for efficient performance.
    /// </summary>
    internal class CenterlineCacheFactory : IDisposable
    {
        private CenterlineShapes _centerlineShapeCollection;
        private readonly List<string> _routeIds;

        /// <summary>
        /// When getting centerlines from a list of centerline ids, the WhereClause needs to be
        /// divided into blocks to limit the SQL statement size. As of v.9.3 the current
        /// maximum WhereClause is 4000 characters. This is based on 36 for the
        /// Guid size using a multiple of that size plus space for ","s and brackets.
        /// </summary>
        private const int NumberOfIdsPerLoop = 950;

        /// <summary>
        /// Initialize a CenterlineCacheFactory
        /// </summary>
        /// <param name="routeIds">Identifies the current list of route ids to be retrieved into the Centerline Shapes cache</param>
        public CenterlineCacheFactory(List<string> routeIds)
        {
            // The list is kept by reference. Changes made to it before the first GetShape affect
            // which roadways are fetched.
            _routeIds = routeIds;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~CenterlineCacheFactory()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose managed and unmanaged resources
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // The same cleanup runs from Dispose and from the finalizer. The disposing flag does
            // not change it.
            EmptyCache();
        }

        /// <summary>
        /// Method to fetch an entire centerline cache
        /// </summary>
        /// <param name="lrs">Identifies the LRS </param>
        /// <returns>CenterlineShapes, which is a wrapper for an in memory cache dictionary</returns>
        private CenterlineShapes fetchCenterlineCache(Lrs lrs)
        {
            var centerlinesCache = new CenterlineShapes();

            using (var comReleaser = new ComReleaser())
            {
                // Only the object id, shape and roadway id fields are requested, which is all the
                // cache needs.
                IQueryFilter queryFilter = new QueryFilterClass
                {
                    SubFields = lrs.CenterlineFeatureClass.OIDFieldName + "," +
                                lrs.CenterlineFeatureClass.ShapeFieldName + "," +
                                lrs.FieldNames.Centerline.RoadwayId
                };

                comReleaser.ManageLifetime(queryFilter);

                // Configure the query to match the centerlines' sequences
                List<Guid> roadwayIds = null;
                if (!_routeIds.IsEmpty())
                {
                    // With no route ids, roadwayIds stays null and the single loop pass below
                    // reads every centerline without a where clause.
                    roadwayIds = getRoadwayIdsToCache(lrs, _routeIds);
                }

                // Define the size here to keep the centerlines process sizes

                int loopSize = 1;
                if (roadwayIds != null)
                {
                    // For example, 2000 roadway ids give Math.Ceiling(2000 / 950.0) = 3 queries.
                    // If the route ids matched no sequence records, the list is empty, loopSize is
                    // 0 and nothing is read.
                    loopSize = Convert.ToInt32(Math.Ceiling(roadwayIds.Count / ((double)NumberOfIdsPerLoop)));
                }

                // Using "for" looping here to decrease the size of the in clause
                for (int i = 0; i < loopSize; i++)
                {
                    if (!roadwayIds.IsEmpty())
                    {
                        queryFilter.WhereClause = lrs.FieldNames.Centerline.RoadwayId + " in (" +
                                                  roadwayIds.AsCommaSeparatedString(
                                                      i * NumberOfIdsPerLoop, (i + 1) * NumberOfIdsPerLoop) + ")";
                    }

                    // The cursor is a recycling cursor, so NextFeature reuses the same feature
                    // object. That is why ShapeCopy is stored below rather than Shape.
                    IFeatureCursor featureCursor = lrs.CenterlineFeatureClass.Search(queryFilter, true);

                    comReleaser.ManageLifetime(featureCursor);

                    int roadwayFieldIndex = lrs.CenterlineFeatureClass.Fields.FieldIndex(lrs.FieldNames.Centerline.RoadwayId);

                    IFeature feature;
                    while ((feature = featureCursor.NextFeature()) != null)
                    {
                        Guid? roadwayId = feature.get_Value(roadwayFieldIndex).ToNullableGuid();
                        // Centerlines with a null roadway id are skipped. Add overwrites by key,
                        // so when several centerlines share a roadway id, only the last one read
                        // is kept.
                        if (roadwayId != null)
                        {
                            centerlinesCache.Add((Guid)roadwayId, feature.ShapeCopy as IPolyline);
                        }
                    }
                }
            }

            return centerlinesCache;
        }

        /// <summary>
        /// Calculate the roadwayIds in the cache, this is necessary since some centerlines don't
        /// have any route identifiers because they are grouped out of route identifier assignment.
        /// </summary>
        /// <param name="lrs">Identifies the LRS </param>
        /// <param name="routeIds">Route Ids to be used in getting the roadway identifiers</param>
        /// <returns>List of roadway identifiers.</returns>
        private static List<Guid> getRoadwayIdsToCache(Lrs lrs, List<string> routeIds)
        {
            if (routeIds.IsEmpty()) return null;

            var tableCenterlineSequence = new CenterlineSequenceRepository(lrs) { TemporalViewDate = null };
            // The set removes roadway ids that occur in several sequence records or in more than
            // one batch.
            var roadwayIds = new HashSet<Guid>();

            using (var comReleaser = new ComReleaser())
            {
                var queryFilter = new QueryFilterClass();
                comReleaser.ManageLifetime(queryFilter);

                int loopSize = Math.Ceiling(routeIds.Count / (double)NumberOfIdsPerLoop).ToInt();
                for (int i = 0; i < loopSize; i++)
                {
                    queryFilter.WhereClause = lrs.FieldNames.CenterlineSequence.RouteId +
                                              " in (" +
                                              routeIds.AsCommaSeparatedString(i * NumberOfIdsPerLoop, (i + 1) * NumberOfIdsPerLoop) +
                                              ")";

                    var csRecords = tableCenterlineSequence.GetMultipleAsList(queryFilter, true);
                    foreach (var csRecord in csRecords)
                    {
                        if (csRecord.RoadwayId.HasValue)
                        {
                            roadwayIds.Add(csRecord.RoadwayId.Value);
                        }
                    }

                    csRecords.Clear();
                }
            }

            return roadwayIds.ToList();
        }

        /// <summary>
        /// Clean up the cache
        /// </summary>
        internal void EmptyCache()
        {
            if (_centerlineShapeCollection != null)
            {
                _centerlineShapeCollection.Dispose(true);
                _centerlineShapeCollection = null;
            }

            // A full garbage collection is forced on every call, including when no cache was ever
            // loaded.
            GC.Collect();
        }

        /// <summary>
        /// Method to get a Polyline based on a roadwayId
        /// </summary>
        /// <param name="lrs">Identifies the LRS </param>
        /// <param name="roadwayId">The roadwayId to be tested for.</param>
        /// <returns>Polyline that was in the cache; null if there are no matches.</returns>
        public IPolyline GetShape(Lrs lrs, Guid roadwayId)
        {
            // A null LRS or an empty Guid returns null without loading anything.
            if (lrs == null || roadwayId.Equals(Guid.Empty)) return null;

            if (_centerlineShapeCollection == null)
            {
                // The first call loads the whole cache using this LRS. Later calls reuse it
                // whatever LRS they pass, until EmptyCache.
                _centerlineShapeCollection = fetchCenterlineCache(lrs);
            }

            IPolyline polyline;
            if (_centerlineShapeCollection != null && _centerlineShapeCollection.TryGetShape(roadwayId, out polyline))
            {
                return polyline;
            }
            return null;
        }

        #region Nested type: CenterlineShapes
        /// <summary>
        /// Polylines keyed by roadway id. Dispose(true) releases the COM geometry of each entry
        /// before removing it.
        /// </summary>
        private class CenterlineShapes
        {
            private readonly Dictionary<Guid, IPolyline> _geometries;

            public CenterlineShapes()
            {
                _geometries = new Dictionary<Guid, IPolyline>();
            }

            ~CenterlineShapes()
            {
                try
                {
                    Dispose(true);
                }

#pragma warning disable 168
                catch { }
#pragma warning restore 168
            }

            public void Add(Guid roadwayId, IPolyline polyline)
            {
                _geometries[roadwayId] = polyline;
            }

            /// <summary>
            /// With final set, each stored polyline is released and then removed. The keys are
            /// copied first because removing entries while enumerating Keys would throw. Without
            /// final, the entries are only cleared.
            /// </summary>
            public void Dispose(Boolean final)
            {
                if (!_geometries.IsEmpty())
                {
                    // During finalization, it is possible for the dictionary to be garbage collected before this instance.
                    // Therefore, this code should not access the dictionary unless it is certain it is still alive.
                    if (final)
                    {
                        var keys = new List<Guid>(_geometries.Keys);

                        for (int i = 0; i < keys.Count; i++)
                        {
                            Guid roadwayId = keys[i];
                            IPolyline polyline = _geometries[roadwayId];
                            if (polyline != null)
                            {
                                // GetShape hands out these same polyline objects, so a shape
                                // obtained earlier should not be used after the cache is emptied.
                                polyline.FinalReleaseComObject();
                            }

                            _geometries.Remove(roadwayId);
                        }
                    }

                    _geometries.Clear();
                }
            }

            #region Internal Methods

            public bool TryGetShape(Guid roadwayId, out IPolyline polyline)
            {
                return _geometries.TryGetValue(roadwayId, out polyline);
            }
            #endregion
        }
        #endregion
    }
}

/*
 * Builds the parameters for an attribute-set query. It produces two things: the non-geometry,
 * non-LRS fields of each event feature class, and for every route in the target network the
 * measure ranges that lie outside logical and physical gaps. The constructor parses the attribute
 * set first, then reads network features from the layer's selection or from a filtered search. It
 * groups cloned shapes by temporal view date and route ID in two parallel caches. After every 1000
 * accepted features, the caches are filled with calibration points, turned into gap-free ranges
 * merged per route, and then cleared. Locations are finally emitted in sorted route ID order, with
 * zero-length ranges dropped.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.Transportation.DataValidation.UI.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ESRI.Solutions.Transportation.DataValidation.UI.TempUtils
{
  internal class QueryAttributeSetParameters
  {
    /// <summary>
    /// Serves two purposes: the number of accepted network features collected before the caches are
    /// processed, and the number of route IDs put into one IN clause when calibration points are
    /// queried.
    /// </summary>
    private const int _routeBatchSize = 1000;
    /// <summary>
    /// Keyed by temporal view date, with DateTime.MinValue standing for a feature that has no
    /// dates, then by route ID. InitializeCaches keeps its keys in step with _routeCache, and
    /// PopulateCPCache fills the lists.
    /// </summary>
    private Dictionary<DateTime?, Dictionary<string, List<CalibrationPoint>>> _cpCache;
    /// <summary>
    /// Has the same keys as _cpCache and holds a clone of the first shape seen for each date and
    /// route pair.
    /// </summary>
    private Dictionary<DateTime?, Dictionary<string, IPolyline>> _routeCache;
    /// <summary>
    /// Built once, on the first read of EventLayerIds; later additions to AttributeSet do not show
    /// up in it.
    /// </summary>
    private IList<int> _eventLayerIds;
    private const string _locationsParam = "locations";
    private const string _routeIdParam = "routeId";
    private const string _routeIdsParam = "routeIds";
    private const string _measureParam = "measure";
    private const string _fromMeasureParam = "fromMeasure";
    private const string _toMeasureParam = "toMeasure";
    private const string _attributeSetParam = "attributeSet";
    private const string _layerIdParam = "layerId";
    private const string _fieldsParam = "fields";
    private const string _outSRParam = "outSR";
    public readonly List<AttributeSetLayerFields> AttributeSet = new List<AttributeSetLayerFields>();
    public List<RouteMeasureLocation> Locations = new List<RouteMeasureLocation>();
    public ISpatialReference OutputSpatialReference;
    /// <summary>
    /// Stays polyline unless ParseLocations finds that the first location carries a single Measure.
    /// </summary>
    public esriGeometryType GeometryType = esriGeometryType.esriGeometryPolyline;

    public QueryAttributeSetParameters(IList<EventFeatureClassLrsProperties> eventFeatureClassLrsPropertiesList,
                                       IFeatureLayer targetNetworkLayer,
                                       Lrs targetNetworkLrs,
                                       Network targetNetwork,
                                       IQueryFilter targetNetworkQf)
    {
      ParseAttributeSet(eventFeatureClassLrsPropertiesList, targetNetworkLrs);
      ParseLocations(targetNetworkLayer, targetNetworkLrs, targetNetwork, targetNetworkQf);
    }

    private void ParseLocations(IFeatureLayer targetNetworkLayer, Lrs targetNetworkLrs, Network targetNetwork, IQueryFilter targetNetworkQf)
    {
      var routeIdToMeasures = CreateRouteIdToMeasures(targetNetworkLayer, targetNetworkLrs, targetNetwork, targetNetworkQf);
      // Routes are visited in the default string sort order, so Locations is grouped by route ID
      // however the features were read.
      var sortedRouteIds = routeIdToMeasures.Keys.ToList();
      sortedRouteIds.Sort();
      foreach (var routeId in sortedRouteIds)
      {
        foreach (var measures in routeIdToMeasures[routeId])
        {
          // Drops zero-length ranges, such as 0..0 produced when a gap starts exactly at the
          // route's minimum measure.
          if (measures.FromMeasure.HasValue && measures.ToMeasure.HasValue && measures.FromMeasure == measures.ToMeasure) { continue; }
          var location = new RouteMeasureLocation()
          {
            RouteId = routeId,
            Measure = measures.Measure,
            FromMeasure = measures.FromMeasure,
            ToMeasure = measures.ToMeasure
          };
          Locations.Add(location);
        }
      }
      // Only the first location is checked, so the geometry type assumes every location is of the
      // same kind.
      if (Locations.Count > 0 && Locations[0].Measure != null)
      {
        GeometryType = esriGeometryType.esriGeometryPoint;
      }
    }

    private IDictionary<string, IList<Measures>> CreateRouteIdToMeasures(IFeatureLayer targetNetworkLayer,
                                                                         Lrs targetNetworkLrs,
                                                                         Network targetNetwork,
                                                                         IQueryFilter targetNetworkQf)
    {
      // Both caches are recreated on each call so that no entries carry over from an earlier
      // build.
      _cpCache = new Dictionary<DateTime?, Dictionary<string, List<CalibrationPoint>>>();
      _routeCache = new Dictionary<DateTime?, Dictionary<string, IPolyline>>();
      var routeIdToMeasures = new Dictionary<string, IList<Measures>>();
      var networkFC = DynamicFeatureClass.GetNetworkFeatureClass(targetNetworkLrs, targetNetwork);
      using (var com = new ComReleaser())
      {
        IQueryFilter qf = new QueryFilterClass();
        // Only the route ID, shape and date fields are fetched; the values read below must come
        // from these fields.
        qf.SubFields = targetNetwork.PersistedFeatureClassRouteIdFieldName + "," + networkFC.ShapeFieldName + "," + targetNetwork.FromDateFieldName + "," + targetNetwork.ToDateFieldName;
        var fs = targetNetworkLayer as IFeatureSelection;
        IFeatureCursor fCursor;
        // A non-empty selection takes precedence, and in that case the caller's query filter is
        // ignored.
        if (fs != null && fs.SelectionSet.Count > 0)
        {
          ICursor cursor;
          fs.SelectionSet.Search(qf, true, out cursor);
          fCursor = cursor as IFeatureCursor;
        }
        else
        {
          // Only the where clause is copied, so the restricted SubFields set above still applies.
          if (targetNetworkQf != null && targetNetworkQf.WhereClause.Length > 0) { qf.WhereClause = targetNetworkQf.WhereClause; }
          fCursor = networkFC.Search(qf, true);
        }
        com.ManageLifetime(qf);
        com.ManageLifetime(fCursor);

        IFeature feature;
        var count = 0;
        while ((feature = fCursor.NextFeature()) != null)
        {
          var shape = feature.Shape as IPolyline;
          // Null, empty or non-M-aware shapes cannot yield measure ranges, so they are skipped
          // without counting toward the batch.
          if (shape.IsNullOrEmpty() || !shape.IsMAware()) { continue; }
          var value = feature.get_Value(networkFC.FindField(targetNetwork.PersistedFeatureClassRouteIdFieldName));
          if (value == DBNull.Value) { continue; }
          var routeId = value.ToString();
          var fromDate = feature.get_Value(networkFC.FindField(targetNetwork.FromDateFieldName)).ToNullableDateTime();
          var toDate = feature.get_Value(networkFC.FindField(targetNetwork.ToDateFieldName)).ToNullableDateTime();
          // Uses the from date if present, otherwise a time 5 seconds before the to date; for
          // example, a to date of 12:00:00 gives 11:59:55. With no dates at all the result is
          // null.
          var tvd = fromDate.HasValue || toDate.HasValue 
                  ? (DateTime?)(fromDate ?? toDate.Value.AddSeconds(-5)) 
                  : null;
          InitializeCaches(shape, tvd, routeId);
          // Each accepted feature counts toward the batch; at 1000 the caches are processed and
          // emptied to bound memory.
          if (++count == _routeBatchSize)
          {
            PopulateAndClear(routeIdToMeasures, networkFC, targetNetworkLrs, targetNetwork);
            count = 0;
          }
        }
        // Flushes the last partial batch, for example the final 250 features when 2250 were
        // accepted.
        if (count > 0) { PopulateAndClear(routeIdToMeasures, networkFC, targetNetworkLrs, targetNetwork); }
      }
      return routeIdToMeasures;
    }

    /// <summary>
    /// do the logical computing as it's far faster to do it all at once instead of one route at a time
    /// </summary>
    private void PopulateAndClear(Dictionary<string, IList<Measures>> routeIdToMeasures, 
                                  IFeatureClass targetNetworkFC, Lrs targetNetworkLrs, Network targetNetwork)
    {
      // Calibration points must be loaded before gaps are computed; clearing afterwards frees the
      // clones and calibration point objects before the next batch starts.
      PopulateCPCache(targetNetworkLrs, targetNetwork);
      PopulateRouteIdToMeasures(routeIdToMeasures, targetNetworkFC, targetNetworkLrs.CalibrationPointFeatureClass);
      _cpCache.Clear();
      _routeCache.Clear();
    }

    private void InitializeCaches(IPolyline shape, DateTime? tvd, string routeId)
    {
      // Dictionary does not accept a null key, so undated features are filed under
      // DateTime.MinValue, which PopulateCPCache turns back into null.
      if (tvd == null) { tvd = DateTime.MinValue; }
      // The cursor was opened with recycling, so the feature's geometry may be reused by the next
      // NextFeature call; a clone keeps it valid.
      var clone = shape.Clone();
      //caches already have tvd, so add routeId and its associated keys
      if (_cpCache.ContainsKey(tvd))
      {
        var tvdCPCache = _cpCache[tvd];
        var tvdRouteCache = _routeCache[tvd];
        // If a route ID repeats under the same date, only the first shape is kept and later ones
        // are ignored.
        if (!tvdCPCache.ContainsKey(routeId))
        {
          tvdCPCache.Add(routeId, new List<CalibrationPoint>());
          tvdRouteCache.Add(routeId, clone);
        }
      }
      //caches don't have tvd, so add both tvd and routeId along with all associated keys
      else
      {
        var routeIdToCPs = new Dictionary<string, List<CalibrationPoint>>();
        routeIdToCPs.Add(routeId, new List<CalibrationPoint>());
        _cpCache.Add(tvd, routeIdToCPs);
        var routeIdToGeom = new Dictionary<string, IPolyline>();
        routeIdToGeom.Add(routeId, clone);
        _routeCache.Add(tvd, routeIdToGeom);
      }
    }

    /// <summary>
    /// For each cached date and route, it joins the logical gaps from calibration points with the
    /// physical gaps from the geometry and sorts them. It then adds the ranges between gaps,
    /// bounded by the route's MMin and MMax. For example, MMin 0, MMax 10 and gaps 2–3 and 6–7 give
    /// 0–2, 3–6 and 7–10. Ranges merge into the route's list, so routes seen under several dates or
    /// batches accumulate.
    /// </summary>
    private void PopulateRouteIdToMeasures(Dictionary<string, IList<Measures>> routeIdToMeasures, 
                                          IFeatureClass networkFC, IFeatureClass calibrationPointFC)
    {
      var xyTolerance = networkFC.GetXYTolerance();
      var mTolerance = networkFC.GetMTolerance();

      foreach (var kvp in _cpCache)
      {
        var tvd = kvp.Key;
        var routeIdToCPs = kvp.Value;
        var routeIdToGeom = _routeCache[tvd];
        foreach (var kvp2 in routeIdToCPs)
        {
          var routeId = kvp2.Key;
          var cps = kvp2.Value;
          var route = routeIdToGeom[routeId];

          var logicalGaps = GenericUtils.GetLogicalGaps(cps, calibrationPointFC);
          var physicalGaps = GenericUtils.GetPhysicalGaps(route, mTolerance, xyTolerance);
          logicalGaps.AddRange(physicalGaps);
          logicalGaps.Sort();
          if (!routeIdToMeasures.ContainsKey(routeId))
          {
            routeIdToMeasures[routeId] = new List<Measures>();
          }
          var measuresList = routeIdToMeasures[routeId];
          // The cast provides MMin and MMax, the outer bounds for the first and last ranges.
          var seg = route as IMSegmentation4;
          if (logicalGaps.Count > 0)
          {
            CombineMeasures(measuresList, new Measures(null, seg.MMin, logicalGaps[0].FromMeasure));
            for (var i = 0; i < logicalGaps.Count - 1; ++i)
            {
              CombineMeasures(measuresList, new Measures(null, logicalGaps[i].ToMeasure, logicalGaps[i + 1].FromMeasure));
            }
            CombineMeasures(measuresList, new Measures(null, logicalGaps[logicalGaps.Count - 1].ToMeasure, seg.MMax));
          }
          else //no gaps at all, so add the entire range
          {
            CombineMeasures(measuresList, new Measures(null, seg.MMin, seg.MMax));
          }
          // Emptying the inner collections as each route is handled releases calibration points
          // before the whole batch ends.
          cps.Clear();
          route = null;
        }
        routeIdToCPs.Clear();
        routeIdToGeom.Clear();
      }
    }

    /// <summary>
    /// a lot going on in here, but we want to clear out the cp feature objects as we go along.
    /// otherwise, we have too many feature objects, which is a bad thing.  oh, and performance.
    /// </summary>
    private void PopulateCPCache(Lrs lrs, Network network)
    {
      // Keys are copied because the loop reads the dictionary while adding calibration points to
      // its lists.
      var keys = new List<DateTime?>(_cpCache.Keys);
      for (int i = 0; i < keys.Count; ++i)
      {
        var key = keys[i];
        var routeIdToCPs = _cpCache[key];
        var routeIds = new List<string>(routeIdToCPs.Keys);
        var isString = lrs.CalibrationPointFeatureClass.Fields.IsStringFieldType(lrs.FieldNames.CalibrationPoint.RouteId);
        using (var com = new ComReleaser())
        {
          var cpRepo = new CalibrationPointRepository(lrs, false);
          // Each date group is queried at its own view date, and the undated group is queried with
          // no view date.
          cpRepo.TemporalViewDate = key == DateTime.MinValue ? null : key;
          var cpList = new List<CalibrationPoint>();
          // Route IDs go into IN clauses of at most 1000 at a time; for example, 2300 IDs take
          // three queries covering 0–999, 1000–1999 and 2000–2299.
          for (var j = 0; j < routeIds.Count; j += _routeBatchSize)
          {
            IQueryFilter qf = new QueryFilterClass();
            com.ManageLifetime(qf);
            qf.WhereClause = lrs.FieldNames.CalibrationPoint.NetworkId + " = " + network.NetworkId + " AND " +
              routeIds.BuildSqlInClause(j, Math.Min(j + _routeBatchSize, routeIds.Count), lrs.FieldNames.CalibrationPoint.RouteId, isString);

            cpList.AddRange(cpRepo.GetMultipleAsList(qf, true, null, 100));
          }
          foreach (var cp in cpList)
          {
            // Calibration points for routes outside this batch's cache are discarded.
            if (routeIdToCPs.ContainsKey(cp.RouteId)) { routeIdToCPs[cp.RouteId].Add(cp); }
          }
        }
      }
    }

    private IList<string> GetReferentFieldNames(EventTable table)
    {
      IList<string> referentFieldNames = new List<string>();
      if (!string.IsNullOrEmpty(table.FromReferentLocationFieldName)) { referentFieldNames.Add(table.FromReferentLocationFieldName); }
      if (!string.IsNullOrEmpty(table.FromReferentMethodFieldName)) { referentFieldNames.Add(table.FromReferentMethodFieldName); }
      if (!string.IsNullOrEmpty(table.FromReferentOffsetFieldName)) { referentFieldNames.Add(table.FromReferentOffsetFieldName); }
      // Point events have no to-referent fields, so only the from fields are excluded for them.
      if (table.IsPointEvent) { return referentFieldNames; }
      if (!string.IsNullOrEmpty(table.ToReferentLocationFieldName)) { referentFieldNames.Add(table.ToReferentLocationFieldName); }
      if (!string.IsNullOrEmpty(table.ToReferentMethodFieldName)) { referentFieldNames.Add(table.ToReferentMethodFieldName); }
      if (!string.IsNullOrEmpty(table.ToReferentOffsetFieldName)) { referentFieldNames.Add(table.ToReferentOffsetFieldName); }
      return referentFieldNames;
    }

    private IList<esriFieldType> GetUnsupportedDataTypes()
    {
      return new List<esriFieldType> { esriFieldType.esriFieldTypeGeometry,
                                       esriFieldType.esriFieldTypeBlob,
                                       esriFieldType.esriFieldTypeRaster,
                                       esriFieldType.esriFieldTypeXML };
    }

    private IList<string> GetSpecialFieldNames(EventTable table)
    {
      // Names are upper-cased so that ParseAttributeSet can compare them case-insensitively; route
      // ID and from-measure names are expected to be non-null.
      IList<string> specialFieldNames = new List<string> { table.RouteIdFieldName.ToUpper(), table.FromMeasureFieldName.ToUpper() };
      if (!string.IsNullOrEmpty(table.ToMeasureFieldName)) { specialFieldNames.Add(table.ToMeasureFieldName.ToUpper()); }
      return specialFieldNames;
    }

    private void ParseAttributeSet(IList<EventFeatureClassLrsProperties> eventFeatureClassLrsPropertiesList, Lrs lrs)
    {
      // LayerId is the index in the input list, so AttributeSet lines up position-for-position
      // with the event feature classes.
      for (var i = 0; i < eventFeatureClassLrsPropertiesList.Count; i++)
      {
        try
        {
          var table = eventFeatureClassLrsPropertiesList[i].EventTable;
          var specialFieldNames = GetSpecialFieldNames(table);
          var referentFieldNames = GetReferentFieldNames(table);
          var fieldNames = new List<string>();
          var fc = lrs.FeatureWorkspace.OpenFeatureClass(lrs.UserSchemaPrefix + table.FeatureClassName.GetLocalTableName(true));
          for (var j = 0; j < fc.Fields.FieldCount; ++j)
          {
            var field = fc.Fields.get_Field(j);
            var fieldName = field.Name.ToUpper();
            // A field is kept only if its type is supported and it is not a route, measure or
            // referent field. The comparison uses upper case, but the original casing is stored.
            if (GetUnsupportedDataTypes().IndexOf(field.Type) == -1 && specialFieldNames.IndexOf(fieldName) == -1 &&
                referentFieldNames.IndexOf(fieldName) == -1)
            {
              fieldNames.Add(field.Name);
            }
          }
          var lf = new AttributeSetLayerFields()
          {
            LayerId = i,
            Fields = fieldNames
          };
          AttributeSet.Add(lf);
        }
        catch //if we get an error, GIMME NULLS!
        {
          // A failure for one event feature class still adds an entry, which keeps AttributeSet at
          // one entry per input.
          AttributeSet.Add(new AttributeSetLayerFields());
        }
      }
    }

    /// <summary>
    /// Point measures and ranges are not mixed. Once the list starts with a point measure, incoming
    /// ranges are ignored. A range is merged with the overlapping ranges already present. A point
    /// measure is added only if no equal entry exists.
    /// </summary>
    private void CombineMeasures(IList<Measures> measuresList, Measures newMeasures)
    {
      if (measuresList.Count == 0)
      {
        measuresList.Add(newMeasures);
        return;
      }
      if (measuresList[0].Measure.HasValue && !newMeasures.Measure.HasValue) { return; }
      if (!newMeasures.Measure.HasValue) { CombineMeasureRange(measuresList, newMeasures); }
      else
      {
        if (!measuresList.Contains(newMeasures)) { measuresList.Add(newMeasures); }
      }
    }

    /// <summary>
    /// A null FromMeasure means the range is open at the start, and a null ToMeasure means it is
    /// open at the end. A first entry that is open at both ends already covers the whole route.
    /// Otherwise the new range is inserted at the front, and every overlapping entry is folded into
    /// it and removed. For example, [0–2, 7–10] plus 1–8 becomes 1–10 after absorbing 7–10, then
    /// 0–10 after absorbing 0–2.
    /// </summary>
    private void CombineMeasureRange(IList<Measures> measuresList, Measures newMeasures)
    {
      var measures = measuresList[0];
      if (!measures.ToMeasure.HasValue && !measures.FromMeasure.HasValue) { return; }
      if (measuresList.Contains(newMeasures)) { return; }
      if (!newMeasures.FromMeasure.HasValue && !newMeasures.ToMeasure.HasValue)
      {
        // A range open at both ends covers everything, so it replaces the whole list.
        measuresList.Clear();
        measuresList.Add(newMeasures);
        return;
      }
      measuresList.Insert(0, newMeasures);
      // Scanning from the end toward index 1 lets entries be removed without skipping unvisited
      // ones, and it never visits the new range at index 0.
      for (var j = measuresList.Count - 1; j > 0; --j)
      {
        measures = measuresList[j];
        if (!newMeasures.FromMeasure.HasValue)
        {
          // An open-start range absorbs every entry that begins at or before its end, and takes
          // the later end or an open end.
          if (newMeasures.ToMeasure >= measures.FromMeasure)
          {
            if (!measures.ToMeasure.HasValue || measures.ToMeasure > newMeasures.ToMeasure) { newMeasures.ToMeasure = measures.ToMeasure; }
            measuresList.Remove(measures);
          }
        }
        else if (!newMeasures.ToMeasure.HasValue)
        {
          // This mirrors the open-start case: entries that end at or after the new start are
          // absorbed, and the range takes the earlier start.
          if (newMeasures.FromMeasure <= measures.ToMeasure)
          {
            if (!measures.FromMeasure.HasValue || measures.FromMeasure < newMeasures.FromMeasure) { newMeasures.FromMeasure = measures.FromMeasure; }
            measuresList.Remove(measures);
          }
        }
        else
        {
          if (newMeasures.FromMeasure > measures.ToMeasure) { continue; }
          if (newMeasures.ToMeasure < measures.FromMeasure) { continue; }
          // Entries fully inside the new range are simply removed.
          if (measures.FromMeasure >= newMeasures.FromMeasure && measures.ToMeasure <= newMeasures.ToMeasure)
          {
            measuresList.Remove(measures);
            continue;
          }
          // For an entry that extends past the new range's end, the new range takes that end, and
          // the earlier start if there is one.
          if (measures.ToMeasure > newMeasures.ToMeasure)
          {
            newMeasures.ToMeasure = measures.ToMeasure;
            if (!measures.FromMeasure.HasValue || measures.FromMeasure < newMeasures.FromMeasure) { newMeasures.FromMeasure = measures.FromMeasure; }
            measuresList.Remove(measures);
            continue;
          }
          if (measures.FromMeasure < newMeasures.FromMeasure)
          {
            newMeasures.FromMeasure = measures.FromMeasure;
            if (!measures.ToMeasure.HasValue || measures.ToMeasure > newMeasures.ToMeasure) { newMeasures.ToMeasure = measures.ToMeasure; }
          }
          measuresList.Remove(measures);
        }
      }
    }

    /// <summary>
    /// Lists the LayerId values in AttributeSet order; since LayerId is the input index, this is
    /// normally 0..n-1.
    /// </summary>
    public IList<int> EventLayerIds
    {
      get
      {
        if (_eventLayerIds == null)
        {
          _eventLayerIds = new List<int>();
          foreach (var attrSet in AttributeSet)
          {
            _eventLayerIds.Add(attrSet.LayerId);
          }
        }
        return _eventLayerIds;
      }
    }

    /// <summary>
    /// Equality is by value over all three nullable fields, which List.Contains and Remove in the
    /// merge code rely on.
    /// </summary>
    internal class Measures : IEquatable<Measures>
    {
      public double? Measure;
      public double? FromMeasure;
      public double? ToMeasure;

      public Measures(double? measure, double? fromMeasure, double? toMeasure)
      {
        Measure = measure;
        FromMeasure = fromMeasure;
        ToMeasure = toMeasure;
      }

      public override int GetHashCode()
      {
        return Measure.GetHashCode() ^ FromMeasure.GetHashCode() ^ ToMeasure.GetHashCode();
      }

      public override bool Equals(object obj)
      {
        if (obj == null) { return false; }
        if (GetType() != obj.GetType()) { return false; }
        return Equals((Measures)obj);
      }

      public bool Equals(Measures other)
      {
        return other.Measure.Equals(Measure) && other.FromMeasure.Equals(FromMeasure) && other.ToMeasure.Equals(ToMeasure);
      }
    }
  }
}

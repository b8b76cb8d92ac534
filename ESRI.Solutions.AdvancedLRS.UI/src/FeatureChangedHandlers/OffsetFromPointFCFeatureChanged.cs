/*
 * Keeps a linear-referenced point event feature in step with its reference offset parent when the
 * event's route, reference id, offset or dates are edited, and pushes edits made on a parent point
 * back to its child events. The constructor resolves the parent point feature class and the event
 * layer's field indexes, then hands them to the base class through Initialize.
 * HandleFeatureChanged acts only when a watched field changed. It then either writes the event
 * straight back or splits it across the route's temporal ranges, creating extra features for the
 * other slices. PropogateParentEventChanges reuses the same handler on every child feature that
 * matches a parent id.
 */
using System;
using System.Collections.Generic;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.UI.FeatureChangedHandlers
{
  internal class OffsetFromPointFCFeatureChanged : AbstractFeatureChanged
  {
    #region Logger

    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    #endregion Logger

    private readonly IAdvancedLrsExtension _advancedLrsExtension;
    private readonly LrsFeatureLayer _lrsFeatureLayer;
    /// <summary>
    /// Not readonly because PropogateParentEventChanges points it at each child feature in turn
    /// before rerunning the handler.
    /// </summary>
    private IRow _row;
    private readonly IRowChanges _rowChanges;
    private readonly int _ixRouteId;
    private readonly int _ixIdField;
    private readonly int _ixOffset;
    /// <summary>
    /// Stays -1, and the string flag below stays true, when no parent point feature class could be
    /// resolved.
    /// </summary>
    private readonly int _ixParentId = -1;
    private readonly bool _isParentIdFieldStringFieldType = true;
    private readonly int _ixFromDate;
    private readonly int _ixToDate;
    private readonly int _ixLocError;
    /// <summary>
    /// Not readonly because initializeOffsetFC may drop a passed-in class that is unusable and
    /// replace it with one found by name.
    /// </summary>
    private IFeatureClass _offsetFeatureClass;

    private readonly IApplication _application;

    public OffsetFromPointFCFeatureChanged(IApplication application, IAdvancedLrsExtension advancedLrsExtension, LrsFeatureLayer lrsFeatureLayer, IRow row, ITable offsetTable = null)
    {
      _application = application;
      _advancedLrsExtension = advancedLrsExtension;
      _lrsFeatureLayer = lrsFeatureLayer;
      _row = row;
      // ReSharper disable once SuspiciousTypeConversion.Global
      _rowChanges = row as IRowChanges;
      _offsetFeatureClass = offsetTable as IFeatureClass;
      IFeatureClass lrsFeatureClass = lrsFeatureLayer.FeatureLayer.FeatureClass;
      // Must run after _application and _lrsFeatureLayer are assigned, because the name lookup and
      // the workspace fallback both read them.
      initializeOffsetFC();
      _ixRouteId = lrsFeatureClass.Fields.FieldIndex(lrsFeatureLayer.EventTable.RouteIdFieldName);
      _ixIdField = lrsFeatureClass.Fields.FieldIndex(lrsFeatureLayer.EventTable.ReferenceOffsetEventIdFieldName);
      _ixOffset = lrsFeatureClass.Fields.FieldIndex(lrsFeatureLayer.EventTable.GPSReferenceOffsetFieldName);
      _ixFromDate = lrsFeatureClass.Fields.FieldIndex(lrsFeatureLayer.EventTable.FromDateFieldName);
      _ixToDate = lrsFeatureClass.Fields.FieldIndex(lrsFeatureLayer.EventTable.ToDateFieldName);
      _ixLocError = lrsFeatureClass.Fields.FieldIndex(lrsFeatureLayer.EventTable.LocErrorFieldName);
      bool isFromDateNullable = lrsFeatureClass.Fields.Field[_ixFromDate].IsNullable;
      bool isToDateNullable = lrsFeatureClass.Fields.Field[_ixToDate].IsNullable;
      if (_offsetFeatureClass != null)
      {
        _ixParentId = _offsetFeatureClass.Fields.FieldIndex(_lrsFeatureLayer.EventTable.ReferenceOffsetParentTableEventIdFieldName);
        _isParentIdFieldStringFieldType = _offsetFeatureClass.Fields.IsStringFieldType(_lrsFeatureLayer.EventTable.ReferenceOffsetParentTableEventIdFieldName);
      }
      // Passes the resolved parent class, which may be null, so the base class works with the same
      // table this handler searches.
      Initialize(row as IFeature, lrsFeatureLayer, _ixFromDate, _ixToDate, _ixLocError, isFromDateNullable, isToDateNullable, _offsetFeatureClass as ITable);
    }

    protected override bool ShouldEventBeModified()
    {
      // A field whose index is -1 is absent from the layer and counts as unchanged. The locating
      // error field is not watched, so writing it does not by itself count as a change.
      bool changedAnyFields = _ixRouteId > -1 && _rowChanges.ValueChanged[_ixRouteId] || _ixIdField > -1 && _rowChanges.ValueChanged[_ixIdField] || _ixOffset > -1 && _rowChanges.ValueChanged[_ixOffset];
      changedAnyFields = changedAnyFields || _ixFromDate > -1 && _rowChanges.ValueChanged[_ixFromDate] || _ixToDate > -1 && _rowChanges.ValueChanged[_ixToDate];
      return changedAnyFields;
    }

    public override void HandleFeatureChanged()
    {
      if (ShouldEventBeModified() == false)
        return;
      handleFeatureChanged();
    }

    private void handleFeatureChanged()
    {
      string routeId = _row.Value[_ixRouteId].ToNullableString();
      string idFieldValue = _row.Value[_ixIdField].ToNullableString();
      double? offset = _row.Value[_ixOffset].ToNullableDouble();
      DateTime? fromDate = _row.Value[_ixFromDate].ToNullableDateTime();
      DateTime? toDate = _row.Value[_ixToDate].ToNullableDateTime();
      // Without a reference id, a route id or a parent class, no location can be computed. The
      // shape is cleared and the error text records why, with a missing route id taking priority.
      if (idFieldValue.IsNullOrWhiteSpace() || routeId.IsNullOrWhiteSpace() || _offsetFeatureClass == null)
      {
        var feature = _row as IFeature;
        feature.Shape = null;
        if (_ixLocError > -1)
        {
          LocatingError locError = routeId.IsNullOrWhiteSpace() ? LocatingError.NoRouteId : LocatingError.NonGeocodeableLocation;
          _row.Value[_ixLocError] = Core.Properties.Resources.ResourceManager.GetString(locError.ToString());
        }
        return;
      }

      bool fromChanged = _ixFromDate > -1 && _rowChanges != null && _rowChanges.ValueChanged[_ixFromDate];
      bool toChanged = _ixToDate > -1 && _rowChanges != null && _rowChanges.ValueChanged[_ixToDate];
      bool routeChanged = _ixRouteId > -1 && _rowChanges != null && _rowChanges.ValueChanged[_ixRouteId];
      // Only date or route edits can change which route time ranges the event overlaps. Reference
      // id or offset edits alone take the plain update path below.
      if (fromChanged || toChanged || routeChanged)
      {
        // Prefers a network layer already in the map that has the same workspace, LRS id and
        // network id. Only if none matches is a dynamic network feature class built.
        int ix = _advancedLrsExtension.MxDocumentEventsHandler.LrsLayers.FindIndex(
        lrsLayer => lrsLayer.EntityType == LrsEntityType.Network &&
        lrsLayer.Lrs.FeatureWorkspace == _lrsFeatureLayer.Lrs.FeatureWorkspace &&
        lrsLayer.Lrs.LrsId == _lrsFeatureLayer.Lrs.LrsId &&
        lrsLayer.Network.NetworkId == _lrsFeatureLayer.Network.NetworkId &&
        lrsLayer.FeatureLayer != null && lrsLayer.FeatureLayer.FeatureClass != null);
        IFeatureClass fc;
        if (ix >= 0)
          fc = _advancedLrsExtension.MxDocumentEventsHandler.LrsLayers[ix].FeatureLayer.FeatureClass;
        else
          fc = DynamicFeatureClass.GetNetworkFeatureClass(_lrsFeatureLayer.Lrs, _lrsFeatureLayer.Network, null);
        var rtm = new RouteManager(_lrsFeatureLayer.Lrs, _lrsFeatureLayer.Network, routeId);
        List<TemporalRange> temporalRanges;
        var rt = rtm.GetTemporalRanges(fc, new List<string> { routeId });
        // A route id that is missing from the returned dictionary means the route has no temporal
        // ranges. That case falls to the NotInitializedTemporal error below.
        if (rt.TryGetValue(routeId, out temporalRanges))
        {
          var tr = new TemporalRange(fromDate, toDate);
          var slices = EventPersistenceManager.TimeSliceTemporalRangesWithRoute(temporalRanges, tr);
          int editedSliceIx = 0;
          // Picks which slice this existing row keeps. For example, with three slices and only the
          // from date edited, index 2 (the last slice) is kept. With no date edited, or only the
          // to date, index 0 is kept.
          if (slices.Count > 1)
          {
            if (fromChanged && !toChanged)
              editedSliceIx = slices.Count - 1;
            else if (fromChanged && toChanged)
            {
              // Uses the layer's time view date, or the current time when the layer has none. The
              // slice kept is the one whose half-open range [FromDate, ToDate) contains that
              // moment.
              DateTime? layerTVD = _lrsFeatureLayer.TemporalDate ?? DateTime.Now;
              editedSliceIx = slices.FindIndex(delegate(TemporalRange dtRange) { return dtRange.FromDate <= layerTVD && dtRange.ToDate > layerTVD; });
              if (editedSliceIx < 0) // no slices found that contain the layer TVD, just use the first
                editedSliceIx = 0;
            }
          }
          TemporalRange currentSlice = slices[editedSliceIx];
          var @event = new PointEvent { RouteId = routeId, Offset = offset, ReferenceEventId = idFieldValue, FromDate = currentSlice.FromDate, ToDate = currentSlice.ToDate };

          // empty out any DateTime half-open markers
          if (@event.FromDate == DateTime.MinValue)
            @event.FromDate = null;
          if (@event.ToDate == DateTime.MaxValue)
            @event.ToDate = null;
          UpdateExistingRow(_row, @event);
          if (slices.Count > 1)
          {
            // The kept slice is removed so the remaining slices each get a new feature carrying
            // the same event values with their own range. The attribute table is then refreshed to
            // show the new rows.
            slices.RemoveAt(editedSliceIx);
            CreateEventFeaturesForOtherTemporalRanges(slices, @event, fc);
            HelperMethods.RefreshAttributeTableView(_lrsFeatureLayer.FeatureLayer);
          }
        }
        else
        {
          var feature = _row as IFeature;
          feature.Shape = null;
          if (_ixLocError > -1)
            _row.Value[_ixLocError] = Core.Properties.Resources.ResourceManager.GetString(LocatingError.NotInitializedTemporal.ToString());
          return;
        }
      }
      else
      {
        var @event = new PointEvent { RouteId = routeId, Offset = offset, ReferenceEventId = idFieldValue, FromDate = fromDate, ToDate = toDate };
        UpdateExistingRow(_row, @event);
      }
    }

    /// <summary>
    /// Resolves the parent point feature class in three steps: the class passed to the constructor,
    /// a matching layer in the open map, and finally the LRS workspace opened by name. Any failure
    /// leaves it null.
    /// </summary>
    private void initializeOffsetFC()
    {
      try
      {
        if (_offsetFeatureClass != null)
        {
          // Reading HasOID tests whether the passed-in class can still be used. If the read
          // throws, the catch discards it and the lookup by name runs instead.
          bool hasOid = _offsetFeatureClass.HasOID;
          return;
        }
      }
      catch
      {
        _offsetFeatureClass = null;
      }
      try
      {
        string refOffsetFeatureClassStringName = _lrsFeatureLayer.EventTable.ReferenceOffsetParentFeatureClassStringName.GetLocalTableName(true);
        if (!string.IsNullOrEmpty(refOffsetFeatureClassStringName))
        {
          _offsetFeatureClass = findFeatureClassInMap(refOffsetFeatureClassStringName);
          // The map search compares unprefixed local names, while opening from the workspace needs
          // the LRS user schema prefix put in front of the name.
          if (_offsetFeatureClass == null)
            _offsetFeatureClass = _lrsFeatureLayer.Lrs.FeatureWorkspace.OpenFeatureClass(_lrsFeatureLayer.Lrs.UserSchemaPrefix + refOffsetFeatureClassStringName);
        }
      }
      catch (Exception ex)
      {
        _offsetFeatureClass = null;
        Logger.ErrorException(ex.Message, ex);
      }
    }

    /// <summary>
    /// Returns the first point feature class in any map of the document that lives in the LRS
    /// workspace and whose local name matches, ignoring case. It returns null when there is no
    /// application, no map document or no match.
    /// </summary>
    private IFeatureClass findFeatureClassInMap(string featureClassName)
    {
      if (_application == null)
        return null;
      var pMxDocument = _application.Document as IMxDocument;
      if (pMxDocument == null)
        return null;
      var uid = new UIDClass { Value = "{E156D7E5-22AF-11D3-9F99-00C04F6BC78E}" };
      try
      {
        // The layers are enumerated with the given UID and the recursive flag, so layers nested in
        // group layers are searched too.
        for (int i = 0; i < pMxDocument.Maps.Count; i++)
        {
          IEnumLayer enumLayer = pMxDocument.Maps.get_Item(i).get_Layers(uid, true);
          enumLayer.Reset();
          ILayer layer;
          while ((layer = enumLayer.Next()) != null)
          {
            var featureLayer = layer as IFeatureLayer;
            if (featureLayer != null && featureLayer.Valid && featureLayer.FeatureClass != null)
            {
              IFeatureClass fc = featureLayer.FeatureClass;
              var workspaceDataset = fc as IDataset;
              if (workspaceDataset != null)
              {
                var workspace = workspaceDataset.Workspace as IFeatureWorkspace;
                // The workspace is compared by reference against the LRS workspace object. The
                // name check strips any qualification before the case-insensitive compare.
                if (fc.ShapeType == esriGeometryType.esriGeometryPoint &&
                  workspace == _lrsFeatureLayer.Lrs.FeatureWorkspace &&
                  workspaceDataset.Name.GetLocalTableName(true).IsEqual(featureClassName, StringComparison.OrdinalIgnoreCase))
                {
                  return fc;
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // A failure while walking the layers is logged and treated as no match, which lets the
        // caller fall back to opening by name.
        Logger.InfoException("Error loading list of layers", ex);
      }
      return null;
    }

    internal void PropogateParentEventChanges(IRow parentRow)
    {
      // origId holds the parent's current id. When the id was edited, newId takes the value from
      // before the edit, so events still pointing at the old id are found as well.
      var origId = parentRow.Value[_ixParentId].ToNullableString();
      var newId = origId;
      var rowChanges = parentRow as IRowChanges;
      var bChanged = false;
      if (rowChanges.ValueChanged[_ixParentId])
      {
        bChanged = true;
        newId = rowChanges.OriginalValue[_ixParentId].ToNullableString();
      }
      using (var comReleaser = new ComReleaser())
      {
        IQueryFilter qf = new QueryFilter();
        // An empty id is matched with an is-null test, because an equality test would not match
        // nulls. The field-type flag tells Enquote how to write a non-empty id.
        if (string.IsNullOrEmpty(origId))
          qf.WhereClause = _lrsFeatureLayer.EventTable.ReferenceOffsetEventIdFieldName + " is null";
        else
          qf.WhereClause = _lrsFeatureLayer.EventTable.ReferenceOffsetEventIdFieldName + " = " + origId.Enquote(_isParentIdFieldStringFieldType);
        // Both ids are joined with "or" only when the parent id actually changed. Otherwise the
        // one equality or null test is enough.
        if (bChanged)
        {
          qf.WhereClause += " or ";
          if (string.IsNullOrEmpty(newId))
            qf.WhereClause += _lrsFeatureLayer.EventTable.ReferenceOffsetEventIdFieldName + " is null";
          else
            qf.WhereClause += _lrsFeatureLayer.EventTable.ReferenceOffsetEventIdFieldName + " = " + newId.Enquote(_isParentIdFieldStringFieldType);
        }
        comReleaser.ManageLifetime(qf);
        // The cursor is not recycling, so each feature it returns can be stored and released on
        // its own. The ComReleaser frees the filter, the cursor and every feature when the block
        // ends.
        IFeatureCursor fc = _lrsFeatureLayer.FeatureLayer.FeatureClass.Search(qf, false);
        comReleaser.ManageLifetime(fc);
        IFeature feature;
        while ((feature = fc.NextFeature()) != null)
        {
          // Pointing _row at the child lets handleFeatureChanged recompute that feature from the
          // current parent data. The child is stored right away because it was not edited through
          // the editor.
          _row = feature;
          handleFeatureChanged();
          feature.Store();
          comReleaser.ManageLifetime(feature);
        }
      }
    }
  }
}

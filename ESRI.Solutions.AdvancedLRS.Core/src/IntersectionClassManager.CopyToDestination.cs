/*
 * Copies the intersection points computed in a scratch feature class into the target intersection
 * feature class, one insert per kept row. It first caches field indices in both classes. Indices
 * for the intersecting layer's columns come from getMergedTableFieldIndex, which assumes each
 * scratch row holds the network class's fields followed by the intersecting layer's fields. The
 * copy loop reads the scratch rows sorted by route ID and intersecting feature ID, and drops rows
 * that pair a route with itself or whose dates do not overlap. It then builds a name, a date range
 * and a measure for each remaining row and writes them through one reused feature buffer and a
 * buffered insert cursor. That cursor is flushed once, after the loop.
 */
using System;
using System.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using Geoprocessing = ESRI.ArcGIS.Geoprocessing;
using Geoprocessor = ESRI.ArcGIS.Geoprocessor.Geoprocessor;
using AnalysisTools = ESRI.ArcGIS.AnalysisTools;
using ESRI.ArcGIS.DataManagementTools;

namespace ESRI.Solutions.AdvancedLRS.Core
{
  public partial class IntersectionClassManager
  {
    /// <summary>
    /// Copies the intersection points from the scratch workspace to the intersection feature class
    /// </summary>
    /// <param name="scratchWorkspace">The scratch workspace.</param>
    /// <param name="featureClassName">Name of the feature class.</param>
    /// <param name="intersectingLayer">The intersecting layer.</param>
    /// <param name="targetIntersectionFeatureClass">The target intersection feature class.</param>
    /// <param name="appendFeatureSuffix">if set to <c>true</c> [append feature suffix]. This will append a counter number at the end of the name.</param>
    /// <param name="trackCancel">The track cancel.</param>
    private void copyIntersectionPointsToDestination(IWorkspace scratchWorkspace, string featureClassName,
      IntersectionClassManager.IntersectingSubLayer intersectingLayer,
      IFeatureClass targetIntersectionFeatureClass, bool appendFeatureSuffix, ITrackCancel trackCancel)
    {
      // The timer is started here and stopped only after the using block ends, so it measures the
      // whole copy, including opening the classes and the final flush.
      _copyIntersectionPointsToDestinationGpToolTimer.Start();
      using (var comReleaser = new Utils.ComReleaser())
      {
        // The scratch class is looked up by name in the scratch workspace, so it must already
        // exist there under featureClassName's local table name.
        var intersectionsFeatureClass =
          ((IFeatureWorkspace)scratchWorkspace).OpenFeatureClass(featureClassName.GetLocalTableName(true));

        var featureBuffer = targetIntersectionFeatureClass.CreateFeatureBuffer();
        comReleaser.ManageLifetime(featureBuffer);

        // Passing true requests a buffered insert cursor, so inserted features may not be written
        // until the Flush call after the loop.
        var insertCursor = targetIntersectionFeatureClass.Insert(true);
        comReleaser.ManageLifetime(insertCursor);

        #region RelevantFieldIndices
        // Target FeatureClass FieldIndices
        var targetIntersectionIdFieldIndex =
          targetIntersectionFeatureClass.Fields.FieldIndex(_intersectionClass.IntersectionIdFieldName);
        var targetIntersectionNameFieldIndex =
          targetIntersectionFeatureClass.Fields.FieldIndex(_intersectionClass.IntersectionNameFieldName);
        var targetIntersectionRouteIdFieldIndex =
          targetIntersectionFeatureClass.Fields.FieldIndex(_intersectionClass.RouteIdFieldName);
        var targetIntersectionFeatureIdFieldIndex =
          targetIntersectionFeatureClass.Fields.FieldIndex(_intersectionClass.FeatureIdFieldName);
        var targetIntersectionFromDateFieldIndex =
          targetIntersectionFeatureClass.Fields.FieldIndex(_intersectionClass.FromDateFieldName);
        var targetIntersectionToDateFieldIndex =
          targetIntersectionFeatureClass.Fields.FieldIndex(_intersectionClass.ToDateFieldName);
        var targetIntersectingFeatureClassNameFieldIndex =
          targetIntersectionFeatureClass.Fields.FieldIndex(_intersectionClass.IntersectingFeatureClassNameFieldName);
        var targetIntersectionMeasureFieldIndex =
          targetIntersectionFeatureClass.Fields.FieldIndex(_intersectionClass.MeasureFieldName);

        // Calculations FeatureClass FieldIndices
        var calculationsRouteIdFieldIndex =
          intersectionsFeatureClass.Fields.FieldIndex(_network.PersistedFeatureClassRouteIdFieldName);
        var calculationsFromDateFieldIndex =
          intersectionsFeatureClass.Fields.FieldIndex(_network.FromDateFieldName);
        var calculationsToDateFieldIndex = intersectionsFeatureClass.Fields.FieldIndex(_network.ToDateFieldName);

        var calcullationsParentNetworkDescriptionFieldIndex =
          intersectionsFeatureClass.Fields.FieldIndex(_intersectionClass.ParentNetworkDescriptionFieldName);
        // May be -1 when the layer has no description field, in which case the name is built with
        // a null second half.
        var calculationsIntersectingLayerDescriptionFieldIndex =
          getMergedTableFieldIndex(intersectingLayer, intersectingLayer.FeatureClassProperties.DescriptionFieldName);

        // IntersectingLayer FeatureClass FieldIndices
        var intersectingLayerFeatureIdFieldIndex =
          getMergedTableFieldIndex(intersectingLayer, intersectingLayer.FeatureClassProperties.IdFieldName);

        // Intersecting FeatureLayer that belongs to the same Network as the master layer
        var intersectionsNetworkFromDateFieldIndex = -1;
        // These indices stay -1 when the intersecting layer has no network, and every later read
        // of them is guarded by that check or by a > -1 test.
        var intersectionsNetworkToDateFieldIndex = -1;
        var intersectingLayerSameNetworkFromDateFieldIndex = -1;
        var intersectingLayerSameNetworkToDateFieldIndex = -1;
        var intersectingLayerSameNetworkCommonPersistedRouteIdFieldIndex = -1;
        var intersectingLayerSameNetworkIntersectingLayerCommonPersistedRouteIdFieldIndex = -1;

        // Check and see whether the layer belongs to the same network as the master layer
        var isIntersectingLayerInSameNetwork = false;
        // Layers with a network get their date fields cached so each row can be filtered by date
        // overlap with the master network.
        if (intersectingLayer.Network != null)
        {
          // Get and cache the indices of all relevant fields of Intersections FeatureClass and the
          // IntersectingLayer FeatureClass
          intersectionsNetworkFromDateFieldIndex =
            intersectionsFeatureClass.Fields.FieldIndex(_network.FromDateFieldName);
          intersectionsNetworkToDateFieldIndex =
            intersectionsFeatureClass.Fields.FieldIndex(_network.ToDateFieldName);

          intersectingLayerSameNetworkFromDateFieldIndex =
            getMergedTableFieldIndex(intersectingLayer, _network.FromDateFieldName);
          intersectingLayerSameNetworkToDateFieldIndex =
            getMergedTableFieldIndex(intersectingLayer, _network.ToDateFieldName);

          // Compare the ids of the networks
          if (_network.NetworkId == intersectingLayer.Network.NetworkId)
          {
            // It is the same network!
            isIntersectingLayerInSameNetwork = true;

            // Both persisted route ID indices are needed only for the same-network case, where a
            // row can pair a route with its own record.
            intersectingLayerSameNetworkCommonPersistedRouteIdFieldIndex =
              intersectionsFeatureClass.Fields.FieldIndex(_network.PersistedFeatureClassRouteIdFieldName);
            intersectingLayerSameNetworkIntersectingLayerCommonPersistedRouteIdFieldIndex =
              getMergedTableFieldIndex(intersectingLayer,
                intersectingLayer.Network.PersistedFeatureClassRouteIdFieldName);
          }
        }
        #endregion

        // The ordering clause puts rows for the same route and intersecting feature next to each
        // other, which the counter in the loop relies on.
        var intersectionsQueryFilter = new QueryFilter();
        comReleaser.ManageLifetime(intersectionsQueryFilter);

        // Sort intersections by routeId and intersectionId
        // Sorting it like this allows us to count how many times each intersectionId is existing
        intersectionsQueryFilter.AddOrderByClause((ITable)intersectionsFeatureClass,
          string.Concat(_network.PersistedFeatureClassRouteIdFieldName, ",",
            intersectionsFeatureClass.Fields.Field[intersectingLayerFeatureIdFieldIndex].Name));

        // Passing true requests a recycling cursor, whose row object may be reused between
        // NextFeature calls, which is why the shape is taken with ShapeCopy below.
        var intersectionsCursor = intersectionsFeatureClass.Search(intersectionsQueryFilter, true);
        comReleaser.ManageLifetime(intersectionsCursor);

        // A cancel request is honoured once before any rows are read, and afterwards only every
        // thousand inserts.
        if (trackCancel != null && !trackCancel.Continue()) throw new OperationCanceledException();

        // These starting values only need to differ from any real route/feature pair, so that the
        // first row always resets the counter.
        var lastRouteId = int.MinValue.ToString();
        var lastIntersectionId = int.MinValue.ToString();

        var counter = 0;
        var insertedCount = 0;
        // A blank separator gives "A B", while a separator such as "&" gives "A & B".
        var intersectionNameSeparator = intersectingLayer.FeatureClassProperties.NameSeparator.IsNullOrWhiteSpace()
          ? " "
          : string.Concat(" ", intersectingLayer.FeatureClassProperties.NameSeparator, " ");

        var targetShapeFieldIndex =
          targetIntersectionFeatureClass.Fields.FieldIndex(targetIntersectionFeatureClass.ShapeFieldName);
        // A non-nullable shape field cannot take a null geometry, so an empty point with matching
        // M and Z awareness is prepared once and reused.
        var shapeFieldIsNullable = targetIntersectionFeatureClass.Fields.Field[targetShapeFieldIndex].IsNullable;
        IPoint nullPoint = null;
        if (shapeFieldIsNullable == false)
        {
          nullPoint = new PointClass { MAware = HasMs, ZAware = HasZs };
        }

        var targetIntersectionFromDateFieldIsNullable =
          targetIntersectionFeatureClass.Fields.Field[targetIntersectionFromDateFieldIndex].IsNullable;
        var targetIntersectionToDateFieldIsNullable =
          targetIntersectionFeatureClass.Fields.Field[targetIntersectionToDateFieldIndex].IsNullable;

        #region Loop_Intersections
        // Each pass either skips the row with continue after advancing the cursor, or fills the
        // buffer and inserts one feature.
        var intersectionRow = intersectionsCursor.NextFeature();
        while (intersectionRow != null)
        {
          /* Skip the current iteration if...
           * 1. both the network that defines the intersections and the layer that intersects the network have the same
           *    PersistedRouteId
           * 2. routeId of this feature does not intersect with the row's network
           */
          if (intersectingLayer.Network != null)
          {
            // When both persisted route IDs match ignoring case, the row pairs a route with itself
            // and is dropped.
            if (isIntersectingLayerInSameNetwork)
            {
              // Check PersistedRouteIds
              var pridLayer =
                intersectionRow.get_Value(intersectingLayerSameNetworkCommonPersistedRouteIdFieldIndex).ToNullableString();
              var pridNetwork =
                intersectionRow.get_Value(
                  intersectingLayerSameNetworkIntersectingLayerCommonPersistedRouteIdFieldIndex).ToNullableString();

              if (pridLayer.IsEqual(pridNetwork, StringComparison.OrdinalIgnoreCase))
              {
                // Move on to the next feature. In English: "continue" to the next loop execution
                intersectionRow = intersectionsCursor.NextFeature();
                continue;
              }
            }

            // A missing network date means no limit, so a null start becomes DateTime.MinValue and
            // a null end becomes DateTime.MaxValue.
            var networkFromDate = intersectionRow.get_Value(intersectionsNetworkFromDateFieldIndex).ToNullableDateTime();
            var networkToDate = intersectionRow.get_Value(intersectionsNetworkToDateFieldIndex).ToNullableDateTime();
            var fromLimit = networkFromDate ?? DateTime.MinValue;
            var toLimit = networkToDate ?? DateTime.MaxValue;

            var routeFromDate = intersectingLayerSameNetworkFromDateFieldIndex > -1 ? intersectionRow.get_Value(intersectingLayerSameNetworkFromDateFieldIndex).ToNullableDateTime() : null;
            var routeToDate = intersectingLayerSameNetworkToDateFieldIndex > -1 ? intersectionRow.get_Value(intersectingLayerSameNetworkToDateFieldIndex).ToNullableDateTime() : null;

            // The row is kept when the ranges overlap strictly, or when both route dates equal the
            // limits exactly. Example: network 2010–2020 and route 2020–2025 gives 2020 < 2020
            // false, so the row is skipped; route 2015 with no end date is kept.
            if (!(((!routeFromDate.HasValue || routeFromDate.Value < toLimit) &&
                   (!routeToDate.HasValue || routeToDate.Value > fromLimit)) ||
                  (routeFromDate.HasValue && routeToDate.HasValue && routeFromDate.Value == fromLimit && routeToDate.Value == toLimit)))
            {
              // Move on to the next feature. In English: "continue" to the next loop execution
              intersectionRow = intersectionsCursor.NextFeature();
              continue;
            }
          }
          #region SetValues

          // A new bracketed upper-case GUID is written per inserted feature, only when the target
          // has an ID field.
          if (targetIntersectionIdFieldIndex > -1)
            featureBuffer.Value[targetIntersectionIdFieldIndex] =
              Guid.NewGuid().ToBracketedUpperCaseString();

          // Rows without a route ID are logged with their X and Y and never inserted, and they
          // leave the counter and the last pair unchanged.
          var routeId = intersectionRow.get_Value(calculationsRouteIdFieldIndex).ToNullableString();

          if (routeId == null)
          {
            Logger.Warn("Intersection Generation: RouteId is null. The point has been skipped. X:" +
                         ((IPoint)intersectionRow.Shape).X + ", Y:" + ((IPoint)intersectionRow.Shape).Y);
            // Move on to the next feature. In English: "continue" to the next loop execution
            intersectionRow = intersectionsCursor.NextFeature();
            continue;
          }

          featureBuffer.Value[targetIntersectionRouteIdFieldIndex] = routeId;

          // The intersecting feature's ID is written as a string and also serves as the second
          // half of the pair used for numbering.
          var intersectingFeatureObjectId =
            intersectionRow.get_Value(intersectingLayerFeatureIdFieldIndex).ToNullableString();
          featureBuffer.Value[targetIntersectionFeatureIdFieldIndex] = intersectingFeatureObjectId;

          var appendString = "";

          // Compare with last intersectionId and routeId and modify counter accordingly
          if (routeId.IsEqual(lastRouteId, StringComparison.OrdinalIgnoreCase) &&
              intersectingFeatureObjectId.IsEqual(lastIntersectionId, StringComparison.OrdinalIgnoreCase))
          {
            // Example: three consecutive rows for route R1 and feature 5 get suffixes "", " 1" and
            // " 2", and the first row of a new pair resets the counter to 0.
            counter++;
            appendString = " " + counter;
          }
          else
          {
            counter = 0;
            lastRouteId = routeId;
            lastIntersectionId = intersectingFeatureObjectId;
          }

          // The name joins the network's description and the intersecting layer's description,
          // either of which may be null.
          var intersectingDescription =
            intersectionRow.get_Value(calcullationsParentNetworkDescriptionFieldIndex).ToNullableString();
          var intersectedLayerDescription = calculationsIntersectingLayerDescriptionFieldIndex > -1 ?
            intersectionRow.get_Value(calculationsIntersectingLayerDescriptionFieldIndex).ToNullableString() : null;
          var intersectionName = intersectingDescription + intersectionNameSeparator + intersectedLayerDescription;

          // The numeric suffix is added only when the caller asks for it, so without it duplicate
          // pairs share one name.
          intersectionName = appendFeatureSuffix ? intersectionName + appendString : intersectionName;
          featureBuffer.Value[targetIntersectionNameFieldIndex] = intersectionName;

          // The stored start is the later of the route's and the intersecting layer's start dates,
          // with null treated as DateTime.MinValue. Example: 2012 and 2015 gives 2015, and null
          // and 2015 gives 2015.
          var fromDate = intersectionRow.get_Value(calculationsFromDateFieldIndex).ToNullableDateTime();

          if (intersectingLayerSameNetworkFromDateFieldIndex > -1)
          {
            var intersectingLayerFromDate =
              intersectionRow.get_Value(intersectingLayerSameNetworkFromDateFieldIndex).ToNullableDateTime();
            fromDate = (fromDate ?? DateTime.MinValue) > (intersectingLayerFromDate ?? DateTime.MinValue)
              ? fromDate
              : intersectingLayerFromDate;
          }

          featureBuffer.Value[targetIntersectionFromDateFieldIndex] =
            fromDate.GetDBDateValue(targetIntersectionFromDateFieldIsNullable);

          var toDate = intersectionRow.get_Value(calculationsToDateFieldIndex).ToNullableDateTime();

          if (intersectingLayerSameNetworkToDateFieldIndex > -1)
          {
            var intersectingLayerToDate =
              intersectionRow.get_Value(intersectingLayerSameNetworkToDateFieldIndex).ToNullableDateTime();
            // The stored end is the earlier of the two end dates, with null treated as
            // DateTime.MaxValue. Example: 2030 and null gives 2030, and two nulls give null.
            toDate = (toDate ?? DateTime.MaxValue) < (intersectingLayerToDate ?? DateTime.MaxValue)
              ? toDate
              : intersectingLayerToDate;
          }
          // GetDBDateValue receives the target field's nullability, so a null date can be
          // converted to a value that field will accept.
          featureBuffer.Value[targetIntersectionToDateFieldIndex] =
            toDate.GetDBDateValue(targetIntersectionToDateFieldIsNullable);

          // Every feature from this call records the same intersecting feature class name.
          featureBuffer.Value[targetIntersectingFeatureClassNameFieldIndex] =
            intersectingLayer.FeatureClassProperties.FeatureClassName;

          // ShapeCopy gives a geometry that does not depend on the recycled row, so changing its M
          // and Z awareness below does not touch the cursor's row.
          var intersectionPoint = intersectionRow.ShapeCopy;

          if (intersectionPoint != null)
          {
            if (targetIntersectionMeasureFieldIndex > -1)
            {
              // The measure is read from the point's M value before M awareness is reset to the
              // class setting.
              var intersectionMeasure = ((IPoint)intersectionPoint).M;
              if (!double.IsNaN(intersectionMeasure) && !double.IsPositiveInfinity(intersectionMeasure) && !double.IsNegativeInfinity(intersectionMeasure))
              {
                // Finite measures are rounded to the network's display precision, and NaN or
                // infinite ones are stored as DBNull.
                intersectionMeasure = intersectionMeasure.Round(_network.MeasuresDisplayPrecision);

                featureBuffer.Value[targetIntersectionMeasureFieldIndex] = intersectionMeasure;
              }
              else
              {
                featureBuffer.Value[targetIntersectionMeasureFieldIndex] = DBNull.Value;
              }
            }

            ((IMAware)intersectionPoint).MAware = HasMs;
            ((IZAware)intersectionPoint).ZAware = HasZs;
          }
          else if (shapeFieldIsNullable == false)
          {
            // A missing shape is replaced by the empty point only when the field rejects nulls,
            // and otherwise null is stored.
            intersectionPoint = nullPoint;
          }

          featureBuffer.Shape = intersectionPoint;
          #endregion

          // The same buffer is reused for every insert, so its values are overwritten per row
          // rather than rebuilt.
          insertCursor.InsertFeature(featureBuffer);

          insertedCount++;

          // Cancellation is checked after the 1000th, 2000th and each later thousandth insert,
          // which keeps the check cheap on large inputs.
          if (insertedCount % 1000 == 0 && trackCancel != null && !trackCancel.Continue())
            throw new OperationCanceledException();

          intersectionRow = intersectionsCursor.NextFeature();
        }
        #endregion

        // Flush writes any features still held in the buffered insert cursor before the using
        // block ends.
        insertCursor.Flush();
      }
      _copyIntersectionPointsToDestinationGpToolTimer.Stop();
    }

    /// <summary>
    /// Gets the index of the merged table field.
    /// </summary>
    /// <param name="intersectingLayer">The merged table.</param>
    /// <param name="fieldName">Name of the field.</param>
    /// <returns></returns>
    private int getMergedTableFieldIndex(IntersectionClassManager.IntersectingSubLayer intersectingLayer, string fieldName)
    {
      // Converts a field index in the intersecting layer's class into its index in the scratch
      // rows, assuming those rows hold all network fields first, then the layer's fields without
      // shape, length and area fields and without one GlobalID, blob or raster field.
      var originalShapeFieldIndex = intersectingLayer.FeatureLayer.FeatureClass.Fields.FieldIndex(intersectingLayer.FeatureLayer.FeatureClass.ShapeFieldName);
      var originalLengthFieldIndex = intersectingLayer.FeatureLayer.FeatureClass.LengthField != null ? intersectingLayer.FeatureLayer.FeatureClass.Fields.FieldIndex(intersectingLayer.FeatureLayer.FeatureClass.LengthField.Name) : -1;
      var originalAreaFieldIndex = intersectingLayer.FeatureLayer.FeatureClass.AreaField != null ? intersectingLayer.FeatureLayer.FeatureClass.Fields.FieldIndex(intersectingLayer.FeatureLayer.FeatureClass.AreaField.Name) : -1;
      var originalFieldIndex = intersectingLayer.FeatureLayer.FeatureClass.Fields.FieldIndex(fieldName);
      // A field missing from the layer returns -1, which callers treat as not present.
      if (originalFieldIndex < 0) return -1;

      var mergedFieldIndex = originalFieldIndex;

      // Each dropped shape, length or area field placed before the requested field moves it one
      // place left, and a missing length or area field (-1) is ignored.
      if (originalShapeFieldIndex < originalFieldIndex) mergedFieldIndex--;
      if (originalLengthFieldIndex < originalFieldIndex && originalLengthFieldIndex > -1) mergedFieldIndex--;
      if (originalAreaFieldIndex < originalFieldIndex && originalAreaFieldIndex > -1) mergedFieldIndex--;

      // At most one decrement happens here, on the first GlobalID, blob or raster field found in
      // the network class, whatever its position.
      for (int i = 0; i < NetworkFeatureClass.Fields.FieldCount; i++)
      {
        var field = NetworkFeatureClass.Fields.Field[i];

        if (field.Type == esriFieldType.esriFieldTypeGlobalID ||
            field.Type == esriFieldType.esriFieldTypeBlob ||
            field.Type == esriFieldType.esriFieldTypeRaster)
        {
          mergedFieldIndex--;
          break;
        }
      }

      // In the layer's own class only the first such field is considered, and it shifts the index
      // only if it comes before the requested field.
      for (int i = 0; i < intersectingLayer.FeatureLayer.FeatureClass.Fields.FieldCount; i++)
      {
        var field = intersectingLayer.FeatureLayer.FeatureClass.Fields.Field[i];

        if (field.Type == esriFieldType.esriFieldTypeGlobalID ||
            field.Type == esriFieldType.esriFieldTypeBlob ||
            field.Type == esriFieldType.esriFieldTypeRaster)
        {
          mergedFieldIndex = i < originalFieldIndex ? mergedFieldIndex - 1 : mergedFieldIndex;
          break;
        }
      }

      // Example: layer fields OBJECTID(0), SHAPE(1), ROUTEID(2), DESC(3), SHAPE_Length(4), with
      // DESC requested and a ten-field network class having no GlobalID, blob or raster field. The
      // shape shift gives 3 − 1 = 2, and adding the ten network fields gives index 12.
      mergedFieldIndex += NetworkFeatureClass.Fields.FieldCount;

      return mergedFieldIndex;
    }
  }
}

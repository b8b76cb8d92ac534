/*
 * Backs a geoprocessing tool that finds route features whose M values do not run in one direction
 * and writes each offending stretch as a polyline feature with its route ID, measure range and the
 * route's from and to dates. CreateParameterInfo defines six parameters in a fixed order, and the
 * index constants read them back. ParseParameters turns the parameter values into the arguments
 * RunCheck takes. RunCheck walks the routes and calls DetectNonMonotonicSegments on each one; that
 * method uses GetAllBadSegments to split a route into bad stretches and StoreOutputFeature to
 * write them. The output field indexes are cached in instance fields on the first write, so one
 * instance assumes one output feature class.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.Transportation.DataValidation.Core;
using ESRI.Solutions.Transportation.DataValidation.UI.Geoprocessing;

using NLog;

namespace ESRI.Solutions.Transportation.DataValidation.UI.Controllers
{
  public class NonMonotonicRouteController
  {
    static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Shared geoprocessing helper that every method uses to unpack parameter values and decode
    /// layers and paths.
    /// </summary>
    private static readonly GPUtilities GpUtil =
        new GPUtilitiesClass();

    /// <summary>
    /// Set by the first StoreOutputFeature call after it looks up the five output field indexes
    /// below. Every later call on this instance reuses those indexes without checking which feature
    /// class it was given.
    /// </summary>
    private bool _outputFieldsFound;
    private int _outputRouteIdIndex;
    private int _outputFromMeasureIndex;
    private int _outputToMeasureIndex;
    private int _outputFromDateIndex;
    private int _outputToDateIndex;

    #region Constructors

    #endregion Constructors

    #region Public Methods

    /// <summary>
    /// Positions of the tool parameters. They must match the order in which CreateParameterInfo
    /// adds them, because every other method reads parameters by these indexes.
    /// </summary>
    const int NETWORK_PARAM_INDEX = 0;
    const int OUTPUT_FC_PARAM_INDEX = 1;
    const int MONOTONICITY_TYPE_PARAM_INDEX = 2;
    const int FROM_DATE_FIELD_PARAM_INDEX = 3;
    const int TO_DATE_FIELD_PARAM_INDEX = 4;
    const int ROUTE_ID_FIELD_PARAM_INDEX = 5;

    /// <summary>
    /// Output field names. CreateOutputFeatureClass creates the fields with these names, and
    /// StoreOutputFeature finds them by the same names, so the two stay in step only through these
    /// constants.
    /// </summary>
    const string ROUTE_ID_FIELD_NAME = "RouteID";
    const string FROM_MEASURE_FIELD_NAME = "FromMeasure";
    const string TO_MEASURE_FIELD_NAME = "ToMeasure";
    const string FROM_DATE_FIELD_NAME = "FromDate";
    const string TO_DATE_FIELD_NAME = "ToDate";

    public IArray CreateParameterInfo()
    {
      try
      {
        // The order of the Add calls below fixes each parameter's index and must agree with the
        // *_PARAM_INDEX constants.
        IArray paramArray = new ArrayClass();

        // network              0 
        IGPParameter parameter =
            DataValidationGpUtilities.CreateNetworkLayerGpParameter(esriGPParameterType.esriGPParameterTypeRequired);
        paramArray.Add(parameter);

        // out_feature          1
        parameter = DataValidationGpUtilities.CreateOutputFeatureLayerGpParameter(
            esriGPParameterType.esriGPParameterTypeRequired,
            esriGeometryType.esriGeometryPolyline,
            "out_feature",
            null, null, null);
        paramArray.Add(parameter);

        // monotonicity_type    2
        parameter = DataValidationGpUtilities.CreateMonotonicityTypeGpParameter(
            esriGPParameterType.esriGPParameterTypeRequired);
        paramArray.Add(parameter);

        // in_from_date_field   3
        parameter = DataValidationGpUtilities.CreateDateFieldGpParameter("in_from_date_field",
                                                                         Properties.Resources.FromDateField,
                                                                         esriGPParameterType.esriGPParameterTypeRequired,
                                                                         "in_network");
        paramArray.Add(parameter);

        // in_to_date_field     4
        parameter = DataValidationGpUtilities.CreateDateFieldGpParameter("in_to_date_field",
                                                                         Properties.Resources.ToDateField,
                                                                         esriGPParameterType.esriGPParameterTypeRequired,
                                                                         "in_network");
        paramArray.Add(parameter);

        // in_route_id_field    5
        parameter = DataValidationGpUtilities.CreateRouteIdFieldGpParameter(esriGPParameterType.esriGPParameterTypeRequired, "in_network");
        paramArray.Add(parameter);

        return paramArray;
      }
      catch (Exception ex)
      {
        // A failure is logged and null is returned in place of a partial parameter array.
        Logger.InfoException("CreateParameterInfo() failed: " + ex.Message, ex);
        return null;
      }
    }

    public void UpdateMessages(IArray paramValues, IGPMessages messages)
    {
      try
      {
        IArray messageArray = messages.Messages;
        // Acts only when more than five messages exist, so the message at the to-date index can be
        // read.
        if (messages.Count > 5)
        {
          IGPParameter toDateParam = paramValues.get_Element(TO_DATE_FIELD_PARAM_INDEX) as IGPParameter;
          IGPValue toDateValue = GpUtil.UnpackGPValue(toDateParam);
          // If the to-date field is empty, any error on it is left in place.
          if (!toDateValue.IsEmpty())
          {
            IGPMessage msg = messageArray.get_Element(TO_DATE_FIELD_PARAM_INDEX) as IGPMessage;
            if (msg != null)
            {
              if (msg.Type == esriGPMessageType.esriGPMessageTypeError && msg.Description != null)
              {
                // An error on the to-date field whose description contains this code is cleared,
                // so it does not block the tool once a field has been chosen.
                if (msg.Description.Contains("000308"))
                {
                  messages.ReplaceMessage(TO_DATE_FIELD_PARAM_INDEX, "");
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        Logger.ErrorException("UpdateMessages() failed: " + ex.Message, ex);
      }
    }

    public void UpdateParameters(IArray parameters)
    {
      try
      {
        IGPParameter networkParam = parameters.get_Element(NETWORK_PARAM_INDEX) as IGPParameter;
        IGPValue networkValue = GpUtil.UnpackGPValue(networkParam);
        if (!networkValue.IsEmpty())
        {
          IFeatureClass networkFC;
          IQueryFilter networkQF;
          GpUtil.DecodeFeatureLayer(networkValue, out networkFC, out networkQF);
          if (networkFC != null && !networkParam.HasBeenValidated)
          {
            IGPParameter fromDateParam = parameters.get_Element(FROM_DATE_FIELD_PARAM_INDEX) as IGPParameter;
            IGPParameter toDateParam = parameters.get_Element(TO_DATE_FIELD_PARAM_INDEX) as IGPParameter;
          }
        }
      }
      catch (Exception ex)
      {
        Logger.InfoException("UpdateParameters() failed: " + ex.Message, ex);
      }
    }

    public bool ParseParameters(IArray parameters, 
                                IGPMessages gpMessages, 
                                out IFeatureLayer networkLayer, 
                                out string monotonicityType,
                                out string fromDateField,
                                out string toDateField,
                                out string routeIdField,
                                out IWorkspace outputWorkspace, 
                                out IFeatureDataset outputFeatureDataset,
                                out string outputFeatureClassName)
    {
      // Every out value starts as null, so a caller that gets false never sees a partial result
      // from an earlier step.
      networkLayer = null;
      monotonicityType = null;
      fromDateField = null;
      toDateField = null;
      routeIdField = null;
      outputWorkspace = null;
      outputFeatureDataset = null;
      outputFeatureClassName = null;

      try
      {
        IGPParameter networkParam = parameters.get_Element(NETWORK_PARAM_INDEX) as IGPParameter;
        IGPValue networkValue = GpUtil.UnpackGPValue(networkParam);

        IFeatureClass networkFC;
        IQueryFilter networkQF;
        GpUtil.DecodeFeatureLayer(networkValue, out networkFC, out networkQF);
        // A real layer value is used as it is, so RunCheck can honour its selection and definition
        // query. A dataset path instead gets wrapped in a new FeatureLayer that has neither.
        if (networkValue.DataType is GPLayerType)
          networkLayer = GpUtil.DecodeLayer(networkValue) as IFeatureLayer;
        if (networkLayer == null)
        {
          networkLayer = new FeatureLayerClass();
          networkLayer.FeatureClass = networkFC;
        }
        // A network that does not resolve to a feature class stops parsing with an error.
        if (networkFC == null)
        {
          gpMessages.AddError(0, string.Format(Properties.Resources.NetworkName,
                                               AdvancedLRS.Core.Properties.Resources.Null));
          return false;
        }

        IGPParameter outputFCParam = parameters.get_Element(OUTPUT_FC_PARAM_INDEX) as IGPParameter;
        IGPValue outputFCValue = GpUtil.UnpackGPValue(outputFCParam);
        string outputFCPath = outputFCValue.GetAsText();
        if (outputFCPath.Length == 0)
        {
          gpMessages.AddError(0, string.Format(Properties.Resources.OutputFeatureClassName,
                                               AdvancedLRS.Core.Properties.Resources.Null));
          return false;
        }

        // The output path is split at its last forward or back slash. For "C:\data\out.gdb\Errors"
        // this gives the workspace path "C:\data\out.gdb" and the class name "Errors". A path with
        // no separator, or one that ends in a separator and so leaves an empty name, is rejected.
        int nPos = outputFCPath.LastIndexOfAny(new[] { '\\', '/' });
        if (nPos == -1)
        {
          gpMessages.AddError(0, string.Format(Properties.Resources.OutputFeatureClassName,
                                               AdvancedLRS.Core.Properties.Resources.Null));
          return false;
        }

        string outputWorkspacePath = outputFCPath.Substring(0, nPos);
        outputFeatureClassName = outputFCPath.Substring(nPos + 1, outputFCPath.Length - nPos - 1);
        if (string.IsNullOrEmpty(outputFeatureClassName))
        {
          gpMessages.AddError(0, string.Format(Properties.Resources.OutputFeatureClassName,
                                               AdvancedLRS.Core.Properties.Resources.Null));
          return false;
        }
        else
        {
          gpMessages.AddMessage(string.Format(Properties.Resources.OutputFeatureClassName,
                                               outputFeatureClassName));
        }

        // When the path names a feature dataset, such as "...\out.gdb\ds\Errors", the dataset is
        // opened and its workspace is used. Otherwise the workspace comes from the text before the
        // last separator, and outputFeatureDataset stays null.
        IFeatureClassName outputFCName = GpUtil.CreateFeatureClassName(outputFCPath) as IFeatureClassName;
        if (outputFCName != null && outputFCName.FeatureDatasetName != null)
        {
          outputFeatureDataset = (outputFCName.FeatureDatasetName as IName).Open() as IFeatureDataset;
          outputWorkspace = (outputFeatureDataset).Workspace;
        }
        else
          outputWorkspace = DataValidationUtilities.GetWorkspace(outputWorkspacePath);
        if (outputWorkspace == null)
        {
          gpMessages.AddError(0, string.Format(Properties.Resources.OutputWorkspaceName,
                                               AdvancedLRS.Core.Properties.Resources.Null));
          return false;
        }
        else
        {
          gpMessages.AddMessage(string.Format(Properties.Resources.OutputWorkspaceName,
                                              outputWorkspace.PathName));
        }

        // The monotonicity type is passed on without checking. Downstream code compares it only
        // with "Increasing" and "Decreasing", and any other text means either direction.
        IGPParameter monotonicityTypeParam = parameters.get_Element(MONOTONICITY_TYPE_PARAM_INDEX) as IGPParameter;
        IGPValue monotonicityTypeValue = GpUtil.UnpackGPValue(monotonicityTypeParam);
        monotonicityType = monotonicityTypeValue.GetAsText();
        gpMessages.AddMessage(string.Format(Properties.Resources.MonotonicityTypeName,
                                            monotonicityType));

        // The from-date, to-date and route ID field names are each required; an empty value ends
        // parsing with an error naming that parameter.
        IGPParameter fromDateParam = parameters.get_Element(FROM_DATE_FIELD_PARAM_INDEX) as IGPParameter;
        IGPValue fromDateValue = GpUtil.UnpackGPValue(fromDateParam);
        fromDateField = fromDateValue.GetAsText();
        if (string.IsNullOrEmpty(fromDateField))
        {
          gpMessages.AddError(0, string.Format(Properties.Resources.FromDateFieldName,
                                               AdvancedLRS.Core.Properties.Resources.Null));
          return false;
        }
        else
        {
          gpMessages.AddMessage(string.Format(Properties.Resources.FromDateFieldName,
                                              fromDateField));
        }

        IGPParameter toDateParam = parameters.get_Element(TO_DATE_FIELD_PARAM_INDEX) as IGPParameter;
        IGPValue toDateValue = GpUtil.UnpackGPValue(toDateParam);
        toDateField = toDateValue.GetAsText();
        if (string.IsNullOrEmpty(toDateField))
        {
          gpMessages.AddError(0, string.Format(Properties.Resources.ToDateFieldName,
                                               AdvancedLRS.Core.Properties.Resources.Null));
          return false;
        }
        else
        {
          gpMessages.AddMessage(string.Format(Properties.Resources.ToDateFieldName,
                                              toDateField));
        }

        IGPParameter routeIdParam = parameters.get_Element(ROUTE_ID_FIELD_PARAM_INDEX) as IGPParameter;
        IGPValue routeIdValue = GpUtil.UnpackGPValue(routeIdParam);
        routeIdField = routeIdValue.GetAsText();
        if (string.IsNullOrEmpty(routeIdField))
        {
          gpMessages.AddError(0, string.Format(Properties.Resources.RouteIDFieldName,
                                               AdvancedLRS.Core.Properties.Resources.Null));
          return false;
        }
        else
        {
          gpMessages.AddMessage(string.Format(Properties.Resources.RouteIDFieldName,
                                              routeIdField));
        }
        // Adds a blank line to separate the echoed parameter values from the check's own messages.
        gpMessages.AddMessage(" ");

        return true;
      }
      catch (Exception ex)
      {
        Logger.InfoException("ParseParameters() failed: " + ex.Message, ex);
        return false;
      }
    }

    public bool RunCheck(IGPMessages gpMessages, 
                         ITrackCancel trackCancel,
                         IFeatureLayer networkLayer,
                         string monotonicityType,
                         string fromDateField,
                         string toDateField,
                         string routeIdField,
                         IWorkspace outputWorkspace, 
                         IFeatureDataset outputFeatureDataset,
                         string outputFeatureClassName)
    {
      WorkspaceEditing workspaceEditing = null;
      try
      {
        IFeatureClass networkFC = networkLayer.FeatureClass;
        // Input field indexes are looked up by the names that ParseParameters returned and are
        // reused for every route.
        int routeIdIndex = networkFC.FindField(routeIdField);
        int shapeIndex = networkFC.FindField(networkFC.ShapeFieldName);
        int fromDateIndex = networkFC.FindField(fromDateField);
        int toDateIndex = networkFC.FindField(toDateField);
        // The output class is given the input's geometry definition, so its spatial reference and
        // Z/M settings match the routes.
        IGeometryDef inputGeomDef = networkFC.Fields.get_Field(shapeIndex).GeometryDef;
        IFeatureClass outputFC;
        if (!CreateOutputFeatureClass(outputWorkspace, outputFeatureDataset, outputFeatureClassName, inputGeomDef, out outputFC))
        {
          gpMessages.AddError(0, Properties.Resources.CannotCreateOrOpenOutputFeatureClass);
          return false;
        }
        // One edit session on the output workspace covers the whole loop. The finally block stops
        // it and saves, whether the loop ends normally, is cancelled or throws.
        workspaceEditing = new WorkspaceEditing((((IDataset)outputFC).Workspace) as IWorkspaceEdit2);
        workspaceEditing.StartEditing(true);
        workspaceEditing.StartEditOperation();
        int totalRouteCount = 0;
        IQueryFilter qf = new QueryFilterClass();
        // A selection on the layer takes precedence: when it has one, only selected routes are
        // read, and totalRouteCount is the selection size. Otherwise the layer's definition
        // expression, if any, filters a search of the whole class.
        IFeatureCursor featureCursor = null;
        // Feature cursor will be released by ComReleaser 
        using (ComReleaser comReleaser = new ComReleaser())
        {
          IFeatureSelection fs = networkLayer as IFeatureSelection;
          if (fs.SelectionSet.Count > 0)
          {
            ICursor cursor;
            fs.SelectionSet.Search(null, true, out cursor);
            featureCursor = cursor as IFeatureCursor;
            totalRouteCount = fs.SelectionSet.Count;
          }
          IFeatureLayerDefinition fld = networkLayer as IFeatureLayerDefinition;
          if (fld.DefinitionExpression.Length > 0)
            qf.WhereClause = fld.DefinitionExpression;          
          if (featureCursor == null)
          {
            // A recycling cursor reuses one feature object, which works here because each route's
            // values are read before the next NextFeature call.
            featureCursor = networkFC.Search(qf, true);
            totalRouteCount = ((ITable) networkFC).RowCount(qf);
          }
          comReleaser.ManageLifetime(featureCursor);

          // The progressor is set up only when the cancel tracker also supports step progress and
          // there is at least one route to count.
          IStepProgressor stepProgressor = trackCancel as IStepProgressor;
          if ((stepProgressor != null) && (totalRouteCount > 0))
          {
            stepProgressor.MinRange = 0;
            stepProgressor.MaxRange = totalRouteCount;
            if (stepProgressor.MaxRange > 0)
              stepProgressor.StepValue = 1;
            stepProgressor.Message = Properties.Resources.DetectingNonMonotonicRoutes;
            stepProgressor.Position = 0;
            stepProgressor.Show();
          }

          int nonMonotonicRouteCount = 0;
          IFeature route;
          while ((route = featureCursor.NextFeature()) != null)
          {
            // Cancelling returns true, not false, and edits made so far are still saved by the
            // finally block.
            if ((trackCancel != null) && (!trackCancel.Continue()))
            {
              gpMessages.AddMessage(Properties.Resources.CancelPressed);
              return true;
            }
            string calRouteID = (route.get_Value(routeIdIndex)).ToString();
            object fromDate = route.get_Value(fromDateIndex);
            object toDate = route.get_Value(toDateIndex);
            // Counts routes for which DetectNonMonotonicSegments returns true.
            if (DetectNonMonotonicSegments(monotonicityType, route, calRouteID, outputFC, fromDate, toDate))
              nonMonotonicRouteCount++;
          }

          gpMessages.AddMessage(string.Format(Properties.Resources.NonMonotonicRoutesFound,
                                              nonMonotonicRouteCount.ToString()));
          gpMessages.AddMessage(" ");
        }
        return true;
      }
      catch (Exception ex)
      {
        Logger.InfoException("RunCheck() failed: " + ex.Message, ex);
        return false;
      }
      finally
      {
        if (workspaceEditing != null)
        {
          workspaceEditing.StopEditOperation();
          workspaceEditing.StopEditing(true);
        }
      }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Detect the non-monotonic segments of a route and store them as output features
    /// </summary>
    private bool DetectNonMonotonicSegments(
      string monotonicityType, 
      IFeature route, 
      string routeId, 
      IFeatureClass outputFC,
      object fromDate,
      object toDate)
    {
      try
      {
        // ShapeCopy gives a copy, so the segment work below never touches the stored route
        // geometry.
        IPolyline polyline = route.ShapeCopy as IPolyline;
        ISegmentCollection routeSegmentCollection = polyline as ISegmentCollection;
        // No need to process empty polyline
        if (polyline == null || polyline.IsEmpty)
          return true;

        // A route that is wholly monotonic returns false unless the request asks for the opposite
        // direction. For example, an increasing route is accepted for "Increasing" and for any
        // other type text, but for "Decreasing" it falls through and the whole route is reported.
        IMSegmentation3 routeMSeg = polyline as IMSegmentation3;
        // If the route is monotonic and it agrees with detection request, return.
        if (routeMSeg.MMonotonic == esriMMonotonicEnum.esriMMonotonicIncreasing && !monotonicityType.Equals("Decreasing"))
          return false;
        if (routeMSeg.MMonotonic == esriMMonotonicEnum.esriMMonotonicDecreasing && !monotonicityType.Equals("Increasing"))
          return false;

        // A route that is not monotonic is split into its bad stretches. A route that is monotonic
        // but in the unwanted direction becomes one stretch spanning MMin to MMax, whatever its
        // actual direction.
        List<SegmentHelper> badSegments;
        // Get all non-monotonic polylines
        if (routeMSeg.MMonotonic == esriMMonotonicEnum.esriMMonotonicNotMonotonic)
          badSegments = GetAllBadSegments(polyline, monotonicityType);
        else
        {
          badSegments = new List<SegmentHelper>();
          badSegments.Add(new SegmentHelper(routeSegmentCollection, routeMSeg.MMin, routeMSeg.MMax));
        }
        // Create output features
        foreach (SegmentHelper segHelper in badSegments)      
          StoreOutputFeature(outputFC, routeId, segHelper.FromM, segHelper.ToM, segHelper.SegmentCollection, fromDate, toDate);      

        // Returns true when at least one stretch was written. An empty shape also returns true,
        // above, without writing anything, so RunCheck counts it.
        return badSegments.Count > 0;
      }
      catch (Exception ex)
      {
        Logger.InfoException("DetectNonMonotonicSegments() failed: " + ex.Message, ex);
        return false;
      }
    }

    /// <summary>
    /// given a polyline, return all non-monotonic segments
    /// </summary>
    private List<SegmentHelper> GetAllBadSegments(IPolyline routePolyline, string monotonicityType)
    {
      // The returned value - each element is a list of bad segments
      var badSegments = new List<SegmentHelper>();

      IPointCollection polylinePointColl = routePolyline as IPointCollection;
      ISegmentCollection polylineSegmentCollection = routePolyline as ISegmentCollection;
      IMSegmentation3 polylineMSeg = routePolyline as IMSegmentation3;

      // A polyline with fewer than two points has no segment to judge and yields an empty list.
      if (polylinePointColl == null || polylinePointColl.PointCount < 2)
        return badSegments;

      IPolyline mainSegment;
      IPolyline loopSegment;
      bool commonPoint;
      // Lollipop detection gives the main stem, which is used below to keep the junction where the
      // loop meets the stem from being reported as a measure jump.
      bool isLollipop = LollipopUtils.IsLollipop(routePolyline, out mainSegment, out loopSegment, out commonPoint);

      // Check if the route is loosely monotonic
      // First, search from beginning to find the correct order

      esriMMonotonicEnum esriRouteMonotonicity = esriMMonotonicEnum.esriMMonotonicNotMonotonic;
      // A requested direction is used as given. For any other type text, the direction is taken
      // from the first pair of neighbouring points whose Ms differ and are both numbers. For
      // example, Ms of NaN, 5, 5, 8 skip the first two pairs and settle on increasing from 5 to 8.
      if (monotonicityType.Equals("Increasing"))
        esriRouteMonotonicity = esriMMonotonicEnum.esriMMonotonicIncreasing;
      else if (monotonicityType.Equals("Decreasing"))
        esriRouteMonotonicity = esriMMonotonicEnum.esriMMonotonicDecreasing;
      else
      {
        for (int i = 0; i <= (polylinePointColl.PointCount - 2); i++)
        {
          IPoint fromPoint = polylinePointColl.get_Point(i);
          IPoint toPoint = polylinePointColl.get_Point(i + 1);
          if ((fromPoint.M != toPoint.M) &&
              !(double.IsNaN(fromPoint.M)) && !(double.IsNaN(toPoint.M)))
          {
            esriRouteMonotonicity = fromPoint.M < toPoint.M
                                    ? esriMMonotonicEnum.esriMMonotonicIncreasing
                                    : esriMMonotonicEnum.esriMMonotonicDecreasing;
            break;
          }
        }
      }

      // If all of the measures are equal or NaN the whole polyline is "not monotonic"
      if (esriRouteMonotonicity == esriMMonotonicEnum.esriMMonotonicNotMonotonic)
      {
        // With no direction found, every M is equal or NaN, and the whole polyline becomes a
        // single bad stretch.
        badSegments.Add(new SegmentHelper(polylineSegmentCollection, polylineMSeg.MMin, polylineMSeg.MMax));
        return badSegments;
      }

      // Get all part ends
      HashSet<int> partPointIndexes = GetPartIndexes(routePolyline);

      // Go through all segments
      var splitOrders = new List<object>();
      // splitOrders collects two kinds of entry in segment order. An int is the index of a bad
      // segment. An int pair {i, i+1} marks a measure jump between the last segment of one part
      // and the first segment of the next.
      for (int i = 0; i < polylineSegmentCollection.SegmentCount; i++)
      {
        ISegment currentSegment = polylineSegmentCollection.get_Segment(i);
        ISegment nextSegment;
        if (i < polylineSegmentCollection.SegmentCount - 1)
          nextSegment = polylineSegmentCollection.get_Segment(i + 1);
        else
          nextSegment = null;

        // Segments with NaN from or to measures are bad segments
        if (double.IsNaN(currentSegment.FromPoint.M) || double.IsNaN(currentSegment.ToPoint.M))
        {
          // A segment with a NaN measure at either end is bad whatever the direction.
          splitOrders.Add(i);
          continue;
        }

        if (esriRouteMonotonicity == esriMMonotonicEnum.esriMMonotonicIncreasing)
        {
          // Equal measures count as bad in an increasing route, so a flat segment such as 10 to 10
          // is flagged. The decreasing branch below treats equal measures the same way.
          if (currentSegment.FromPoint.M >= currentSegment.ToPoint.M)
            splitOrders.Add(i);

          // Increase
          // Check to see if there is a decrease between this and the next segment
          if (nextSegment != null &&
              !double.IsNaN(nextSegment.FromPoint.M) &&
              currentSegment.ToPoint.M >= nextSegment.FromPoint.M &&
              partPointIndexes.Contains(i + 1))
          {
            // This special case has to be added to handle the CommonPoint case for lollipop routes
            if (!isLollipop ||
                !mainSegment.ToPoint.TouchesPoint(currentSegment.ToPoint) ||
                !currentSegment.ToPoint.TouchesPoint(nextSegment.FromPoint))
            {
              // Within a part, one segment's end is the next one's start, so a jump in M can only
              // happen where a new part begins. That is why the check needs partPointIndexes to
              // contain i+1. For example, a part ending at M 50 followed by a part starting at M
              // 40 adds the pair here.
              splitOrders.Add(new[] { i, i + 1 });
            }
          }
        }
        else
        {
          if (currentSegment.FromPoint.M <= currentSegment.ToPoint.M)
            splitOrders.Add(i);

          // Decrease
          // Check to see if there is an increase between this and the next segment
          if ((nextSegment != null) &&
              !double.IsNaN(nextSegment.FromPoint.M) &&
              (currentSegment.ToPoint.M <= nextSegment.FromPoint.M) &&
              partPointIndexes.Contains(i + 1))
          {
            // This special case has to be added to handle the CommonPoint case for lollipop routes
            if (!isLollipop ||
                !mainSegment.ToPoint.TouchesPoint(currentSegment.ToPoint) ||
                !currentSegment.ToPoint.TouchesPoint(nextSegment.FromPoint))
            {
              splitOrders.Add(new[] { i, i + 1 });
            }
          }
        }
      }

      // Remove duplications
      for (int i = splitOrders.Count - 1; i >= 1; i--)
      {
        if (splitOrders[i] is int && splitOrders[i - 1] is int && splitOrders[i] == splitOrders[i - 1])
          splitOrders.Remove(i);
      }

      var segments = new PolylineClass();
      ((IPolyline)segments).SpatialReference = routePolyline.SpatialReference;
      // Type.Missing fills the optional before and after arguments of AddSegment, so segments are
      // appended at the end.
      object missing = Type.Missing;
      double fromM = 0;
      // Go through the splitOrder sequence. Each int is a bad segment by itself. 
      // Each Item[2,3] is a combination of Item[2] segment and Item[3] segment
      for (int i = 0; i < splitOrders.Count; i++)
      {
        // A pair becomes a zero-length line at the end of the first segment. It carries that
        // segment's end M and the next segment's start M, so in the example above the stretch runs
        // from 50 to 40. Any run of int entries is already closed before a pair, because a pair
        // leaves nextSegIdx at -1.
        if (splitOrders[i] is int[])
        {
          int firstSegIdx = (splitOrders[i] as int[])[0];
          int secondSegIdx = (splitOrders[i] as int[])[1];

          ILine newLine = new LineClass();

          // Add a degenerate segment in place of the gap that goes from non-monotonic to monotonic
          // across a part boundary. Include the m's of the previous segment
          // so that the length and temporal extent include it.
          newLine.PutCoords(polylineSegmentCollection.get_Segment(firstSegIdx).ToPoint,
                            polylineSegmentCollection.get_Segment(firstSegIdx).ToPoint);
          segments.AddSegment(newLine, ref missing, ref missing);
          badSegments.Add(new SegmentHelper(segments,
                                            polylineSegmentCollection.get_Segment(firstSegIdx).ToPoint.M,
                                            polylineSegmentCollection.get_Segment(secondSegIdx).FromPoint.M));
          segments = new PolylineClass();
          ((IPolyline)segments).SpatialReference = routePolyline.SpatialReference;
        }
        else
        {
          // Consecutive int indexes are merged into one stretch. For example, [2, 3, 4, 7] gives
          // one stretch over segments 2 to 4, running from segment 2's start M to segment 4's end
          // M, and then a stretch for segment 7 alone.
          int currSegIdx = Convert.ToInt32(splitOrders[i]);
          int nextSegIdx = -1;
          if (i < (splitOrders.Count - 1) && splitOrders[i + 1] is int)
            nextSegIdx = Convert.ToInt32(splitOrders[i + 1]);
          ISegment seg = polylineSegmentCollection.get_Segment(currSegIdx);
          segments.AddSegment(seg, ref missing, ref missing);

          // The first segment added to an empty polyline sets the run's starting measure in fromM.
          if (segments.SegmentCount == 1)
            fromM = seg.FromPoint.M;
          // A run is closed at the last entry, or when the next entry is not the next segment
          // index. A new polyline with the route's spatial reference then starts the next run.
          if ((i == (splitOrders.Count - 1)) ||
              (i < (splitOrders.Count - 1) && (currSegIdx != nextSegIdx - 1)))
          {
            double currSegToM = seg.ToPoint.M;
            badSegments.Add(new SegmentHelper(segments, fromM, currSegToM));
            segments = new PolylineClass();
            ((IPolyline) segments).SpatialReference = routePolyline.SpatialReference;
          }
        }
      }
      return badSegments;
    }

    protected void StoreOutputFeature(IFeatureClass featureClass, 
                                      string routeId,
                                      double measure1, 
                                      double measure2, 
                                      ISegmentCollection segments,
                                      object fromDate,
                                      object toDate)
    {
      WorkspaceEditing workspaceEditing = null;
      try
      {
        if (featureClass == null)
          return;

        // The geometry is made Z- and M-aware to match the output class, then simplified before it
        // is stored.
        IPolyline polyline = segments as IPolyline;
        if (polyline != null)
        {
          ((IZAware)polyline).ZAware = featureClass.HasZs();
          ((IMAware)polyline).MAware = featureClass.HasMs();
          ((IGeometry)polyline).Simplify(true, true);
        }

        if (!_outputFieldsFound)
        {
          _outputRouteIdIndex = featureClass.FindField(ROUTE_ID_FIELD_NAME);
          _outputFromMeasureIndex = featureClass.FindField(FROM_MEASURE_FIELD_NAME);
          _outputToMeasureIndex = featureClass.FindField(TO_MEASURE_FIELD_NAME);
          _outputFromDateIndex = featureClass.FindField(FROM_DATE_FIELD_NAME);
          _outputToDateIndex = featureClass.FindField(TO_DATE_FIELD_NAME);
          _outputFieldsFound = true;
        }

        // Each feature is written in its own edit operation. A success stops and saves, and
        // clearing workspaceEditing keeps the finally block from stopping again. After a failure
        // the finally block stops without saving.
        workspaceEditing = new WorkspaceEditing(((IDataset)featureClass).Workspace as IWorkspaceEdit2);
        workspaceEditing.StartEditing(true);
        workspaceEditing.StartEditOperation();
        using (ComReleaser comReleaser = new ComReleaser())
        {
          IFeature outputFeature = featureClass.CreateFeature();
          comReleaser.ManageLifetime(outputFeature);

          // Route IDs longer than 100 characters are cut to fit the 100-character RouteID field
          // that CreateOutputFeatureClass defines.
          outputFeature.set_Value(_outputRouteIdIndex, routeId.Length <= 100 ? routeId : routeId.Substring(0, 100));
          outputFeature.set_Value(_outputFromMeasureIndex, measure1);
          outputFeature.set_Value(_outputToMeasureIndex, measure2);
          outputFeature.set_Value(_outputFromDateIndex, fromDate);
          outputFeature.set_Value(_outputToDateIndex, toDate);
          outputFeature.Shape = polyline;
          outputFeature.Store();
        }

        workspaceEditing.StopEditOperation();
        workspaceEditing.StopEditing(true);
        workspaceEditing = null;
      }
      catch (Exception ex)
      {
        Logger.InfoException("StoreOutputFeature() failed: " + ex.Message, ex);
      }
      finally
      {
        if (workspaceEditing != null)
        {
          workspaceEditing.StopEditOperation();
          workspaceEditing.StopEditing(false);
        }
      }
    }

    protected bool CreateOutputFeatureClass(IWorkspace workspace, IFeatureDataset outputFeatureDataset, string featureClassName, IGeometryDef geometryDef, out IFeatureClass featureClass)
    {
      featureClass = null;
      try
      {
        // If a feature class with this name already exists, it is opened and reused as it is, so
        // new rows are added to what it already holds.
        IFeatureWorkspace featureWorkspace = workspace as IFeatureWorkspace;
        IWorkspace2 workspace2 = workspace as IWorkspace2;
        if (workspace2 != null && workspace2.NameExists[esriDatasetType.esriDTFeatureClass, featureClassName])
        {
          featureClass = featureWorkspace.OpenFeatureClass(featureClassName);
          return true;
        }

        // The description's required fields supply the object ID and shape fields. The five output
        // fields are added after them.
        IFields fields = new FeatureClassDescriptionClass().RequiredFields;
        var fieldsEdit = (IFieldsEdit)fields;
        IField outputField = new FieldClass();
        ((IFieldEdit)outputField).Name = ROUTE_ID_FIELD_NAME;
        ((IFieldEdit)outputField).Type = esriFieldType.esriFieldTypeString;
        ((IFieldEdit)outputField).Length = 100;
        fieldsEdit.AddField(outputField);

        outputField = new FieldClass();
        ((IFieldEdit)outputField).Name = FROM_MEASURE_FIELD_NAME;
        ((IFieldEdit)outputField).Type = esriFieldType.esriFieldTypeDouble;
        fieldsEdit.AddField(outputField);

        outputField = new FieldClass();
        ((IFieldEdit)outputField).Name = TO_MEASURE_FIELD_NAME;
        ((IFieldEdit)outputField).Type = esriFieldType.esriFieldTypeDouble;
        fieldsEdit.AddField(outputField);

        outputField = new FieldClass();
        ((IFieldEdit)outputField).Name = FROM_DATE_FIELD_NAME;
        ((IFieldEdit)outputField).Type = esriFieldType.esriFieldTypeDate;
        fieldsEdit.AddField(outputField);

        outputField = new FieldClass();
        ((IFieldEdit)outputField).Name = TO_DATE_FIELD_NAME;
        ((IFieldEdit)outputField).Type = esriFieldType.esriFieldTypeDate;
        fieldsEdit.AddField(outputField);

        fields = fieldsEdit;

        // The shape field found among the required fields gets the input's geometry definition,
        // and its name is passed to the create call.
        string shapeFieldName = "";
        for (int i = 0; i < fields.FieldCount; i++)
        {
          if (fields.get_Field(i).Type == esriFieldType.esriFieldTypeGeometry)
          {
            outputField = fields.get_Field(i);
            shapeFieldName = outputField.Name;
            ((IFieldEdit)outputField).GeometryDef = geometryDef;
            break;
          }
        } 
        // The class is created inside the feature dataset when ParseParameters found one, and
        // directly in the workspace otherwise.
        if (outputFeatureDataset == null)
          featureClass = featureWorkspace.CreateFeatureClass(
                              featureClassName,
                              fields, null,
                              null,
                              esriFeatureType.esriFTSimple,
                              shapeFieldName,
                              "");
        else
          featureClass = outputFeatureDataset.CreateFeatureClass(
                              featureClassName,
                              fields, null,
                              null,
                              esriFeatureType.esriFTSimple,
                              shapeFieldName,
                              "");
        return true;
      }
      catch (Exception ex)
      {
        Logger.InfoException("CreateOutputFeatureClass() failed: " + ex.Message, ex);
        return false;
      }
    }

    private HashSet<int> GetPartIndexes(IPolyline polyline)
    {
      try
      {
        // Returns the index of the first segment of each part after the first. For example, parts
        // with 2, 3 and 1 segments give {2, 5}. A single-part polyline, a geometry that is not a
        // collection, or any exception gives an empty set.
        HashSet<int> partIndexes = new HashSet<int>();
        IGeometryCollection partColl = polyline as IGeometryCollection;
        if ((partColl == null) || (partColl.GeometryCount == 1))
          return partIndexes;

        // Running total of segments in the parts before iPart, which is the overall index of
        // iPart's first segment.
        int totalSegmentCount = 0;
        for (int iPart = 0; iPart < partColl.GeometryCount; ++iPart)
        {
          if (iPart > 0)
            partIndexes.Add(totalSegmentCount);
          totalSegmentCount += (partColl.get_Geometry(iPart) as ISegmentCollection).SegmentCount;
        }
        return partIndexes;
      }
      catch (Exception)
      {
        return new HashSet<int>();
      }
    }
    #endregion
   }
}

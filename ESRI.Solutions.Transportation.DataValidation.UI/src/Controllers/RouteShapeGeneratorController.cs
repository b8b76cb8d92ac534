/*
 * Backs a geoprocessing tool that regenerates route shapes for a linear referencing network layer.
 * CreateParameterInfo declares a required network layer input and a derived polyline output that
 * depends on it. UpdateParameters copies the network value into the output whenever the network
 * parameter changes. ParseParameters decodes that value into a feature layer, its definition
 * query, and the Lrs and Network the layer's class belongs to. RegenerateRouteShapes takes those
 * out values and hands them, with the layer's selection, to NetworkPersistenceManager.
 */
using System;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using ESRI.Solutions.Transportation.DataValidation.UI.Geoprocessing;
using ESRI.Solutions.Transportation.DataValidation.UI.Properties;
using NLog;
using CoreResources = ESRI.Solutions.AdvancedLRS.Core.Properties.Resources;

namespace ESRI.Solutions.Transportation.DataValidation.UI.Controllers
{
  public class RouteShapeGeneratorController
  {
    /// <summary>
    /// These indexes must match the order in which CreateParameterInfo adds the parameters.
    /// </summary>
    private const int NetworkParamIndex = 0;
    private const int OutputFCParamIndex = 1;

    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// One GPUtilitiesClass instance is shared by all instances of this controller.
    /// </summary>
    private static readonly GPUtilitiesClass GpUtilities = new GPUtilitiesClass();

    public IArray CreateParameterInfo()
    {
      try
      {
        var parameters = new ArrayClass();

        // 0
        IGPParameter param = DataValidationGpUtilities.CreateNetworkLayerGpParameter(esriGPParameterType.esriGPParameterTypeRequired);
        parameters.Add(param);

        // 1
        IGPParameter paramDep = DataValidationGpUtilities.CreateOutputFeatureLayerGpParameter(esriGPParameterType.esriGPParameterTypeDerived, esriGeometryType.esriGeometryPolyline, "out_feature");
        IGPParameterEdit paramDepEdit = (IGPParameterEdit) paramDep;
        // Ties the derived output to the parameter named in_network, so the output follows that
        // input.
        paramDepEdit.AddDependency("in_network");
        parameters.Add(paramDep);

        return parameters;
      }
      catch (Exception ex)
      {
        Logger.ErrorException("CreateParameterInfo() failed: " + ex.Message, ex);
        // On failure the error is logged and the caller receives null instead of a parameter
        // array.
        return null;
      }
    }

    public void UpdateParameters(IArray parameters)
    {
      try
      {
        // Changes to any other parameter leave the output untouched.
        if (Utils.GetChangedParameterIndex(parameters) != NetworkParamIndex)
          return;

        IGPParameter param = parameters.get_Element(NetworkParamIndex) as IGPParameter;
        IGPValue inRouteValue = GpUtilities.UnpackGPValue(param);
        if (inRouteValue.IsEmpty())
          return;

        IFeatureClass inputFc;
        IQueryFilter qf;
        GpUtilities.DecodeFeatureLayer(inRouteValue, out inputFc, out qf);
        if (inputFc == null)
        {
          Logger.Debug("Network layer is invalid ('" + inRouteValue.GetAsText() + "')");
          return;
        }

        param = parameters.get_Element(OutputFCParamIndex) as IGPParameter;
        // A clone is packed so the output holds its own value object rather than the input's.
        GpUtilities.PackGPValue(inRouteValue.Clone(), param);
      }
      catch (Exception ex)
      {
        // Failures here are logged at info level and swallowed, so parameter updating does not
        // throw.
        Logger.InfoException("UpdateParameters() failed: " + ex.Message, ex);
      }
    }

    public bool ParseParameters(IArray parameters, IGPMessages gpMessages, out IFeatureLayer networkLayer, out string networkQueryDefinitionExpression, out Lrs lrs, out Network network)
    {
      // All out values are cleared first, so every return path, including the catch, leaves them
      // defined.
      networkLayer = null;
      networkQueryDefinitionExpression = null;
      lrs = null;
      network = null;

      try
      {
        IGPParameter param = parameters.get_Element(NetworkParamIndex) as IGPParameter;
        IGPValue networkValue = GpUtilities.UnpackGPValue(param);
        try
        {
          // DecodeLayer is tried first; if it throws, the catch below rebuilds a layer from the
          // decoded feature class.
          networkLayer = GpUtilities.DecodeLayer(networkValue) as IFeatureLayer;
        }
        catch (Exception)
        {
          // The fallback wraps the feature class in a new FeatureLayer named by its alias. Any
          // filter's where clause becomes the layer's definition query, so the steps below see the
          // same shape as a real layer.
          IFeatureClass fc;
          IQueryFilter qf;
          GpUtilities.DecodeFeatureLayer(networkValue, out fc, out qf);
          if (fc != null)
          {
            networkLayer = new FeatureLayerClass();
            networkLayer.FeatureClass = fc;
            networkLayer.Name = fc.AliasName;
            if (qf != null)
              ((ITableDefinition) networkLayer).DefinitionExpression = qf.WhereClause;
          }
        }

        // Reached when neither decoding produced a layer; the error reports the layer value as
        // null.
        if (networkLayer == null)
        {
          gpMessages.AddError(0, string.Format(Resources.NetworkLayerValue, CoreResources.Null));
          return false;
        }
        gpMessages.AddMessage(string.Format(Resources.NetworkLayerValue, networkLayer.Name));

        // An empty definition expression is still returned, but only a non-empty one is reported
        // as a message.
        ITableDefinition td = networkLayer as ITableDefinition;
        if (td != null)
        {
          networkQueryDefinitionExpression = td.DefinitionExpression;
          if (!string.IsNullOrEmpty(networkQueryDefinitionExpression))
          {
            gpMessages.AddMessage(string.Format(Resources.NetworkDefinitionQueryValue, networkQueryDefinitionExpression));
          }
        }

        IFeatureClass networkFc = networkLayer.FeatureClass;
        if (networkFc == null)
        {
          gpMessages.AddError(0, string.Format(Resources.NetworkFeatureClassValue, CoreResources.Null));
          return false;
        }

        EventTable events;
        IntersectionClass intLineClass;
        LrsEntityType entityType = networkFc.GetLrsProperties(out lrs, out network, out events, out intLineClass);
        // The feature class must belong to an Lrs and be its network; event tables and
        // intersection classes are rejected here.
        if (lrs == null || entityType != LrsEntityType.Network)
        {
          gpMessages.AddError(0, string.Format(Resources.NetworkName, CoreResources.Null));
          return false;
        }

        // Derived networks are refused before any route shapes are regenerated.
        if (network != null && network.IsDerived)
        {
          gpMessages.AddError(0, Resources.GenerateRoutes_CannotProcessDerivedNetwork);
          return false;
        }

        return true;
      }
      catch (Exception ex)
      {
        Logger.ErrorException("ParseParameters() failed: " + ex.Message, ex);
        return false;
      }
    }

    public bool RegenerateRouteShapes(IGPMessages gpMessages, ITrackCancel trackCancel, IFeatureLayer networkLayer, string networkQueryDefinitionExpression, Lrs lrs, Network network)
    {
      if (lrs == null || network == null)
      {
        if (gpMessages != null)
        {
          gpMessages.AddError(0, string.Format(Resources.NetworkName, CoreResources.Null));
          return false;
        }
      }

      var progDialog = new ProgressDialogObjectsBasic(trackCancel, Resources.GeneratingRouteShapes,"", 0, true);

      // A null filter means no attribute restriction; one is built only when a definition query
      // exists.
      IQueryFilter qf = null;
      if (!string.IsNullOrEmpty(networkQueryDefinitionExpression))
      {
        qf = new QueryFilterClass();
        qf.WhereClause = networkQueryDefinitionExpression;
      }

      ISelectionSet2 selectionset = null;
      // Layers that do not support selection leave the selection set null.
      IFeatureSelection featureSelection = networkLayer as IFeatureSelection;
      if (featureSelection != null)
      {
        selectionset = featureSelection.SelectionSet as ISelectionSet2;
      }

      NetworkPersistenceManager persistenceManager = new NetworkPersistenceManager(lrs, network);
      persistenceManager.RegenerateRoutesShapes(qf, progDialog, selectionset, gpMessages);
      qf.ReleaseComObject();
      return true;
    }

  }
}

/*
 * Backs a geoprocessing tool that regenerates the points of an LRS intersection class. It builds
 * the tool's parameter list, and it checks and adjusts parameters while the user fills in the
 * dialog. At run time it parses the parameters and then hands the work to
 * IntersectionClassManager. The static dialog methods share only the GPUtilities helper and the
 * fixed parameter positions; the instance methods report through the IGPMessages given to the
 * constructor. ParseParameters has to run first, because its outputs (LRS, network, intersection
 * class, route ids, start time and lock flags) are exactly what GenerateIntersectionPoints takes.
 * The route ids come from the network layer's selection or custom definition query, and they can
 * be narrowed to routes the current user edited in the current version.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.Transportation.DataValidation.UI.Geoprocessing;
using ESRI.Solutions.Transportation.DataValidation.UI.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using Array = ESRI.ArcGIS.esriSystem.Array;

namespace ESRI.Solutions.Transportation.DataValidation.UI.Controllers
{
    /// <summary>
    /// Controller class to connect the IntersectionPointsUpdaterGpTool to the IntersectionClassManager
    /// </summary>
    internal class IntersectionPointsUpdaterController
    {
        #region Private Fields

        /// <summary>
        /// Positions in the array that CreateParameterInfo builds. In Designer the two lock
        /// checkboxes are not added, so the edited-by-me checkbox sits at position 3 and the output
        /// at position 4. Any code that reads positions 3 to 6 has to allow for that shift, as
        /// UpdateParameters and ParseParameters do.
        /// </summary>
        private const int IntersectionLayerParamIndex = 0;
        private const int NetworkLayerParamIndex = 1;
        private const int StartTimeParamIndex = 2;
        private const int LockRoutesParamIndex = 3;
        private const int LockIntersectingRoutesParamIndex = 4;
        private const int OnlyCalculateEditedRoutesParamIndex = 5;
        private const int OutputFCParamIndex = 6;
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// One shared helper is used by every method to unpack parameter values and decode feature
        /// layers into a feature class and query filter.
        /// </summary>
        private static readonly GPUtilities GpUtil = new GPUtilitiesClass() as GPUtilities;
        /// <summary>
        /// The message sink used by ParseParameters, GenerateIntersectionPoints and the helpers
        /// they call. Those methods call it without a null check, so a controller used for them
        /// needs a real IGPMessages. The static dialog methods take their messages as an argument
        /// instead.
        /// </summary>
        private readonly IGPMessages _messages;

        #endregion Private Fields

        #region Public Constructor

        public IntersectionPointsUpdaterController(IGPMessages messages = null)
        {
            _messages = messages;
        }

        #endregion Public Constructor

        #region Public members

        /// <summary>
        /// Create the list of parameters that the gp tool will accept.
        /// </summary>
        /// <returns>An array of gp parameters.</returns>
        public static IArray CreateParameterInfo()
        {
            // Any failure while building the list is logged and null is returned, so the caller
            // gets no parameter list rather than an exception.
            try
            {
                IArray gpParameters = new ArrayClass();

                // This domain allows only simple point feature classes. It is applied to the
                // intersection input and, as a clone, to the output, so both sides accept the same
                // kind of data.
                IGPFeatureClassDomain intersectionClassDomain = new GPFeatureClassDomainClass();
                intersectionClassDomain.AddType(esriGeometryType.esriGeometryPoint);
                intersectionClassDomain.AddFeatureType(esriFeatureType.esriFTSimple);

                // Intersection Layer
                IGPParameterEdit intersectionLayerParam = new GPParameterClass
                {
                    Name = "in_intersection_layer",
                    DisplayName = Resources.IntersectionLayer,
                    Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                    DataType = new GPFeatureLayerType(),
                    ParameterType = esriGPParameterType.esriGPParameterTypeRequired,
                    Value = new GPFeatureLayer(),
                    Domain = intersectionClassDomain as IGPDomain,
                };
                // Position 0 (IntersectionLayerParamIndex) is the only required parameter;
                // everything after it is optional or derived.
                gpParameters.Add(intersectionLayerParam);

                // The network layer is optional. When it is empty, ParseParameters collects no
                // route selection, and FindEditedRoutes opens the network feature class itself.
                IGPParameter networkParam = DataValidationGpUtilities.CreateNetworkLayerGpParameter(esriGPParameterType.esriGPParameterTypeOptional);
                gpParameters.Add(networkParam);

                IGPParameter startDateParam = DataValidationGpUtilities.CreateDateGpParameter("in_start_time", Resources.StartTime, esriGPParameterType.esriGPParameterTypeOptional, esriGPParameterDirection.esriGPParameterDirectionInput);
                gpParameters.Add(startDateParam);

                // The lock checkboxes are added only outside Designer. Their absence moves every
                // later parameter down by two positions, which the readers of this array must
                // mirror.
                if (ProductEnvironment.GetProductType() != ProductType.Designer)
                {
                    IGPParameter lockRoutesParam = DataValidationGpUtilities.CreateCheckboxGpParameter(esriGPParameterType.esriGPParameterTypeOptional, "DO_NOT_LOCK_ROUTES", "LOCK_ROUTES", Resources.LockRoutes, "in_lock_routes", true);
                    gpParameters.Add(lockRoutesParam);
                    IGPParameter lockIntersectingRoutesParam = DataValidationGpUtilities.CreateCheckboxGpParameter(esriGPParameterType.esriGPParameterTypeOptional, "DO_NOT_LOCK_INTERSECTING_ROUTES", "LOCK_INTERSECTING_ROUTES", Resources.LockIntersectingRoutes, "in_lock_intersecting_routes", true);
                    gpParameters.Add(lockIntersectingRoutesParam);
                }
                // In Designer this checkbox lands at position 3, and otherwise at position 5
                // (OnlyCalculateEditedRoutesParamIndex).
                IGPParameter proccessOnlyRoutesEditedByMeParam = DataValidationGpUtilities.CreateCheckboxGpParameter(esriGPParameterType.esriGPParameterTypeOptional, "CALCULATE_INTERSECTIONS_FOR_ALL_ROUTES", "ONLY_CALCULATE_INTERSECTIONS_FOR_ROUTES_EDITED_BY_ME_IN_CURRENT_VERSION", Resources.OnlyUpdateIntersectionsOnRoutesEditedByMe, "in_only_calculate_intersections_for_routes_edited_by_me_in_current_version", true);
                gpParameters.Add(proccessOnlyRoutesEditedByMeParam);

                IGPDataType tableViewType = new GPTableViewType();
                new GPCompositeDataType().AddDataType(tableViewType);
                // The output is a derived parameter that depends on the input layer.
                // UpdateParameters packs a clone of the input value into it, so the tool reports
                // the intersection feature class it updated as its output.
                IGPParameterEdit featureClassParam = new GPParameterClass
                {
                    Name = "out_features",
                    DisplayName = Resources.OutputFeatureClass,
                    Direction = esriGPParameterDirection.esriGPParameterDirectionOutput,
                    DataType = new DEFeatureClassType(),
                    ParameterType = esriGPParameterType.esriGPParameterTypeDerived,
                    Value = new DEFeatureClass(),
                    Domain = intersectionClassDomain.Clone() as IGPDomain,
                };
                // The dependency name must match the Name given to the intersection layer
                // parameter above.
                featureClassParam.AddDependency("in_intersection_layer");
                gpParameters.Add(featureClassParam);

                return gpParameters;
            }
            catch (Exception ex)
            {
                Logger.ErrorException("CreateParameterInfo() failed: " + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Updates tool parameter messages on internal parameter message updates.
        /// </summary>
        /// <param name="parameters">The geoprocessing tool parameters.</param>
        /// <param name="messages">The message container.</param>
        public static void UpdateMessages(IArray parameters, IGPMessages messages)
        {
            // Errors are logged and swallowed so validation never throws into the dialog; a check
            // that fails part way simply adds no further messages.
            try
            {
                // if intersection layer is set
                IGPValue intersectionLayerGpValue = GpUtil.UnpackGPValue(parameters.Element[IntersectionLayerParamIndex]);
                // Nothing is checked until an intersection layer has been chosen, so an empty
                // dialog shows no errors.
                if (!intersectionLayerGpValue.IsEmpty())
                {
                    Network network = null;
                    Lrs lrs = null;
                    // get LRS properties from the selected intersection layer
                    IFeatureClass intersectionFClass;
                    IQueryFilter queryFilter;
                    GpUtil.DecodeFeatureLayer(intersectionLayerGpValue, out intersectionFClass, out queryFilter);
                    EventTable routeEvent;
                    IntersectionClass intersectionClass;
                    // GetLrsProperties reports what the feature class is registered as, and it
                    // fills the LRS, network and intersection class it belongs to. Any type other
                    // than Intersection puts an error on the intersection parameter.
                    var lrsType = intersectionFClass.GetLrsProperties(out lrs, out network, out routeEvent, out intersectionClass);
                    if (lrsType != LrsEntityType.Intersection)
                    {
                        messages.ReplaceError(IntersectionLayerParamIndex, 0, Resources.NotIntersectionLayer);
                    }

                    // if network layer is set
                    IGPValue networkLayerGpValue = GpUtil.UnpackGPValue(parameters.Element[NetworkLayerParamIndex]);
                    // The network layer is checked only when it is set, and only against the LRS
                    // and network found for the intersection layer.
                    if (!networkLayerGpValue.IsEmpty())
                    {
                        // get network layer gp feature class
                        IFeatureClass networkFClass;
                        GpUtil.DecodeFeatureLayer(networkLayerGpValue, out networkFClass, out queryFilter);

                        // parse Network properties
                        EventTable eTable;
                        Lrs mLrsLayer;
                        Network mNetworkLayer;
                        IntersectionClass ic;
                        // Only a route feature class can pair with the intersection layer; any
                        // other entity type gets the not-corresponding error in the else branch
                        // below.
                        if (networkFClass.GetLrsProperties(out mLrsLayer, out mNetworkLayer, out eTable, out ic) == LrsEntityType.Route)
                        {
                            // check if the intersection layer and network layer are part of the same network
                            if ((network == null || lrs != mLrsLayer || mNetworkLayer == null || network.NetworkId != mNetworkLayer.NetworkId))
                            {
                                if (network.NetworkId == mNetworkLayer.NetworkId && lrs.LrsId == mLrsLayer.LrsId)
                                {
                                    // With equal network and LRS ids, a remote database workspace
                                    // is reported as a version mismatch between the two layers.
                                    // Any other workspace type is reported as the intersection
                                    // layer not being registered with that network.
                                    if ((lrs.FeatureWorkspace as IWorkspace).Type == esriWorkspaceType.esriRemoteDatabaseWorkspace)
                                    {
                                        messages.ReplaceError(NetworkLayerParamIndex, 0, Resources.NetworkNotTheSameVersionAsIntersectionLayer);
                                    }
                                    else
                                    {
                                        messages.ReplaceError(NetworkLayerParamIndex, 0, string.Format(Resources.IntersectionLayerNotRegisteredWithNetwork, mNetworkLayer.Name));
                                    }
                                }
                                else
                                {
                                    // Here the network or LRS ids differ, so the layer belongs to
                                    // another network or LRS.
                                    messages.ReplaceError(NetworkLayerParamIndex, 0, Resources.NetworkDoesntCorrespondToIntersectionLayer);
                                }
                            }
                        }
                        else
                        {
                            messages.ReplaceError(NetworkLayerParamIndex, 0, Resources.NetworkDoesntCorrespondToIntersectionLayer);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("UpdateMessages() failed: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Updates the tool parameters.
        /// </summary>
        /// <param name="parameters">The geoprocessing tool parameters.</param>
        public static void UpdateParameters(IArray parameters)
        {
            // As in UpdateMessages, failures are logged only, leaving the parameters as they were.
            try
            {
                // This starts as true so the lock rule at the end still runs when the intersection
                // layer is unchanged or cannot be decoded.
                var isWorkspaceVersioned = true;
                var requiredParam = parameters.Element[IntersectionLayerParamIndex] as IGPParameter;
                // The lock checkboxes are not added in Designer, so they are not read there.
                var isDesigner = ProductEnvironment.GetProductType() == ProductType.Designer;
                // In Designer these positions hold other parameters (edited-by-me and the output),
                // so they must not be read as lock checkboxes.
                var lockIntersectingRoutesParam = isDesigner ? null : parameters.Element[LockIntersectingRoutesParamIndex] as IGPParameterEdit;
                var lockRoutesParam = isDesigner ? null : parameters.Element[LockRoutesParamIndex] as IGPParameterEdit;

                // HasBeenValidated is false only when the intersection layer changed since the
                // last validation, so the output copy and the lock enablement are recomputed just
                // once per change.
                if (requiredParam != null && !requiredParam.HasBeenValidated)
                {
                    var intersectionClassLayerGpValue = GpUtil.UnpackGPValue(requiredParam);
                    if (intersectionClassLayerGpValue != null)
                    {
                        // Propagate the output param "dependency" to document the output connection is also the input.
                        var outputFCParam = parameters.Element[parameters.Count - 1] as IGPParameter;
                        if (outputFCParam != null)
                        {
                            var outputGPValue = intersectionClassLayerGpValue.Clone();
                            GpUtil.PackGPValue(outputGPValue, outputFCParam);
                        }
                        if (!intersectionClassLayerGpValue.IsEmpty())
                        {
                            IFeatureClass intersectionClassFClass;
                            IQueryFilter intersectionClassQueryFilter;
                            GpUtil.DecodeFeatureLayer(intersectionClassLayerGpValue, out intersectionClassFClass, out intersectionClassQueryFilter);

                            if (intersectionClassFClass != null)
                            {
                                // Only a remote database workspace counts as versioned. For any
                                // other workspace both lock checkboxes are set to false and
                                // disabled, which matches GenerateIntersectionPoints, where locks
                                // are taken only in remote database workspaces.
                                isWorkspaceVersioned = (intersectionClassFClass.GetFeatureWorkspace() as IWorkspace).Type == esriWorkspaceType.esriRemoteDatabaseWorkspace;
                                if (lockRoutesParam != null && lockIntersectingRoutesParam != null)
                                {
                                    var defaultGpValue = new GPBooleanClass { Value = false };
                                    if (!isWorkspaceVersioned)
                                    {
                                        lockRoutesParam.Value = lockIntersectingRoutesParam.Value = defaultGpValue;
                                    }
                                    lockRoutesParam.Enabled = isWorkspaceVersioned;
                                    lockIntersectingRoutesParam.Enabled = isWorkspaceVersioned;
                                }
                            }
                        }
                    }
                }

                // "Lock intersecting routes" depends on "lock routes". For example, when the user
                // clears "lock routes", the second box is set to false and greyed out; checking
                // "lock routes" again re-enables it. This rule runs on every update, not only
                // after the layer changes.
                if (lockRoutesParam != null && lockIntersectingRoutesParam != null && isWorkspaceVersioned)
                {
                    // The cast assumes the checkbox holds an IGPBoolean.
                    var lockRoutes = (GpUtil.UnpackGPValue(lockRoutesParam) as IGPBoolean).Value;
                    if (!lockRoutes)
                    {
                        var defaultGpValue = new GPBooleanClass { Value = false };
                        lockIntersectingRoutesParam.Value = defaultGpValue;
                    }
                    lockIntersectingRoutesParam.Enabled = lockRoutes;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("UpdateParameters() failed: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Parse the parameters object this Controller class requires.
        /// </summary>
        /// <param name="parameters">parameter array.</param>
        /// <param name="lrs">LRS parsed from the parameters.</param>
        /// <param name="network">Network parsed from the parameters.</param>
        /// <param name="intersectionClass">Intersection Class parsed from the parameters.</param>
        /// <param name="routeIdsToProcess">Routes selected in the layer represented by the first parameter.</param>
        /// <param name="startTime">Temporal edit date.</param>
        /// <param name="lockRoutes">Lock routes while processing</param>
        /// <param name="lockIntersectingRoutes">Lock intersecting routes while processing</param>
        /// <param name="isProcessOnlyRoutesEditedByMe">Only calculate intersections for routed edited by me in the current version</param>
        /// <returns>Success / Failure.</returns>
        public bool ParseParameters(IArray parameters,
                                      out Lrs lrs,
                                      out Network network,
                                      out IntersectionClass intersectionClass,
                                      out List<string> routeIdsToProcess,
                                      out DateTime? startTime,
                                      out bool lockRoutes,
                                      out bool lockIntersectingRoutes,
                                      out bool isProcessOnlyRoutesEditedByMe)
        {
            // Every out value is assigned before the try block so that all return paths, including
            // the catch, leave them set. Locks default to on and edited-by-me defaults to off. An
            // empty route list means every route.
            lrs = null;
            network = null;
            intersectionClass = null;
            startTime = null;
            routeIdsToProcess = new List<string>();
            lockRoutes = true;
            lockIntersectingRoutes = true;
            isProcessOnlyRoutesEditedByMe = false;
            try
            {
                // Intersection Fc
                IGPValue intersectionClassLayerGpValue = GpUtil.UnpackGPValue(parameters.Element[IntersectionLayerParamIndex]);
                IFeatureClass intersectionClassFClass;
                IQueryFilter intersectionClassQueryFilter;
                GpUtil.DecodeFeatureLayer(intersectionClassLayerGpValue, out intersectionClassFClass, out intersectionClassQueryFilter);
                // DecodeFeatureLayer leaves the class null when the value cannot be decoded, and
                // that ends parsing with an error on position 0.
                if (intersectionClassFClass == null)
                {
                    _messages.AddError(IntersectionLayerParamIndex, Resources.InvalidIntersectionLayer);
                    return false;
                }

                EventTable intersectionsTable;
                intersectionClass = null;
                lrs = null;
                network = null;

                // Only a feature class registered as an intersection class passes this check. The
                // call also fills lrs, network and intersectionClass, which every later step
                // dereferences.
                var type = intersectionClassFClass.GetLrsProperties(out lrs, out network, out intersectionsTable, out intersectionClass);
                if (type != LrsEntityType.Intersection)
                {
                    _messages.AddError(IntersectionLayerParamIndex, Resources.InvalidIntersectionRegistered);
                    return false;
                }
                // The workspace path, LRS, network, class and (when the workspace is versioned)
                // version names are echoed as messages so the run log records its context.
                var workspace = lrs.FeatureWorkspace as IWorkspace;
                _messages.AddMessage(string.Format(Resources.ALRSWorkspaceName, workspace.IfNotNull(w => w.PathName)));
                _messages.AddMessage(string.Format(Resources.LRSName, lrs.Name));
                _messages.AddMessage(string.Format(Resources.NetworkName, network.Name));
                _messages.AddMessage(string.Format(Resources.IntersectionClass, intersectionClass.Name));
                // The version name is written only when the workspace implements IVersion.
                var version = lrs.FeatureWorkspace as IVersion;
                if (version != null)
                {
                    _messages.AddMessage(string.Format(Resources.VersionName, version.VersionName));
                }

                // Network Layer parameter
                var networkLayerGpValue = GpUtil.UnpackGPValue(parameters.Element[NetworkLayerParamIndex]);
                IFeatureClass networkFeatureClass = null;
                if (!networkLayerGpValue.IsEmpty())
                {
                    // From here on, intersectionClassQueryFilter holds the network layer's filter
                    // (its selection and definition query), not the intersection layer's.
                    GpUtil.DecodeFeatureLayer(networkLayerGpValue, out networkFeatureClass, out intersectionClassQueryFilter);
                    IFeatureLayer layerFromGpValue = null;
                    // A real map layer is decoded only for layer values, and any failure is
                    // ignored. The fallback built below wraps the bare feature class, so it has no
                    // selection and no definition expression.
                    if (networkLayerGpValue.DataType is GPLayerType)
                    {
                        try
                        {
                            layerFromGpValue = GpUtil.DecodeLayer(networkLayerGpValue) as IFeatureLayer;
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                    if (layerFromGpValue == null)
                    {
                        layerFromGpValue = new FeatureLayerClass { FeatureClass = networkFeatureClass, Name = networkFeatureClass.AliasName };
                    }
                    Lrs layerLrs;
                    Network layerNetwork;
                    IntersectionClass layerIntersectionClass;
                    EventTable layerREvent;
                    var layerLrsType = networkFeatureClass.GetLrsProperties(out layerLrs, out layerNetwork, out layerREvent, out layerIntersectionClass);
                    if (layerLrsType == LrsEntityType.Route)
                    {
                        // The two LRS objects are compared by reference. Any difference fails
                        // parsing. Equal network and LRS ids in a remote database workspace are
                        // reported as a version mismatch; everything else is reported as a layer
                        // that does not correspond.
                        if (lrs != layerLrs)
                        {
                            if ((network.NetworkId == layerNetwork.NetworkId && lrs.LrsId == layerLrs.LrsId) &&
                                (lrs.FeatureWorkspace as IWorkspace).Type == esriWorkspaceType.esriRemoteDatabaseWorkspace)
                            {
                                _messages.AddError(NetworkLayerParamIndex, Resources.NetworkNotTheSameVersionAsIntersectionLayer);
                            }
                            else
                            {
                                _messages.AddError(NetworkLayerParamIndex, Resources.NetworkDoesntCorrespondToIntersectionLayer);
                            }
                            return false;
                        }
                    }
                    else
                    {
                        _messages.AddError(NetworkLayerParamIndex, Resources.NetworkDoesntCorrespondToIntersectionLayer);
                        return false;
                    }

                    if (intersectionClassQueryFilter != null) // extract selected route ids from feature layer
                    {
                        // A where clause that equals the layer's default temporal definition query
                        // (as isDefQueryCustom decides) is cleared so it does not count as a user
                        // filter. A custom clause is kept and limits which routes are read.
                        if (!string.IsNullOrWhiteSpace(intersectionClassQueryFilter.WhereClause) && !isDefQueryCustom(layerFromGpValue, lrs, network))
                        {
                            intersectionClassQueryFilter.WhereClause = "";
                        }
                        var selection = layerFromGpValue as IFeatureSelection;
                        // Route ids are read only when the layer has selected features or a custom
                        // clause remains. Otherwise the list stays empty, which downstream means
                        // every route.
                        if ((selection != null && selection.SelectionSet.Count != 0)
                            || !string.IsNullOrWhiteSpace(intersectionClassQueryFilter.WhereClause))
                        {
                            routeIdsToProcess = getSelectedRouteIds(networkFeatureClass, intersectionClassQueryFilter, network.PersistedFeatureClassRouteIdFieldName);
                        }
                    }
                    // The log line shows the map selection before any edited-by-me narrowing.
                    Logger.Info("Routes selected in the map:" + routeIdsToProcess.AsCommaSeparatedString());
                }

                // Start Time parameter
                DataValidationGpUtilities.ParseDateParameter(parameters.Element[StartTimeParamIndex] as IGPParameter, out startTime);
                // The start time, or the resource text for not defined, is written as a message.
                _messages.AddMessage(string.Format(Resources.StartTimeValue, (startTime.HasValue ? startTime.Value.ToString() : Resources.NotDefined)));

                // The lock checkboxes are not added in Designer, so they are not read there.
                var isDesigner = ProductEnvironment.GetProductType() == ProductType.Designer;
                // The value is null in Designer, and an empty value keeps the default of true.
                var lockRoutesValue = isDesigner ? null : GpUtil.UnpackGPValue(parameters.Element[LockRoutesParamIndex]);
                if (lockRoutesValue != null && !lockRoutesValue.IsEmpty())
                {
                    lockRoutes = ((IGPBoolean)lockRoutesValue).Value;
                }

                // Intersecting routes are read only when routes are locked outside Designer; in
                // every other case they are not locked. This mirrors the dependency
                // UpdateParameters enforces in the dialog.
                if (lockRoutes && !isDesigner)
                {
                    var lockIntersectingRoutesValue = GpUtil.UnpackGPValue(parameters.Element[LockIntersectingRoutesParamIndex]);
                    if (!lockIntersectingRoutesValue.IsEmpty())
                    {
                        lockIntersectingRoutes = ((IGPBoolean)lockIntersectingRoutesValue).Value;
                    }
                }
                else
                {
                    lockIntersectingRoutes = false;
                }

                // Designer never locks, whatever the defaults above produced.
                if (ProductEnvironment.GetProductType() == ProductType.Designer)
                {
                    lockRoutes = lockIntersectingRoutes = false;
                }
                // In Designer this parameter takes the first lock position, as the lock checkboxes are absent.
                var processOnlyRoutesEditedByMeValue = GpUtil.UnpackGPValue(parameters.Element[isDesigner ? LockRoutesParamIndex : OnlyCalculateEditedRoutesParamIndex]);
                // An empty checkbox value keeps the default of false, so the edited-routes search
                // does not run.
                if (!processOnlyRoutesEditedByMeValue.IsEmpty())
                {
                    isProcessOnlyRoutesEditedByMe = ((IGPBoolean)processOnlyRoutesEditedByMeValue).Value;
                    if (isProcessOnlyRoutesEditedByMe)
                    {
                        // The edited routes are combined with the map selection. For example,
                        // selected {A, B, C} and edited {B, D} give {B}. If no edited routes are
                        // found, the selection is kept unchanged. With no selection, the edited
                        // list is used as is, and an empty edited list again means every route.
                        var editedRouteIds = FindEditedRoutes(lrs, network, networkFeatureClass, startTime);
                        if (routeIdsToProcess.Count() > 0)
                        {
                            if (editedRouteIds.Count > 0)
                            {
                                var intersectionRouteIds = routeIdsToProcess.ToHashSet();
                                intersectionRouteIds.IntersectWith(editedRouteIds);
                                routeIdsToProcess = intersectionRouteIds.ToList();
                            }
                        }
                        else
                        {
                            routeIdsToProcess = editedRouteIds;
                        }
                    }
                }
                if (routeIdsToProcess.Count() > 0)
                {
                    _messages.AddMessage(string.Format(Resources.SelectedRoutes, routeIdsToProcess.AsCommaSeparatedString()));
                }
                // The blank message separates the parameter summary from the processing output
                // that follows.
                _messages.AddMessage(" ");
                return true;
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported on position 0, and parsing returns false;
                // out values set before the failure keep those values.
                Logger.ErrorException("Error while parsing parameters for intersection point generation. " + ex.Message, ex);
                _messages.AddError(0, string.Format(Resources.ProcessToolParametersError, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Finds the name that editor tracking writes into the creator field. It stores a scratch
        /// feature in a new edit session and reads back the creator value, then stops that session.
        /// The name from GetUserNameFromConnectionInfo is the result whenever this path is skipped
        /// or fails.
        /// </summary>
        private static string GetUserNameFromDB(Lrs lrs, IFeatureClass networkFeatureClass, string creatorFieldName)
        {
            string userName = GetUserNameFromConnectionInfo(lrs);

            using (var comReleaser = new ComReleaser())
            {
                // find the user db name used to populate the creator field.
                int creatorFieldIndex = networkFeatureClass.Fields.FieldIndex(creatorFieldName);
                var workspaceEdit = lrs.FeatureWorkspace as IWorkspaceEdit2;

                // The scratch edit runs only when the creator field exists, the workspace supports
                // IWorkspaceEdit2, and no edit session is already open. This way an existing
                // session is never started over or stopped here.
                if (creatorFieldIndex >= 0 && workspaceEdit != null && !workspaceEdit.IsBeingEdited())
                {
                    var versionWriteLock = new WorkspaceEditing(workspaceEdit);
                    versionWriteLock.StartEditing(false);
                    versionWriteLock.StartEditOperation();
                    try
                    {
                        // The new feature is filled with the editable values of the first existing
                        // feature, so it holds the values of a real row rather than defaults. When
                        // the class is empty, the feature is stored without copied values.
                        var newFeature = networkFeatureClass.CreateFeature();
                        var fCursor = networkFeatureClass.Search(null, true);
                        comReleaser.ManageLifetime(fCursor);
                        var feature = fCursor.NextFeature();
                        if (feature != null)
                        {
                            for (int i = 0; i < feature.Fields.FieldCount; i++)
                            {
                                if (feature.Fields.Field[i].Editable)
                                {
                                    newFeature.set_Value(i, feature.get_Value(i));
                                }
                            }
                            comReleaser.ManageLifetime(feature);
                        }
                        // Storing the feature lets editor tracking fill the creator field, which
                        // is then read back as the user name.
                        newFeature.Store();
                        userName = newFeature.get_Value(creatorFieldIndex).ToNullableString();
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                    finally
                    {
                        // The session opened above is always stopped with false passed, whether or
                        // not the store succeeded.
                        versionWriteLock.StopEditing(false);
                    }
                }
            }

            return userName;
        }

        /// <summary>
        /// Starts from the operating system user name in upper case. For a remote database, unless
        /// AUTHENTICATION_MODE is OSA, the connection's USER property replaces it. A non-blank
        /// realm is then appended, so USER "editor" with realm "corp" gives "editor@corp". Any
        /// exception keeps the name built so far.
        /// </summary>
        private static string GetUserNameFromConnectionInfo(Lrs lrs)
        {
            string userName = Environment.UserName.ToUpper();
            try
            {
                if (lrs.FeatureWorkspace is IRemoteDatabaseWorkspace)
                {
                    var connInfo = lrs.FeatureWorkspace as IDatabaseConnectionInfo4;
                    if (connInfo != null)
                    {
                        var connProps = (lrs.FeatureWorkspace as IWorkspace).ConnectionProperties;

                        if (!string.Equals(connProps.GetProperty("AUTHENTICATION_MODE").ToNullableString(), "OSA", StringComparison.CurrentCultureIgnoreCase))
                        {
                            userName = connProps.GetProperty("USER").ToNullableString();
                        }

                        var realm = connInfo.Realm;
                        if (!string.IsNullOrWhiteSpace(realm))
                        {
                            userName = userName + "@" + realm;
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
            return userName;
        }

        /// <summary>
        /// Intersection updater was successfully ran or not
        /// </summary>
        /// <param name="trackCancel">optional</param>
        /// <param name="lrs"></param>
        /// <param name="network"></param>
        /// <param name="intersectionClass"></param>
        /// <param name="routeIds">When specified subset of routes used to generate intersection points</param>
        /// <param name="startTime"></param>
        /// <param name="lockRoutes"></param>
        /// <param name="lockIntersectingRoutes"></param>
        /// <returns>if was successfully generated or not</returns>
        public bool GenerateIntersectionPoints(ITrackCancel trackCancel, Lrs lrs, Network network, IntersectionClass intersectionClass, List<string> routeIds, DateTime? startTime, bool lockRoutes, bool lockIntersectingRoutes)
        {
            try
            {
                // The progressor range is the number of routes, or 10 when the route list is empty
                // and the whole network is processed.
                IStepProgressor sp = null;
                if (trackCancel != null)
                {
                    // The cancel tracker is assumed to be an IStepProgressor as well; it is passed
                    // on to UpdateIntersections together with the progressor.
                    sp = trackCancel as IStepProgressor;
                    sp.MinRange = 0;
                    sp.MaxRange = routeIds.IsEmpty() ? 10 : routeIds.Count;
                    sp.Message = Resources.GeneratingIntersectionPoints;
                    sp.Position = 0;
                    sp.Show();
                }

                // The LRS check comes after the progressor is shown, so a missing LRS still leaves
                // the progress display visible.
                if (lrs == null)
                {
                    _messages.AddError(0, Resources.LRSNotSet);
                    Logger.Error("The LRS is not set.");
                    return false;
                }

                var icManager = new IntersectionClassManager(lrs, network, intersectionClass);
                IList<RouteLock> rLocks = null;
                // Locks are taken only when conflict prevention is enabled on the LRS, the
                // workspace is a remote database, and lockRoutes is set. In every other case
                // rLocks stays null and the finally block releases nothing.
                if (lrs.ConflictPreventionEnabled && lrs.FeatureWorkspace as IRemoteDatabaseWorkspace != null && lockRoutes)
                {
                    _messages.AddMessage(Resources.AcquiringRouteLocks);
                    IEnumerable<RouteIdentity> routesToLock;
                    IEnumerable<RouteLockState> fromStateToLock;
                    // All LRSs in the workspace are loaded so the manager can find every network
                    // that intersects this intersection class.
                    var lrss = LrsRepository.GetMultipleAsList(lrs.FeatureWorkspace, null);
                    var routeLayerNetworks = icManager.GetIntersectedNetworks(lrss);
                    int overallRouteCount;
                    string fromDateFieldName;
                    string toDateFieldName;

                    // With no route ids, the lock check covers the intersected networks at the
                    // start time. With route ids, it covers those routes and, if
                    // lockIntersectingRoutes is set, the routes that intersect them. Either check
                    // can refuse, and then the method returns false before any intersection is
                    // updated.
                    if (routeIds.IsEmpty())
                    {
                        if (!icManager.CanAcquireRouteLocks(lrss, routeLayerNetworks, startTime, false, null,
                            _messages, out routesToLock, out fromStateToLock, out overallRouteCount, out fromDateFieldName, out toDateFieldName))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!icManager.CanAcquireRouteLocks(routeIds, false, lockIntersectingRoutes, null, _messages, out routesToLock, out fromStateToLock, out overallRouteCount, out fromDateFieldName, out toDateFieldName))
                        {
                            return false;
                        }
                    }

                    // The locks are acquired only after the check passes; if acquiring fails,
                    // nothing has been updated yet.
                    if (!icManager.TryAcquireRouteLocks(routesToLock, fromStateToLock, _messages, out rLocks))
                    {
                        return false;
                    }
                    _messages.AddMessage(Resources.RouteLocksAcquired);
                }

                try
                {
                    // The update runs inside try/finally so that acquired locks are handled even
                    // when it throws or is cancelled.
                    icManager.UpdateIntersections(startTime, routeIds, trackCancel, sp, _messages);
                }
                finally
                {
                    // Locks are deleted only when the current version is the LRS's default
                    // version; in any other version they are left in place.
                    if (!rLocks.IsEmpty())
                    {
                        string defaultVersionName = lrs.DefaultVersionName;
                        string currentVersionName = (lrs.FeatureWorkspace as IVersion).IfNotNull(version => version.VersionName);

                        if (!string.IsNullOrEmpty(defaultVersionName)
                            && !string.IsNullOrEmpty(currentVersionName)
                            && currentVersionName == defaultVersionName)
                        {
                            _messages.AddMessage(Resources.ReleasingRouteLocks);
                            var lockRepository = new RouteLockRepository(lrs.FeatureWorkspace, lrs.UserSchemaPrefix);
                            lockRepository.Delete(rLocks);
                            _messages.AddMessage(Resources.RouteLocksReleased);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A cancellation is told apart by OperationCanceledException and reported with its
                // own message, but both paths return false.
                if (ex is OperationCanceledException)
                {
                    Logger.ErrorException("Operation canceled by the user. " + ex.Message, ex);
                    _messages.AddError(0, string.Format(Resources.OperationCancelledError, ex.Message));
                }
                else
                {
                    Logger.ErrorException("Error while generating intersection points. " + ex.Message, ex);
                    _messages.AddError(0, string.Format(Resources.GenerateIntersectionError, ex.Message));
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Find the routes selected in a feature layer.
        /// </summary>
        /// <param name="featureClass">the feature class associated with the feature layer.</param>
        /// <param name="queryFilter">query filter being used by the layer.</param>
        /// <param name="routeIdFieldName">name of the field holding routeIds.</param>
        /// <returns>A list of selected route ids.</returns>
        private List<string> getSelectedRouteIds(IFeatureClass featureClass, IQueryFilter queryFilter, string routeIdFieldName)
        {
            // Reads only the route id field of the features that match the filter. It returns
            // distinct ids sorted with the default string comparer, and an empty list when the
            // field is missing.
            using (var comReleaser = new ComReleaser())
            {
                var selectedRouteIds = new HashSet<string>();

                // query filter would have route ids that make up the selection.
                // setup a feature query that will only fetch the route id field, this will save some processing time.
                if (queryFilter == null)
                {
                    queryFilter = new QueryFilterClass();
                    comReleaser.ManageLifetime(queryFilter);
                }

                // This sets SubFields on the caller's filter object itself, which in
                // ParseParameters is the network layer's filter.
                queryFilter.SubFields = routeIdFieldName;
                var routeIdFieldIndex = featureClass.Fields.FieldIndex(routeIdFieldName);
                if (routeIdFieldIndex < 0)
                    return selectedRouteIds.ToList();

                // A recycling cursor reuses the feature object, so each route id is read and added
                // before moving on.
                var featureCursor = featureClass.Search(queryFilter, true);
                comReleaser.ManageLifetime(featureCursor);
                IFeature currentFeature;
                while ((currentFeature = featureCursor.NextFeature()) != null)
                {
                    object routeId = currentFeature.Value[routeIdFieldIndex];
                    // Null and DBNull route ids are skipped; all other ids are stored as their
                    // ToString form, and the HashSet drops repeats.
                    if (!routeId.IsNullOrDBNull())
                    {
                        selectedRouteIds.Add(routeId.ToString());
                    }
                }

                // remove duplicate route ids and sort
                var dstRouteIds = selectedRouteIds.ToList().Distinct().ToList();
                dstRouteIds.Sort();

                return dstRouteIds;
            }
        }

        /// <summary>
        /// Returns false when the layer has no definition expression. Otherwise it parses the
        /// temporal view date from the expression, rebuilds the default temporal clause for that
        /// date from the network's from/to date fields, and compares the two trimmed and
        /// case-insensitively. Any difference means the query is custom and is kept as a route
        /// filter.
        /// </summary>
        private bool isDefQueryCustom(IFeatureLayer sourceLayer, Lrs lrs, Network network)
        {
            var sourceLayerDefStr = sourceLayer.IfNotNull(sl => sl as IFeatureLayerDefinition).IfNotNull(fld => fld.DefinitionExpression);
            if (string.IsNullOrWhiteSpace(sourceLayerDefStr))
            {
                return false;
            }

            var sourceLayerDate = sourceLayerDefStr.ParseTVD();
            var defaultDefQuery = new TemporalViewDateImplementation(network.FromDateFieldName, network.ToDateFieldName,
                                                                     sourceLayerDate, lrs.FeatureWorkspace as IWorkspace);
            var defaultDefQueryStr = defaultDefQuery.GetTemporalWhereClause(true);
            return (string.Compare(sourceLayerDefStr.Trim(), defaultDefQueryStr.Trim(), StringComparison.InvariantCultureIgnoreCase) != 0);
        }

        /// <summary>
        /// Finds routes edited by the current user in two stages. First, editor tracking selects
        /// routes whose creator matches the user, optionally from the start time on. Second, in a
        /// child version, only routes inserted or updated since the common ancestor with the parent
        /// version are kept. The result is distinct but not sorted.
        /// </summary>
        private List<string> FindEditedRoutes(Lrs lrs, Network network, IFeatureClass networkFeatureClass, DateTime? startTime)
        {
            var editedRouteIds = new List<string>();
            using (var comReleaser = new ComReleaser())
            {
                //look for routes edited only by currently logged in user in this verion
                if (networkFeatureClass == null)
                {
                    // Without a network layer, the network's own feature class is opened so editor
                    // tracking and route ids can still be read.
                    networkFeatureClass = DynamicFeatureClass.GetNetworkFeatureClass(lrs, network);
                }
                bool useConnectedUserIfNoCreatorAvailable;
                IField fCreatorField, fCreatorDbField, fCreatorTimeField, fModifertimeField;
                bool isDsetEdTracked;
                (networkFeatureClass as IDataset).GetEditorTrackingInfo(out isDsetEdTracked, out fCreatorField, out fCreatorTimeField, out fCreatorDbField, out fModifertimeField, out useConnectedUserIfNoCreatorAvailable);

                List<NetworkRoute> editedNetworkRoutes = new List<NetworkRoute>();
                if (isDsetEdTracked)
                {
                    // A creator field means the name is taken the way editor tracking would record
                    // it; without one, the connection-based name is used.
                    var userName = fCreatorField != null ? GetUserNameFromDB(lrs, networkFeatureClass, fCreatorField.Name) : GetUserNameFromConnectionInfo(lrs);
                    _messages.AddMessage(string.Format(Resources.EditorTrackingUserName, userName));
                    string filterClause = null;
                    if (startTime.HasValue)
                    {
                        filterClause = IntersectionClassManager.GetTemporalWhereClauseForStartDate(startTime, useConnectedUserIfNoCreatorAvailable, fCreatorTimeField.Name, fModifertimeField.Name, lrs.FeatureWorkspace as IWorkspace);
                    }
                    if (fCreatorField != null && fCreatorDbField != null)
                    {
                        if (!string.IsNullOrWhiteSpace(filterClause))
                        {
                            // The start time clause is bracketed so the user clause can be ANDed
                            // onto it safely.
                            filterClause = "(" + filterClause + ") and ";
                        }
                        // The creator database field takes priority when it is filled, and
                        // otherwise the creator field is matched. Both comparisons are
                        // case-insensitive through UPPER. For user editor the clause is ((db field
                        // is null and UPPER(creator field) = 'EDITOR') or (db field is not null
                        // and UPPER(db field) = 'EDITOR')), with the value quoted by Enquote.
                        filterClause += "((" + fCreatorDbField.Name + " is null and UPPER(" + fCreatorField.Name + ") = " + userName.ToUpper().Enquote() + ") or (" + fCreatorDbField.Name + " is not null and UPPER(" + fCreatorDbField.Name + ") = " + userName.ToUpper().Enquote() + "))";
                    }
                    var filter = new QueryFilterClass();
                    comReleaser.ManageLifetime(filter);
                    filter.WhereClause = filterClause;
                    editedNetworkRoutes = new NetworkRouteRepository(lrs, network.NetworkId).GetMultipleAsList(filter, false);
                    if (!editedNetworkRoutes.IsEmpty())
                    {
                        editedNetworkRoutes.ForEach(delegate(NetworkRoute nr)
                        {
                            editedRouteIds.Add(nr.RouteId);
                        });
                        // One route can have several network rows, so its ids are made distinct
                        // here.
                        editedRouteIds = editedRouteIds.Distinct().ToList();
                        Logger.Info("Routed edited by me:" + editedRouteIds.AsCommaSeparatedString());
                    }
                }
                else
                {
                    // Without editor tracking, the user cannot be identified, so the warning is
                    // raised and only the version stage below can supply routes.
                    _messages.AddWarning(Resources.EditorTrackingNotEnabledOnNetwork);
                    Logger.Info(Resources.EditorTrackingNotEnabledOnNetwork);
                }

                //look for routes edited by all users in this version
                var currentVersion = lrs.FeatureWorkspace as IVersion;
                // The version stage runs only for a child version. For a version without a parent,
                // the editor-tracking result is returned as it stands.
                if (currentVersion != null && currentVersion.HasParent())
                {
                    Logger.Info("Version Name:" + currentVersion.VersionName);
                    IVersion parentVersion = (lrs.FeatureWorkspace as IVersionedWorkspace).FindVersion(currentVersion.VersionInfo.Parent.VersionName);
                    // Differences are measured against the common ancestor of this version and its
                    // parent, so edits already present in the parent do not count.
                    IVersion baseVersion = (currentVersion as IVersion2).GetCommonAncestor(parentVersion);

                    var currentVersionNetworkTable = (currentVersion as IFeatureWorkspace).OpenTable(lrs.UserSchemaPrefix + network.PersistedFeatureClassName);
                    var baseVersionNetworkTable = (baseVersion as IFeatureWorkspace).OpenTable(lrs.UserSchemaPrefix + network.PersistedFeatureClassName);
                    var editedRowOids = new List<int>();
                    var currentVersionNetworkVersionedTable = currentVersionNetworkTable as IVersionedTable;
                    // Inserts and updates made in this version are collected; deletes are not,
                    // because deleted rows have no route to recalculate.
                    editedRowOids.AddRange(GetVersionDifferences(baseVersionNetworkTable, currentVersionNetworkVersionedTable, esriDifferenceType.esriDifferenceTypeInsert));
                    editedRowOids.AddRange(GetVersionDifferences(baseVersionNetworkTable, currentVersionNetworkVersionedTable, esriDifferenceType.esriDifferenceTypeUpdateNoChange));
                    // If this version has no edits, the result is emptied even when editor
                    // tracking found routes, because those edits belong elsewhere.
                    if (editedRowOids.IsEmpty())
                    {
                        editedRouteIds.Clear();
                        Logger.Info("No routes were edited in the current version");
                    }
                    else
                    {
                        var editedRowOidArray = editedRowOids.Distinct().ToArray();
                        // The changed object ids are fetched as features of the network feature
                        // class, and their route id field is read.
                        var editedNetworkFeatures = (new GeoDatabaseHelperClass() as IGeoDatabaseBridge).GetFeatures(networkFeatureClass, ref editedRowOidArray, true);
                        comReleaser.ManageLifetime(editedNetworkFeatures);
                        IFeature networkFeature = null;
                        int routeIdFieldIndex = networkFeatureClass.FindField(network.PersistedFeatureClassRouteIdFieldName);
                        List<string> routeIds = new List<string>();
                        while ((networkFeature = editedNetworkFeatures.NextFeature()) != null)
                        {
                            var projectName = networkFeature.get_Value(routeIdFieldIndex).ToNullableString();
                            if (!string.IsNullOrWhiteSpace(projectName))
                            {
                                routeIds.Add(projectName);
                            }
                        }
                        Logger.Info("Routed edited by all the users in this version:" + routeIds.AsCommaSeparatedString());
                        // Without editor tracking, every route edited in this version is taken.
                        // With tracking, the user's routes are kept only if they were also edited
                        // in this version. For example, the user's {A, B} and the version's {B, C}
                        // give {B}.
                        if (!isDsetEdTracked)
                        {
                            editedRouteIds.AddRange(routeIds);
                        }
                        else
                        {
                            //remove non edited routes for this version
                            editedRouteIds.RemoveAll(delegate(string rid)
                            {
                                return !routeIds.Contains(rid);
                            });
                        }
                    }
                }
            }
            Logger.Info("Routed edited by me in this version:" + editedRouteIds.AsCommaSeparatedString());
            // Distinct is applied again because the version stage may add ids that were already in
            // the list.
            return editedRouteIds.Distinct().ToList();
        }

        /// <summary>
        /// compares two versions and returns differences
        /// </summary>
        /// <param name="commonAncestorTable">base version</param>
        /// <param name="versionedTable">current version</param>
        /// <param name="differenceType">the kind of difference to look for</param>
        /// <returns>returns list of objectIds</returns>
        private static List<int> GetVersionDifferences(ITable commonAncestorTable, IVersionedTable versionedTable, esriDifferenceType differenceType)
        {
            // Collects the object ids of rows in the versioned table that differ from the ancestor
            // table by the given difference type. The cursor reports an id of -1 once it is
            // exhausted, which ends the loop; the rows themselves are not used.
            var returnArray = new List<int>();
            var diffCursor = versionedTable.Differences(commonAncestorTable, differenceType, null);
            IRow row = null;
            int oid = -1;
            diffCursor.Next(out oid, out row);
            while (oid != -1)
            {
                returnArray.Add(oid);
                diffCursor.Next(out oid, out row);
            }

            return returnArray;
        }

        #endregion Public members
    }
}

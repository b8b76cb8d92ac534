/*
 * Rescales the M values on the polylines of a network layer from one unit of measure to another as
 * a geoprocessing tool. CreateParameterInfo builds five parameters in the order the index
 * constants below assume. UpdateParameters fills the source unit list from the network's own units
 * and copies the network value into the derived output. ParseParameters turns the parameter array
 * into a layer, two units and a precision, which ProcessShapes takes inside one edit session,
 * passing each chosen feature to UpdateMValues. The first feature that fails ends the run and the
 * session is closed without saving.
 */
using System;
using NLog;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.Transportation.DataValidation.UI.Geoprocessing;
using ESRI.Solutions.Transportation.DataValidation.UI.Properties;

namespace ESRI.Solutions.Transportation.DataValidation.UI.Controllers
{
    public class MValueConverterController
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// One GPUtilities instance is shared by every call of this class to unpack, pack and
        /// decode parameter values.
        /// </summary>
        private static readonly GPUtilities GpUtil = new GPUtilitiesClass();

        #region Public Methods

        // Parameter indices.
        private const int NetworkParamIndex = 0;
        private const int SourceUnitOfMeasureParamIndex = 1;
        private const int TargetUnitOfMeasureParamIndex = 2;
        private const int PrecisionParamIndex = 3;
        /// <summary>
        /// The output index names the derived parameter that UpdateParameters fills with a clone of
        /// the network value.
        /// </summary>
        private const int OutputFCParamIndex = 4;

        /// <summary>
        /// Create the tool's parameter info.
        /// </summary>
        /// <returns>IArray</returns>
        public IArray CreateParameterInfo()
        {
            // Any failure while building parameters is logged and null is returned, so the host
            // gets no parameter array.
            try
            {
                var parameters = new ArrayClass();

                // 0 - Network.
                var gpParameter = DataValidationGpUtilities.CreateNetworkLayerGpParameter(esriGPParameterType.esriGPParameterTypeRequired);
                parameters.Add(gpParameter);

                // 1 - Source Unit of Measure.
                gpParameter = DataValidationGpUtilities.CreateUnitOfMeasureGpParameter(
                    "in_source_unit_of_measure", Resources.SourceMeasureUnit,
                    esriGPParameterType.esriGPParameterTypeRequired);
                parameters.Add(gpParameter);

                // 2 - Target Unit of Measure.
                gpParameter = DataValidationGpUtilities.CreateUnitOfMeasureGpParameter(
                    "in_target_unit_of_measure", Resources.TargetMeasureUnit,
                    esriGPParameterType.esriGPParameterTypeRequired);
                parameters.Add(gpParameter);

                // 3 - Precision.
                gpParameter = DataValidationGpUtilities.CreatePrecisionGpParameter(esriGPParameterType.esriGPParameterTypeRequired);
                parameters.Add(gpParameter);

                // 4 - Output Polylines.
                gpParameter = DataValidationGpUtilities.CreateOutputFeatureLayerGpParameter(
                    esriGPParameterType.esriGPParameterTypeDerived, esriGeometryType.esriGeometryPolyline,
                    "out_feature", null, null, null);
                // The output is derived, and AddDependency ties it to the parameter named
                // in_network, whose value UpdateParameters packs into it.
                var gpParameterEdit = (IGPParameterEdit)gpParameter;
                gpParameterEdit.AddDependency("in_network");
                parameters.Add(gpParameter);

                return parameters;
            }
            catch (Exception ex)
            {
                Logger.InfoException(string.Format("CreateParameterInfo() failed: {0}", ex.Message), ex);
                return null;
            }
        }

        /// <summary>
        /// Update the parameters based on input.
        /// </summary>
        /// <param name="parameters"></param>
        public void UpdateParameters(IArray parameters)
        {
            try
            {
                var networkParam = parameters.Element[NetworkParamIndex] as IGPParameter;
                var gpValue = GpUtil.UnpackGPValue(networkParam);
                // With no network chosen yet there is nothing to decode, so the method returns
                // before the output parameter is packed.
                if (gpValue.IsEmpty()) return;

                IFeatureClass networkFeatureClass;
                IQueryFilter networkQueryFilter;
                GpUtil.DecodeFeatureLayer(gpValue, out networkFeatureClass, out networkQueryFilter);
                AdvancedLRS.Core.Network network = null;
                var lrsEntityType = AdvancedLRS.Core.LrsEntityType.None;
                // LRS properties are read only when decoding gave a feature class; otherwise the
                // entity type stays None and the unit list below is left alone.
                if (networkFeatureClass != null)
                {
                    AdvancedLRS.Core.Lrs lrs;
                    AdvancedLRS.Core.EventTable eventTable;
                    AdvancedLRS.Core.IntersectionClass intersectionClass;
                    lrsEntityType = networkFeatureClass.GetLrsProperties(out lrs, out network, out eventTable, out intersectionClass);
                }

                // The unit list is refilled only for a route event network whose parameter has not
                // been validated since its value was last set.
                if (lrsEntityType == AdvancedLRS.Core.LrsEntityType.RouteEvent && network != null && networkParam != null &&
                    !networkParam.HasBeenValidated)
                {
                    var sourceUomParam = parameters.Element[SourceUnitOfMeasureParamIndex] as IGPParameter;
                    if (sourceUomParam != null && sourceUomParam.HasBeenValidated)
                    {
                        var uomDomain = sourceUomParam.Domain as IGPCodedValueDomain;
                        if (uomDomain != null)
                        {
                            // The domain is emptied first so that repeated updates do not add the
                            // same unit names again.
                            uomDomain.Empty();
                            var unitNames = AdvancedLRS.Core.LrsUnits.GetUnitNames();
                            foreach (var name in unitNames)
                            {
                                uomDomain.AddStringCode(name, name);
                            }

                            // The source unit defaults to the network's own unit by using its
                            // UnitsOfMeasure value as an index into the name list, so that list's
                            // order must match those values.
                            sourceUomParam.Value.SetAsText(unitNames[network.UnitsOfMeasure]);
                        }
                    }
                }

                //Packing up.
                var flgpParameter = parameters.Element[OutputFCParamIndex] as IGPParameter;
                // A clone, not the same value object, is packed into the output parameter.
                GpUtil.PackGPValue(gpValue.Clone(), flgpParameter);
            }
            catch (Exception ex)
            {
                // Failures are only logged; the parameters keep whatever state they had reached.
                Logger.InfoException(string.Format("UpdateParameters() failed: {0}", ex.Message), ex);
            }
        }

        /// <summary>
        /// Parse the incoming parameters.
        /// </summary>
        /// <param name="parameters">Parameter array.</param>
        /// <param name="gpMessages">gp messages object</param>
        /// <param name="networkLayer">Output: Network Feature Class.</param>
        /// <param name="sourceUOM">Output: Source Unit of Measure.</param>
        /// <param name="targetUOM">Output: Target Unit of Measure.</param>
        /// <param name="precision">Output: Precision.</param>
        /// <returns>bool</returns>
        public bool ParseParameters(IArray parameters, IGPMessages gpMessages, 
            out IFeatureLayer networkLayer,
            out esriUnits sourceUOM, out esriUnits targetUOM, out short precision)
        {
            // These defaults are what the caller sees when parsing stops early with false.
            networkLayer = null;
            sourceUOM = esriUnits.esriUnknownUnits;
            targetUOM = esriUnits.esriUnknownUnits;
            precision = 0;

            try
            {
                // Network
                var gpParameter = parameters.Element[NetworkParamIndex] as IGPParameter;
                var gpValue = GpUtil.UnpackGPValue(gpParameter);
                IFeatureClass networkFeatureClass;
                IQueryFilter networkQueryFilter;
                GpUtil.DecodeFeatureLayer(gpValue, out networkFeatureClass, out networkQueryFilter);

                // When the value is a layer, the layer itself is kept, so its selection and
                // definition query reach ProcessShapes.
                if(gpValue.DataType is GPLayerType)
                {
                    networkLayer = GpUtil.DecodeLayer(gpValue) as IFeatureLayer;
                }
                if(networkLayer == null)
                {
                    // Otherwise, for example when a feature class was given, a new layer wraps the
                    // class, so it has no selection or definition query and every feature is
                    // processed.
                    networkLayer = new FeatureLayerClass
                    {
                        FeatureClass = networkFeatureClass,
                        Name = networkFeatureClass == null ? string.Empty : networkFeatureClass.AliasName
                    };
                }
                // The layer always exists by this point, so this check fails only when no feature
                // class could be decoded.
                if (networkLayer == null || networkFeatureClass == null)
                {
                    gpMessages.AddError(0, string.Format(Resources.RouteLayerName, AdvancedLRS.Core.Properties.Resources.Null));
                    return false;
                }
                gpMessages.AddMessage(string.Format(Resources.RouteLayerName, networkLayer.Name));

                // Source UOM
                gpParameter = parameters.Element[SourceUnitOfMeasureParamIndex] as IGPParameter;
                gpValue = GpUtil.UnpackGPValue(gpParameter);
                // The unit is given as display text and mapped back to an esriUnits value.
                sourceUOM = AdvancedLRS.Core.LrsUnits.GetUnitValue(gpValue.GetAsText());
                gpMessages.AddMessage(string.Format(Resources.SourceMeasureUnitName, gpValue.GetAsText()));

                // Target UOM
                gpParameter = parameters.Element[TargetUnitOfMeasureParamIndex] as IGPParameter;
                gpValue = GpUtil.UnpackGPValue(gpParameter);
                targetUOM = AdvancedLRS.Core.LrsUnits.GetUnitValue(gpValue.GetAsText());
                gpMessages.AddMessage(string.Format(Resources.TargetMeasureUnitName, gpValue.GetAsText()));

                // Precision
                gpParameter = parameters.Element[PrecisionParamIndex] as IGPParameter;
                gpValue = GpUtil.UnpackGPValue(gpParameter);
                // Precision must parse as a short: "2" gives 2, while "2.5" or an empty value
                // fails and stops parsing with an error.
                if (short.TryParse(gpValue.GetAsText(), out precision))
                {
                    gpMessages.AddMessage(string.Format(Resources.PrecisionValue, precision.ToString()));
                }
                else
                {
                    gpMessages.AddError(0, string.Format(Resources.InvalidPrecisionValue, gpValue.GetAsText()));
                    return false;
                }
                gpMessages.AddMessage(" ");

                return true;
            }
            catch (Exception ex)
            {
                Logger.InfoException(string.Format("ParseParameters() failed: {0}", ex.Message), ex);
                return false;
            }
        }

        /// <summary>
        /// Process the shapes to convert the M Values from one unit of measure to another.
        /// </summary>
        /// <param name="gpMessages"></param>
        /// <param name="trackCancel"></param>
        /// <param name="networkLayer">IFeatureLayer</param>
        /// <param name="sourceUOM">Source UOM</param>
        /// <param name="targetUOM">Target UOM</param>
        /// <param name="precision">Precision</param>
        /// <returns>bool</returns>
        public bool ProcessShapes(IGPMessages gpMessages, ITrackCancel trackCancel, IFeatureLayer networkLayer,
            esriUnits sourceUOM, esriUnits targetUOM, short precision)
        {
            WorkspaceEditing editingContext = null;
            // Stays false until every feature has been updated, so the finally block discards
            // edits on any exception.
            var saveEdits = false;

            try
            {
                //Start Editing.
                var qf = new QueryFilterClass();
                IFeatureCursor cursor = null;
                var featureClass = networkLayer.FeatureClass;
                // The workspace comes from the feature class when it is a dataset; the edit
                // session is opened on it before any feature is read.
                editingContext = new WorkspaceEditing(Maybe.IfNotNull(featureClass as IDataset, ds => ds.Workspace) as IWorkspaceEdit2);
                editingContext.StartEditing(true);
                // One edit operation wraps all features, so either all rescaled shapes are saved
                // or none are.
                editingContext.StartEditOperation();

                using (var comReleaser = new ComReleaser())
                {

                    // Feature selection exists?
                    var selection = networkLayer as IFeatureSelection;
                    // A selection on the layer takes precedence: only the selected features are
                    // processed, and the definition query below is then not used.
                    if (selection != null && selection.SelectionSet.Count > 0)
                    {
                        ICursor selCursor;
                        selection.SelectionSet.Search(null, false, out selCursor);
                        cursor = selCursor as IFeatureCursor;
                    }

                    // Def Query?
                    var fld = networkLayer as IFeatureLayerDefinition;
                    // The definition expression becomes the where clause only for the fallback
                    // search on the whole feature class.
                    if (fld != null && fld.DefinitionExpression.Length > 0)
                    {
                        qf.WhereClause = fld.DefinitionExpression;
                    }

                    // If the above could not be used.
                    if (cursor == null)
                    {
                        // A non-recycling cursor is used, as is the selection cursor, so each
                        // fetched feature is its own object while it is updated and stored.
                        cursor = featureClass.Search(qf, false);
                    }
                    // The cursor is released when the using block ends, before the session is
                    // stopped.
                    comReleaser.ManageLifetime(cursor);

                    // Iterate over the features using this cursor.
                    IFeature feature;
                    while ((feature = cursor.NextFeature()) != null)
                    {
                        if (!UpdateMValues(feature, sourceUOM, targetUOM, precision, gpMessages))
                        {
                            // On the first failed feature the operation and session are stopped
                            // without saving, and the context is cleared so the finally block does
                            // not stop them a second time.
                            editingContext.StopEditOperation();
                            editingContext.StopEditing(false);
                            editingContext = null;
                            return false;
                        }
                    }
                }
                // Reached only after the cursor is exhausted with every feature updated.
                saveEdits = true;
                return true;
            }
            catch (Exception ex)
            {
                Logger.InfoException("ProcessShapes() failed: " + ex.Message, ex);
                return false;
            }
            finally
            {
                if (editingContext != null)
                {
                    // Runs on every exit path that has not already stopped the session; edits are
                    // saved only when every feature was updated.
                    editingContext.StopEditOperation();
                    editingContext.StopEditing(saveEdits);
                }
            }
        }

        /// <summary>
        /// Update the MValues.
        /// </summary>
        /// <param name="feature">IFeature</param>
        /// <param name="sourceUOM">Source UOM</param>
        /// <param name="targetUOM">Target UOM</param>
        /// <param name="precision">Precision</param>
        /// <param name="gpMessages">gp messages</param>
        /// <returns></returns>
        private bool UpdateMValues(IFeature feature, esriUnits sourceUOM, esriUnits targetUOM, short precision, IGPMessages gpMessages)
        {
            try
            {
                var geometry = feature.Shape;
                var pc = geometry as IPointCollection;
                // Only geometries with a vertex collection can carry per-vertex M values; anything
                // else is reported by OID and fails the whole run.
                if (pc == null)
                {
                    gpMessages.AddError(0, string.Format(Resources.CannotUpdateMNotPolyline, feature.OID));
                    return false;
                }

                var mGeometry = geometry as IMAware;
                // A shape that is not M-aware has no M values to convert, so it is reported as an
                // error too.
                if (mGeometry == null || !mGeometry.MAware)
                {
                    gpMessages.AddError(0, string.Format(Resources.CannotUpdateMNotMAware, feature.OID));
                    return false;
                }

                var convertUnits = new UnitConverterClass();
                // Tracks whether this feature's uncalibrated warning has been written, so it
                // appears once per feature rather than once per vertex.
                var isZero = false;

                for (var index = 0; index < pc.PointCount; index++)
                {
                    var point = pc.Point[index];
                    var m = point.M;

                    if (double.IsNaN(m))
                    {
                        // An uncalibrated vertex is stored as 0 without conversion or rounding.
                        m = 0;  // If not calibrated, assume 0.
                        if (!isZero)
                        {
                            isZero = true;
                            gpMessages.AddWarning(string.Format(Resources.RouteNotCalibrated, feature.OID));
                        }
                    }
                    else
                    {
                        // For example, 1 mile converted to kilometres gives 1.609344, which rounds
                        // to 1.61 with precision 2; a precision outside 0 to 15 makes Math.Round
                        // throw, which is caught below.
                        m = Math.Round(convertUnits.ConvertUnits(m, sourceUOM, targetUOM), precision);
                    }
                    point.M = m;

                    // The changed point is written back with UpdatePoint so the new M lands in the
                    // collection.
                    pc.UpdatePoint(index, point);
                }
                // The shape is assigned back and stored inside the open edit operation, so the
                // change is kept only if the session is later saved.
                feature.Shape = pc as IGeometry;
                feature.Store();
                return true;
            }
            catch (Exception ex)
            {
                Logger.InfoException(string.Format("UpdateMValues() failed: {0}", ex.Message), ex);
                // The error is also reported to the tool's messages, and the false return makes
                // ProcessShapes discard all edits.
                gpMessages.AddError(0, string.Format(Resources.CannotUpdateMError, ex.Message));
                return false;
            }
        }
        #endregion
    }
}

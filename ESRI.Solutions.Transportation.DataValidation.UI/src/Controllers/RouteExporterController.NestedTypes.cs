using System;
using System.Linq;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Location;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.LocationReferencing.Core;
using ESRI.Solutions.Transportation.DataValidation.Core;
using ESRI.Solutions.Transportation.DataValidation.UI.Properties;
using Ionic.Zip;

using Gp = ESRI.ArcGIS.Geoprocessor.Geoprocessor;

namespace ESRI.Solutions.Transportation.DataValidation.UI.Controllers
{
    public partial class RouteExporterController
    {
        private bool RunFindConcurrenciesGpTool(IFeatureClass networkFc, ISelectionSet selectionSet, string outputTablePath)
        {
            IGeoProcessor gp = new GeoProcessorClass();
            // Save the geoprocessor's current settings so the finally block can restore them
            // whether the tool succeeds, fails or throws.
            bool orgValOfAddOutputsToMap = gp.AddOutputsToMap;
            // Keep the concurrency output table from being added to the map as a side effect of
            // running the tool.
            gp.AddOutputsToMap = false;
            bool orgValOfOverwriteOutput = gp.OverwriteOutput;
            // Let the tool replace a table already at outputTablePath instead of failing because
            // the output exists.
            gp.OverwriteOutput = true;

            try
            {
                // Setup the parameter values of the tool IMPORTANT: THE ORDER IN THE IVariantArray MUST BE THEOSAME AS IN THE GP TOOL!!!!
                IFeatureLayer lanesFeatureLayer = new FeatureLayerClass { Name = networkFc.AliasName, FeatureClass = networkFc };
                // With no selection set, the layer carries no selection, so the tool works on the
                // whole network feature class.
                if (selectionSet != null)
                {
                    ((IFeatureSelection)lanesFeatureLayer).SelectionSet = selectionSet;
                }

                // The tool reads these values by position: input layer, output table, an optional
                // parameter left null, then the mode keyword.
                IVariantArray toolParameters = new VarArrayClass();
                toolParameters.Add(lanesFeatureLayer);
                toolParameters.Add(outputTablePath);
                // Null leaves this optional tool parameter at its default.
                toolParameters.Add(null);
                // Asks the tool to work out which route dominates each concurrency, not only to
                // find the overlaps.
                toolParameters.Add("FIND_DOMINANCE");
                
                String toolboxPath = ProductEnvironment.GetFullToolboxPath(); 
                // The toolbox must be registered before Execute, because the tool is called by its
                // name plus the toolbox alias.
                gp.AddToolbox(toolboxPath);
              
                Logger.Debug("RunFindConcurrenciesGpTool(): executing CalculateRouteConcurrencies_" + GeoprocessingFunctionFactory.ToolAlias + " from " + toolboxPath);

                
                // Runs synchronously; the tool name must carry the same alias suffix the toolbox
                // was registered with.
                ESRI.ArcGIS.Geoprocessing.IGeoProcessorResult gpResults = gp.Execute("CalculateRouteConcurrencies_" + GeoprocessingFunctionFactory.ToolAlias, toolParameters, null);
                
                // Any status other than succeeded counts as failure.
                if (gpResults.Status == esriJobStatus.esriJobSucceeded)
                {
                    Logger.Debug("RunFindConcurrenciesGpTool(): execution of the CalculateRouteConcurrencies geoprocessing tool succeeded.");
                    return true;
                }

                Logger.Info("RunFindConcurrenciesGpTool(): GeoProcessorResult.Status = " + gpResults.Status);
                // Only this path adds an error to the tool messages; an exception below is logged
                // and returns false without adding one.
                _gpMessages.AddError(0, Resources.CalculateRouteConcurrenciesToolFailed);
                return false;
            }
            catch(Exception ex)
            {
                Logger.InfoException("RunFindConcurrenciesGpTool() failed: " + ex.Message, ex);
                return false;
            }
            finally
            {
                // Restored here so every exit leaves the geoprocessor as it was found.
                gp.AddOutputsToMap = orgValOfAddOutputsToMap;
                gp.OverwriteOutput = orgValOfOverwriteOutput;
            }
        }

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        private static readonly GPUtilities GpUtil = new GPUtilitiesClass();

        #region Nested type: ExportMode
        /// <summary>
        /// AllRoutes is 0, so it is the value of an uninitialized ExportMode.
        /// </summary>
        private enum ExportMode
        {
            AllRoutes = 0,
            AllChangedRoutes,
            SelectChangedRoutes,
            // Other names the controller's parts use for exporting all routes.
            All = AllRoutes,
            ExportAll = AllRoutes,
            FeatureClassFeatures = AllRoutes
        }
        #endregion

        #region Nested type: GapInfo
        /// <summary>
        /// Start and end points of one gap along a route, with whether the gap is in measure, in
        /// geometry, or both.
        /// </summary>
        private class GapInfo
        {
            /// <summary>
            /// Gets the start point.
            /// </summary>
            /// <value>The start point.</value>
            public IPoint StartPoint { get; private set; }

            /// <summary>
            /// Gets the end point.
            /// </summary>
            /// <value>The end point.</value>
            public IPoint EndPoint { get; private set; }

            /// <summary>
            /// Gets the type of the gap.
            /// </summary>
            /// <value>The type of the gap.</value>
            public GapType GapType { get; private set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="GapInfo"/> class.
            /// </summary>
            /// <param name="startPoint">The start point.</param>
            /// <param name="endPoint">The end point.</param>
            /// <param name="gapType">Type of the gap.</param>
            public GapInfo(IPoint startPoint, IPoint endPoint, GapType gapType)
            {
                StartPoint = startPoint;
                EndPoint = endPoint;
                GapType = gapType;
            }
        }

        /// <summary>
        /// Both marks a gap that is a measure gap and a physical gap at the same place.
        /// </summary>
        private enum GapType
        {
            MeasureGap = 0,
            PhysicalGap,
            Both,
            // A gap in measures, which the gap table records by its start and end measures.
            Gap = MeasureGap
        }
        #endregion

        #region Nested type: LrmTranslationRecord
        /// <summary>
        /// Pairs a base route, identified by route id and date range, with the route id and network
        /// it is translated to.
        /// </summary>
        private class LrmTranslationRecord
        {
            /// <summary>
            /// Gets or sets the base network route.
            /// </summary>
            /// <value>The base network route.</value>
            private NetworkRoute BaseNetworkRoute { get; set; }

            /// <summary>
            /// Gets or sets the id of the translated Network feature
            /// that the route will be exporting to.
            /// </summary>
            /// <value>The translated network id.</value>
            private int TranslatedNetworkId { get; set; }

            /// <summary>
            /// Gets or sets the targeted route id.
            /// </summary>
            /// <value>The translated route id.</value>
            private string TranslatedRouteId { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="LrmTranslationRecord"/> class.
            /// </summary>
            /// <param name="baseRouteId">The base route id.</param>
            /// <param name="baseRouteFromDate">The base route from date.</param>
            /// <param name="baseRouteToDate">The base route to date.</param>
            /// <param name="translatedNetworkId">The translated network id.</param>
            /// <param name="translatedRouteId">The translated route id.</param>
            public LrmTranslationRecord(String baseRouteId, DateTime? baseRouteFromDate, DateTime? baseRouteToDate,
                                        int translatedNetworkId, String translatedRouteId)
            {
                BaseNetworkRoute = new NetworkRoute { RouteId = baseRouteId, FromDate = baseRouteFromDate, ToDate = baseRouteToDate };
                TranslatedNetworkId = translatedNetworkId;
                TranslatedRouteId = translatedRouteId;
            }

            #region Overrides of Object

            /// <summary>
            /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
            /// </summary>
            /// <param name="obj"></param>
            /// <returns></returns>
            public override bool Equals(Object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                // Requires the exact type, so an instance of a derived type never equals a
                // LrmTranslationRecord.
                if (obj.GetType() != typeof(LrmTranslationRecord)) return false;
                return Equals((LrmTranslationRecord)obj);
            }

            /// <summary>
            /// Determines whether the specified <see cref="ESRI.Solutions.Transportation.DataValidation.UI.Controllers.RouteExporterController.LrmTranslationRecord"/> is equal to this instance.
            /// </summary>
            /// <param name="other"></param>
            /// <returns></returns>
            public bool Equals(LrmTranslationRecord other)
            {
                if (ReferenceEquals(null, other)) return false;
                if (ReferenceEquals(this, other)) return true;
                // Two records are equal when route id, from date, to date, translated network id
                // and translated route id all match; null dates match only each other.
                return Equals(other.BaseNetworkRoute.RouteId, BaseNetworkRoute.RouteId) && 
                        Equals(other.BaseNetworkRoute.FromDate, BaseNetworkRoute.FromDate) && 
                        Equals(other.BaseNetworkRoute.ToDate, BaseNetworkRoute.ToDate) && 
                        other.TranslatedNetworkId == TranslatedNetworkId && 
                        Equals(other.TranslatedRouteId, TranslatedRouteId);
            }

            /// <summary>
            /// True when both records are equal (or both null).
            /// </summary>
            public static bool Compare(LrmTranslationRecord first, LrmTranslationRecord second)
            {
                return ReferenceEquals(first, null) ? ReferenceEquals(second, null) : first.Equals(second);
            }

            /// <summary>
            /// Serves as a hash function for a particular type.
            /// </summary>
            /// <returns>
            /// A hash code for the current <see cref="T:System.Object"/>.
            /// </returns>
            public override int GetHashCode()
            {
                // XOR of the three parts' hash codes; a null base route adds 0.
                int result = (BaseNetworkRoute != null ? BaseNetworkRoute.GetHashCode() : 0);
                result = result ^ TranslatedNetworkId.GetHashCode();
                result = result ^ TranslatedRouteId.GetHashCode();
                return result;
            }

            #endregion
        }
        #endregion
    }
}

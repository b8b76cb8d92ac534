/*
 * Runs an out-of-range measure check on events as a COM-visible geoprocessing tool, with all the
 * real work delegated to EventOutOfRangeController. The tool framework reads ParameterInfo to
 * build the dialog and calls UpdateParameters as values change. Execute then checks the license,
 * has a controller parse the parameter array into typed values, and hands exactly those values to
 * RunCheck. Each member creates its own controller, so nothing passes between calls except what
 * the parameter array carries.
 */
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.Transportation.DataValidation.UI.Controllers;
using ESRI.Solutions.Transportation.DataValidation.UI.Properties;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;


namespace ESRI.Solutions.Transportation.DataValidation.UI
{
    [Guid("2D095520-F699-4467-84E0-852CA28A1AB5")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.AdvancedLRS.UI.EventOutOfRangeDetector")]
    [ComVisible(true)]
    public class EventOutOfRangeDetector : BaseGPFunction, IGPFunction2
    {
        public static string GPName = "DetectMeasuresOutOfRange";
        public static string GPDisplayName = Resources.DetectMeasuresOutOfRange;

        /// <summary>
        /// The tool name, the resource-backed display name and the numeric argument go to
        /// BaseGPFunction unchanged; DisplayName, used in the license error, is inherited from it.
        /// </summary>
        public EventOutOfRangeDetector() : base(GPName, GPDisplayName, 23000003)
        {

        }

        #region "IGPFunction2 Implementation"
        public static string Description { get { return Resources.DetectMeasuresOutOfRangeDescription; } }

        public IArray ParameterInfo
        {
            get
            {
                // A fresh controller is built on every read, so each call returns whatever
                // CreateParameterInfo produces at that moment.
                var controller = new EventOutOfRangeController();
                return controller.CreateParameterInfo();
            }
        }

        public void Execute(IArray paramvalues, ITrackCancel trackCancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            // An unlicensed run stops before any parameter is read, and the error names the tool
            // by its display name.
            if (!IsLicensed())
            {
                message.AddError(0, string.Format(Resources.ToolNameNotLicensedToRun, DisplayName));
                return;
            }
            var checker = new EventOutOfRangeController();
            IWorkspace eventWorkspace;
            Lrs eventLrs;
            Network inputNetwork;
            DateTime? asOfDate;
            double? fromMeasure, toMeasure, tolerance;
            EventTable eventTable;
            bool allRoutes;
            List<string> selectedRouteIds;
            HashSet<int> selectedEventOids;
            IWorkspace outputWorkspace;
            IFeatureDataset outputFeatureDataset;
            string outputFeatureClassName;
            // The controller gets the message object and can add its own errors; on false the
            // generic parse error follows them and nothing runs. Nullable values such as asOfDate
            // or tolerance are passed on as parsed, null included, and RunCheck decides what null
            // means.
            if (!checker.ParseParameters(paramvalues, message,
                                         out eventWorkspace, out eventLrs, out inputNetwork, out asOfDate,
                                         out fromMeasure, out toMeasure, out tolerance,
                                         out eventTable, out allRoutes, out selectedRouteIds,
                                         out selectedEventOids,
                                         out outputWorkspace,
                                         out outputFeatureDataset, out outputFeatureClassName))
            {
                message.AddError(0, Resources.CannotParseParameters);
                return;
            }

            // Progress, cancellation and detailed errors are left to RunCheck through trackCancel
            // and message; a false result becomes one summary error here.
            var success = checker.RunCheck(message, trackCancel,
                                           eventWorkspace, eventLrs, inputNetwork, asOfDate,
                                           fromMeasure, toMeasure, tolerance,
                                           eventTable, allRoutes, selectedRouteIds, 
                                           selectedEventOids,
                                           outputWorkspace, 
                                           outputFeatureDataset, outputFeatureClassName);
            if (!success)
            {
                message.AddError(0, Resources.CannotDetectMeasuresOutOfRange);
                return;
            }

            message.AddMessage(Resources.ToolCompletedSuccessfully);
        }

        public override void UpdateParameters(IArray paramValues, IGPEnvironmentManager envMgr)
        {
            // envMgr is not forwarded, so parameter updates depend only on the values in the
            // array.
            var checker = new EventOutOfRangeController();
            checker.UpdateParameters(paramValues);
        }
        #endregion
    }
}

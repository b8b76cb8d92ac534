/*
 * Exposes the linear-event gap check to the geoprocessing host as a COM-visible function.
 * ParameterInfo and UpdateParameters each build a fresh LinearEventGapController, so no controller
 * state carries over between host calls. Execute runs three stages in order: the license check,
 * parameter parsing, then RunCheck. It stops at the first stage that fails after adding an error,
 * and only a full pass adds the completion message.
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
    /// <summary>
    /// The geoprocessing tool over LinearEventGapController: it reports the gaps of the linear events of an event layer
    /// along the routes of its network.
    /// </summary>
    [Guid("96503D91-88D1-4AE9-84FB-39E595B1353E")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.AdvancedLRS.UI.LinearEventGapDetector")]
    [ComVisible(true)]
    public class LinearEventGapDetector : BaseGPFunction, IGPFunction2
    {
        public static string GPName = "DetectGapsForLinearEvents";
        public static string GPDisplayName = Resources.DetectGapsForLinearEvents;

        /// <summary>
        /// The static name and display name are read here, so reassigning GPName or GPDisplayName
        /// later changes only instances constructed afterwards.
        /// </summary>
        public LinearEventGapDetector() : base(GPName, GPDisplayName, 23000005)
        {

        }

        #region "IGPFunction2 Implementation"
        public static string Description { get { return Resources.DetectGapsForLinearEventsDescription; } }

        public IArray ParameterInfo
        {
            get
            {
                // The controller alone defines the parameter list the host shows, and a new
                // controller is built on every read.
                var controller = new LinearEventGapController();
                return controller.CreateParameterInfo();
            }
        }

        public void Execute(IArray paramvalues, ITrackCancel trackCancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            // Checked before anything is parsed, so an unlicensed run opens no workspace and
            // reports only the license error, formatted with the tool's display name.
            if (!IsLicensed())
            {
                message.AddError(0, string.Format(Resources.ToolNameNotLicensedToRun, DisplayName));
                return;
            }
            var checker = new LinearEventGapController();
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
            // On false the out values are ignored. The controller also receives message, so the
            // generic parse error may follow messages it added itself.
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

            // The same controller that parsed the values runs the check, and the nullable date,
            // measures and tolerance pass through unchanged, including null.
            var success = checker.RunCheck(message, trackCancel,
                                           eventWorkspace, eventLrs, inputNetwork, asOfDate,
                                           fromMeasure, toMeasure, tolerance,
                                           eventTable, allRoutes, selectedRouteIds, 
                                           selectedEventOids,
                                           outputWorkspace, 
                                           outputFeatureDataset, outputFeatureClassName);
            if (!success)
            {
                // This error is added after any messages RunCheck wrote, and the early return
                // keeps the success message from appearing alongside it.
                message.AddError(0, Resources.CannotDetectGaps);
                return;
            }

            message.AddMessage(Resources.ToolCompletedSuccessfully);
        }

        public override void UpdateParameters(IArray paramValues, IGPEnvironmentManager envMgr)
        {
            // A new controller is built on each call, and envMgr is not passed on, so environment
            // settings play no part in updating parameters.
            var checker = new LinearEventGapController();
            checker.UpdateParameters(paramValues);
        }
        #endregion
    }
}

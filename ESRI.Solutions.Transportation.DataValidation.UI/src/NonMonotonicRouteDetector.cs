using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.Transportation.DataValidation.UI.Controllers;
using System;
using System.Runtime.InteropServices;

namespace ESRI.Solutions.Transportation.DataValidation.UI
{
    /// <summary>
    /// COM registration for the geoprocessing tool; the Guid and ProgId identify the class to
    /// ArcGIS, so changing either makes existing registrations point at nothing.
    /// </summary>
    [ComVisible(true)]
    [Guid("0BB48886-0FAE-4BE3-B6F1-41D080AB9132")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.AdvancedLRS.UI.NonMonotonicRouteDetector")]
    public class NonMonotonicRouteDetector : BaseGPFunction, IGPFunction2
    {
        #region Members

        /// <summary>
        /// Internal tool name passed to the base class; geoprocessing callers refer to the tool by
        /// this value.
        /// </summary>
        public static string GPName = "DetectNonMonotonicRoutes";

        public static string GPDisplayName = Properties.Resources.DetectNonMonotonicRoutes;
        #endregion

        /// <summary>
        /// The third base argument is passed through unchanged to BaseGPFunction.
        /// </summary>
        public NonMonotonicRouteDetector()
            : base(GPName, GPDisplayName, 23000004)
        {
        }

        #region IGPFunction (passthru) Member

        /// <summary>
        /// Gets the tool description
        /// </summary>
        public static string Description
        {
            get
            {
                return Properties.Resources.DetectNonMonotonicRoutesDescription;
            }
        }

        /// <summary>
        /// Gets the parameters used by the tool
        /// </summary>
        public IArray ParameterInfo
        {
            get
            {
                // A new controller is built on each access, so the parameter list is always
                // rebuilt and never shared between calls.
                NonMonotonicRouteController controller = new NonMonotonicRouteController();
                return controller.CreateParameterInfo();
            }
        }

        /// <summary>
        /// Tool execution code
        /// </summary>
        /// <param name="paramvalues">An IArray object containing ESRI.ArcGIS.Geoprocessing.IGPValues that corresponds to the ParameterInfo IArray.</param>
        /// <param name="trackCancel">A reference to an ESRI.ArcGIS.System.ITrackCancel object.</param>
        /// <param name="envMgr">A reference to an ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager object.</param>
        /// <param name="message">A reference to an ESRI.ArcGIS.Geodatabase.IGPMessages object.</param>
        public void Execute(IArray paramvalues, ITrackCancel trackCancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            // The license check runs before any parameter is read, so an unlicensed run adds one
            // error and touches no data.
            if (!IsLicensed())
            {
                message.AddError(0, String.Format(Properties.Resources.ToolNameNotLicensedToRun, DisplayName));
                return;
            }

            NonMonotonicRouteController controller = new NonMonotonicRouteController();

            IFeatureLayer sourceFeatureLayer;
            String monotonicityType;
            String fromDateField;
            String toDateField;
            String routeIdField;
            IWorkspace targetWorkspace;
            IFeatureDataset targetFeatureDataset;
            String targetFcName;
            // ParseParameters fills every out value; when it returns false they must not be used,
            // so the tool reports an error and stops here.
            if (!controller.ParseParameters(paramvalues, message,
                out sourceFeatureLayer, out monotonicityType, out fromDateField, out toDateField, out routeIdField,
                out targetWorkspace, out targetFeatureDataset, out targetFcName))
            {
                message.AddError(0, Properties.Resources.CannotParseParameters);
                return;
            }

            // RunCheck does the detection and writes the output feature class; a false result adds
            // a generic error after whatever messages the controller already added.
            if (!controller.RunCheck(message, trackCancel, sourceFeatureLayer, monotonicityType, fromDateField, toDateField, routeIdField,
            targetWorkspace, targetFeatureDataset, targetFcName))
            {
                message.AddError(0, Properties.Resources.CannotNonMonotonicRoutes);
                return;
            }

            // Reached only when both parsing and the check succeeded.
            message.AddMessage(Properties.Resources.ToolCompletedSuccessfully);
        }

        /// <summary>
        /// Update parameters used by the tool
        /// </summary>
        /// <param name="paramValues">The IArray object containing ESRI.ArcGIS.Geoprocessing.IGPValues that corresponds to the ParameterInfo IArray.</param>
        /// <param name="envMgr">A reference to an ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager object.</param>
        public override void UpdateParameters(IArray paramValues, IGPEnvironmentManager envMgr)
        {
            // Parameter updates are delegated to a fresh controller, so no state is kept between
            // validation passes.
            NonMonotonicRouteController controller = new NonMonotonicRouteController();
            controller.UpdateParameters(paramValues);
        }

        /// <summary>
        /// Update messages for the tool
        /// </summary>
        /// <param name="paramValues">The IArray object containing ESRI.ArcGIS.Geoprocessing.IGPValues that corresponds to the ParameterInfo IArray.</param>
        /// <param name="envMgr">A reference to an ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager object.</param>
        /// <param name="messages">A reference to an ESRI.ArcGIS.Geodatabase.IGPMessages object.</param>
        public override void UpdateMessages(IArray paramValues, IGPEnvironmentManager envMgr, IGPMessages messages)
        {
            NonMonotonicRouteController controller = new NonMonotonicRouteController();
            controller.UpdateMessages(paramValues, messages);
        }

        #endregion IGPFunction (passthru) Member
    }
}

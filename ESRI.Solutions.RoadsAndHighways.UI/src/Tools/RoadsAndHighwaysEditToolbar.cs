/*
 * An ArcMap toolbar for Roads and Highways editing that is registered with COM in the
 * MxCommandBars category. Its constructor lists the commands and tools by ProgID in six groups.
 * The network combo box comes first, followed by centerline selection, route edits, calibration
 * points, events and locks, centerline edits, and measure and option tools.
 */
using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Controls;

namespace ESRI.Solutions.RoadsAndHighways.UI.Tools
{
    /// <summary>
    /// A toolbar based upon ESRI.ArcGIS.ADF.BaseClasses.BaseToolbar
    /// </summary>
    /// 
    [Guid("6b1b4a8d-6fbf-4563-9134-ce8f419af600")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.RoadsAndHighways.UI.RoadsAndHighwaysEditToolbar")]
    [ComVisible(true)]
    public sealed class RoadsAndHighwaysEditToolbar : BaseToolbar
    {
        #region "Component Category Registration"
        [ComRegisterFunction()]
        [ComVisible(false)]
        private static void RegisterFunction(Type registerType)
        {
            ArcGISCategoryRegistration(registerType);
        }

        [ComUnregisterFunction()]
        [ComVisible(false)]
        private static void UnregisterFunction(Type registerType)
        {
            ArcGISCategoryUnregistration(registerType);
        }

        #region ArcGIS Component Category Registrar generated code
        private static void ArcGISCategoryRegistration(Type registerType)
        {
            // The same braced CLSID key is built for registering and unregistering, so both work
            // on the same entry.
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommandBars.Register(regKey);
        }
        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommandBars.Unregister(regKey);
        }
        #endregion
        #endregion

        /// <summary>
        /// Items appear in the order they are added, and each BeginGroup starts a new separated
        /// group. Items are found by ProgID string, so the text here must match each command's
        /// ProgId attribute exactly.
        /// </summary>
        public RoadsAndHighwaysEditToolbar()
        {
            this.BeginGroup();
            this.AddItem("ESRI.Solutions.RoadsAndHighways.UI.Tools.AdvLRSNetLayers");
            this.AddItem("ESRI.Solutions.RoadsAndHighways.UI.Tools.CenterlineSelectionTool");
            this.AddItem("ESRI.Solutions.RoadsAndHighways.UI.Tools.DeselectCenterlineCmd");
            this.AddItem("ESRI.Solutions.RoadsAndHighways.UI.SelectRedlineFeatureTool");

            this.BeginGroup();
            this.AddItem("ESRI.Solutions.RoadsAndHighways.UI.Tools.CreateRouteCmd");
            this.AddItem("ESRI.Solutions.RoadsAndHighways.UI.Tools.ExtendRouteCmd");
            this.AddItem("ESRI.Solutions.RoadsAndHighways.UI.Tools.RetireRouteCmd");
            this.AddItem("ESRI.Solutions.RoadsAndHighways.UI.Tools.RealignRouteCmd");
            this.AddItem("ESRI.Solutions.RoadsAndHighways.UI.Tools.ReassignRouteCmd");
            this.AddItem("ESRI.Solutions.RoadsAndHighways.UI.Tools.ReverseRouteCmd");

            this.BeginGroup();
            this.AddItem("ESRI.Solutions.RoadsAndHighways.UI.Tools.AddCalibrationPointTool");
            this.AddItem("ESRI.Solutions.RoadsAndHighways.UI.Tools.EditCalibrationPointTool");

            this.BeginGroup();
            this.AddItem("ESRI.Solutions.RoadsAndHighways.UI.Tools.UpdateEventsCmd");
            this.AddItem("ESRI.Solutions.RoadsAndHighways.UI.Tools.ViewRouteLocksCmd");

            this.BeginGroup();
            this.AddItem("ESRI.Solutions.RoadsAndHighways.UI.Tools.SplitCenterlineTool");
            this.AddItem("ESRI.Solutions.RoadsAndHighways.UI.Tools.SplitCenterlineByMeasureTool");
            this.AddItem("ESRI.Solutions.RoadsAndHighways.UI.Tools.MergeCenterlinesCmd");
            this.AddItem("ESRI.Solutions.RoadsAndHighways.UI.Tools.DeleteCenterlinesCmd");

            this.BeginGroup();
            // These first two items come from the AdvancedLRS UI namespace, not from Roads and
            // Highways.
            this.AddItem("ESRI.Solutions.AdvancedLRS.UI.IdentifyMeasuresTool");
            this.AddItem("ESRI.Solutions.AdvancedLRS.UI.SetDateFilterCommand");
            this.AddItem("ESRI.Solutions.RoadsAndHighways.UI.Tools.EditingOptionsCmd");
        }

        /// <summary>
        /// Caption is the title shown on the toolbar, while Name below is its fixed identifier.
        /// </summary>
        public override string Caption => "Roads and Highways";

        public override string Name => "RoadsAndHighwaysEditToolbar";
    }
}

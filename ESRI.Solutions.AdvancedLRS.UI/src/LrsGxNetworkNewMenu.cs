using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.Solutions.AdvancedLRS.UI.Properties;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    /// <summary>
    /// New menu of a network (LrsGxNetwork.NewMenu names this GUID): a new LRS event or LRS
    /// intersection class on the selected network.
    /// </summary>
    [Guid("01fd8424-00c1-4dba-865a-b348ff913a0f")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.AdvancedLRS.UI.LrsGxNetworkNewMenu")]
    [ComVisible(true)]
    public sealed class LrsGxNetworkNewMenu : BaseMenu
    {
        #region Registrar Functions
        [ComRegisterFunction()]
        [ComVisible(false)]
        static void RegisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support.
            ArcGISCategoryRegistration(registerType);
        }

        [ComUnregisterFunction()]
        [ComVisible(false)]
        static void UnregisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support.
            ArcGISCategoryUnregistration(registerType);
        }

        private static void ArcGISCategoryRegistration(Type registerType)
        {
            string regKey = string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID);
            ESRI.ArcGIS.ADF.CATIDs.GxCommandBars.Register(regKey);
            ESRI.ArcGIS.ADF.CATIDs.MxCommandBars.Register(regKey);
        }

        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            string regKey = string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID);
            ESRI.ArcGIS.ADF.CATIDs.GxCommandBars.Unregister(regKey);
            ESRI.ArcGIS.ADF.CATIDs.MxCommandBars.Unregister(regKey);
        }
        #endregion

        /// <summary>
        /// Shown in every product, as LrsGxNetworkMenu2 lists the New menu outside its product check.
        /// </summary>
        public LrsGxNetworkNewMenu()
        {
            AddItem("{ff2e99e9-5ad9-41fe-a6a0-9feef11064b0}"); //LRS Event
            AddItem("{3A776A3C-6873-4BB9-BE6C-0FA499BD4B41}"); //LRS Intersection Class
        }

        public override string Caption
        {
            get { return Resources.ALRSNetworkNewMenu; }
        }

        public override string Name
        {
            get { return "LrsGxNetworkNewMenu"; }
        }
    }
}

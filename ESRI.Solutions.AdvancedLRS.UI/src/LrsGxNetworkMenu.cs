using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Properties;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    /// <summary>
    /// Context menu of a network whose LRS is unknown or has no schema version
    /// (LrsGxNetwork.ContextMenu names this GUID): the items of LrsGxNetworkMenu2 without the route
    /// commands, which do nothing on such an LRS.
    /// </summary>
    [Guid("d123f22a-2d4d-412a-9eef-33c99d7b76ea")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.AdvancedLRS.UI.LrsGxNetworkMenu")]
    [ComVisible(true)]
    public sealed class LrsGxNetworkMenu : BaseMenu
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

        public LrsGxNetworkMenu()
        {
            AddItem("esriCatalogUI.DeleteMenuItem");
            AddItem("esriCatalogUI.RenameMenuItem");
            AddItem("esriCatalogUI.RefreshMenuItem");

            BeginGroup(); //Separator
            AddItem("esriCatalogUI.FileNewMenu");
            if (ProductEnvironment.GetProductType() != ProductType.ArcGISPro)
            {
                BeginGroup(); //Separator
                AddItem("esriCatalogUI.PropertiesMenuItem");
            }
        }

        public override string Caption
        {
            get { return Resources.ALRSNetworkMenu; }
        }

        public override string Name
        {
            get { return "LrsGxNetworkMenu"; }
        }
    }
}

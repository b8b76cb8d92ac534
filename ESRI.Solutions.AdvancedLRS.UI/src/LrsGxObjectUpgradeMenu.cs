/*
 * Builds the catalog context menu for an LRS that needs a schema upgrade and files it under the Gx
 * and Mx command bar categories when the assembly is registered for COM. The constructor fixes the
 * items once: delete, rename and refresh, then the upgrade command, then properties outside ArcGIS
 * Pro. Caption and Name tell the host how to show and find the menu.
 */
using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Properties;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    /// <summary>
    /// Context menu of an LRS whose schema needs an upgrade (LrsGxObject.ContextMenu names this
    /// GUID): the upgrade command takes the place of the new menu and the network commands.
    /// </summary>
    [ComVisible(true)]
    [Guid("ba6f9519-7d2a-4a00-a5ac-70fd8d085382")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.AdvancedLRS.UI.LrsGxObjectUpgradeMenu")]
    public sealed class LrsGxObjectUpgradeMenu : BaseMenu
    {
        #region COM Registration Function(s)
        /// <summary>
        /// COM registration calls this with this class's type, so the host can list the menu among
        /// its command bars.
        /// </summary>
        [ComRegisterFunction()]
        [ComVisible(false)]
        static void RegisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryRegistration(registerType);
        }

        [ComUnregisterFunction()]
        [ComVisible(false)]
        static void UnregisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryUnregistration(registerType);
        }

        private static void ArcGISCategoryRegistration(Type registerType)
        {
            // The doubled braces print literal braces, so the key ends in the class GUID wrapped
            // as {guid}, the form CLSID keys use.
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            ESRI.ArcGIS.ADF.CATIDs.GxCommandBars.Register(regKey);
            ESRI.ArcGIS.ADF.CATIDs.MxCommandBars.Register(regKey);
        }

        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            ESRI.ArcGIS.ADF.CATIDs.GxCommandBars.Unregister(regKey);
            ESRI.ArcGIS.ADF.CATIDs.MxCommandBars.Unregister(regKey);
        }
        #endregion

        /// <summary>
        /// Items are added in display order; each BeginGroup puts a separator before the next item
        /// added.
        /// </summary>
        public LrsGxObjectUpgradeMenu()
        {
            AddItem("esriCatalogUI.DeleteMenuItem");
            AddItem("esriCatalogUI.RenameMenuItem");
            AddItem("esriCatalogUI.RefreshMenuItem");
            BeginGroup(); //Separator
            AddItem("{06cf2741-1eb9-4a7e-ab4a-483341da184d}"); //Upgrade LRS
            // This separator is added in every product, ahead of the product check, so under
            // ArcGIS Pro it is the last entry.
            BeginGroup(); //Separator
            if (ProductEnvironment.GetProductType() != ProductType.ArcGISPro)
            {
                AddItem("esriCatalogUI.PropertiesMenuItem");
            }
        }

        public override string Caption
        {
            get { return Resources.ALRSMenu; }
        }

        public override string Name
        {
            get { return "ALRSGxObjectUpgradeMenu"; }
        }
    }
}

using System;
using System.Runtime.InteropServices;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.UI
{
  #region GxMenus
  /// <summary>
  /// Represents a ArcADF Custom Menu for ArcMap.
  /// </summary>
  [Guid("FA75666B-45DF-4566-8917-2A68A301C8A8")]
  [ClassInterface(ClassInterfaceType.None)]
  [ProgId("ESRI.Solutions.AdvancedLRS.UI.LrsGxEventMenu2")]
  [ComVisible(true)]
  public sealed class LrsGxEventMenu2 : BaseMenu
  {
    #region Registrar Functions
    /// <summary>
    /// Registers this custom menu with ArcGIS component categories.
    /// </summary>
    [ComRegisterFunction()]
    [ComVisible(false)]
    static void RegisterFunction(Type registerType)
    {
      // Required for ArcGIS Component Category Registrar support.
      ArcGISCategoryRegistration(registerType);
    }

    /// <summary>
    /// Unregisters this custom menu from ArcGIS component categories.
    /// </summary>
    [ComUnregisterFunction()]
    [ComVisible(false)]
    static void UnregisterFunction(Type registerType)
    {
      // Required for ArcGIS Component Category Registrar support.
      ArcGISCategoryUnregistration(registerType);
    }

    #region ArcGIS Component Category Registrar support
    #region Function: ArcGISCategoryRegistration(registerType)
    /// <summary>
    /// Required method for ArcGIS Component Category registration -
    /// Registers this class into categories of ArcGIS Controls
    /// </summary>
    /// <param name="registerType">The component the COM System Registrar is registering.</param>
    private static void ArcGISCategoryRegistration(Type registerType)
    {
      // The doubled braces emit literal ones, giving
      // HKEY_CLASSES_ROOT\CLSID\{fa75666b-45df-4566-8917-2a68a301c8a8} for this class, with the
      // GUID in lowercase dashed form.
      string regKey = string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID);
      // Registered for both catalog and map command bars. Unregister must remove the same two
      // categories.
      ESRI.ArcGIS.ADF.CATIDs.GxCommandBars.Register(regKey);
      ESRI.ArcGIS.ADF.CATIDs.MxCommandBars.Register(regKey);
    }
    #endregion

    #region Function: ArcGISCategoryUnregistration(registerType)

    /// <summary>
    /// Required method for ArcGIS Component Category unregistration -
    /// Unregisters this class from categories of ArcGIS Controls
    /// </summary>
    /// <param name="registerType">The component the COM System Registrar is unregistering.</param>
    private static void ArcGISCategoryUnregistration(Type registerType)
    {
      string regKey = string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID);
      ESRI.ArcGIS.ADF.CATIDs.GxCommandBars.Unregister(regKey);
      ESRI.ArcGIS.ADF.CATIDs.MxCommandBars.Unregister(regKey);
    }
    #endregion
    #endregion
    #endregion

    /// <summary>
    /// Same items as LrsGxEventMenu, plus the LRS Abstract dialog entry after Copy.
    /// </summary>
    public LrsGxEventMenu2()
    {
      AddItem("esriCatalogUI.DeleteMenuItem");
      AddItem("esriCatalogUI.RenameMenuItem");
      AddItem("esriCatalogUI.RefreshMenuItem");
      BeginGroup(); //Separator
      AddItem("{f6c183b0-8f9b-4ce8-99bc-e321cc33d920}"); //Copy
      AddItem("{5AC68070-51FA-498D-AD0C-103C7F18D594}"); // LRS Abstract dialog
      BeginGroup(); //Separator
      // Properties is left out under ArcGIS Pro.
      if (ProductEnvironment.GetProductType() != Core.Utils.ProductType.ArcGISPro)
        AddItem("esriCatalogUI.PropertiesMenuItem");
    }

    public override string Caption
    {
      get { return Resources.ALRSEventMenu; }
    }

    /// <summary>
    /// Returns the same Name as LrsGxEventMenu, so the two menus are told apart only by their
    /// GUIDs.
    /// </summary>
    public override string Name
    {
      get { return "LrsGxEventMenu"; }
    }
  }

  
  /// <summary>
  /// Represents a ArcADF Menu as the context menu of GxObject.
  /// </summary>
  [Guid("ef9a2517-ca22-4915-978c-0a6198597f63")]
  [ClassInterface(ClassInterfaceType.None)]
  [ProgId("ESRI.Solutions.AdvancedLRS.UI.LrsGxEventMenu")]
  [ComVisible(true)]
  public sealed class LrsGxEventMenu : BaseMenu
  {
    //Registrar Functions
    #region Registrar Functions
    /// <summary>
    /// Registers this custom menu with ArcGIS component categories.
    /// </summary>
    [ComRegisterFunction]
    [ComVisible(false)]
    private static void RegisterFunction(Type registerType)
    {
      // Required for ArcGIS Component Category Registrar support.
      ArcGISCategoryRegistration(registerType);
    }
    /// <summary>
    /// Unregisters this custom menu from ArcGIS component categories.
    /// </summary>
    [ComUnregisterFunction]
    [ComVisible(false)]
    private static void UnregisterFunction(Type registerType)
    {
      // Required for ArcGIS Component Category Registrar support.
      ArcGISCategoryUnregistration(registerType);
    }

    #region ArcGIS Component Category Registrar support
    #region Function: ArcGISCategoryRegistration(registerType)
    /// <summary>
    /// Required method for ArcGIS Component Category registration -
    /// Registers this class into categories of ArcGIS Controls
    /// </summary>
    /// <param name="registerType">The component the COM System Registrar is registering.</param>
    private static void ArcGISCategoryRegistration(Type registerType)
    {
      string regKey = string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID);
      ESRI.ArcGIS.ADF.CATIDs.GxCommandBars.Register(regKey);
      ESRI.ArcGIS.ADF.CATIDs.MxCommandBars.Register(regKey);
    }
    #endregion
    #region Function: ArcGISCategoryUnregistration(registerType)
    /// <summary>
    /// Required method for ArcGIS Component Category unregistration -
    /// Unregisters this class from categories of ArcGIS Controls
    /// </summary>
    /// <param name="registerType">The component the COM System Registrar is unregistering.</param>
    private static void ArcGISCategoryUnregistration(Type registerType)
    {
      string regKey = string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID);
      ESRI.ArcGIS.ADF.CATIDs.GxCommandBars.Unregister(regKey);
      ESRI.ArcGIS.ADF.CATIDs.MxCommandBars.Unregister(regKey);
    }
    #endregion
    #endregion
    #endregion

    /// <summary>
    /// Items appear in this order, and BeginGroup places a separator before the next item added.
    /// </summary>
    public LrsGxEventMenu()
    {
      AddItem("esriCatalogUI.DeleteMenuItem");
      AddItem("esriCatalogUI.RenameMenuItem");
      AddItem("esriCatalogUI.RefreshMenuItem");
      BeginGroup(); //Separator
      AddItem("{f6c183b0-8f9b-4ce8-99bc-e321cc33d920}"); //Copy
      BeginGroup(); //Separator
      // Properties is left out under ArcGIS Pro, as in LrsGxEventMenu2.
      if (ProductEnvironment.GetProductType() != Core.Utils.ProductType.ArcGISPro)
        AddItem("esriCatalogUI.PropertiesMenuItem");
    }

    public override string Caption
    {
      get { return Resources.ALRSEventMenu; }
    }

    public override string Name
    {
      get { return "LrsGxEventMenu"; }
    }
  }

  /// <summary>
  /// Represents a ArcADF Custom Menu for ArcMap.
  /// </summary>
  [Guid("E886C5BB-BF30-4AC7-8637-3394EE459830")]
  [ClassInterface(ClassInterfaceType.None)]
  [ProgId("ESRI.Solutions.AdvancedLRS.UI.LrsGxNetworkMenu2")]
  [ComVisible(true)]
  public sealed class LrsGxNetworkMenu2 : BaseMenu
  {
    #region Registrar Functions
    /// <summary>
    /// Called when the assembly is registered for COM. It adds the class to ArcGIS component
    /// categories, and the unregister function below removes it.
    /// </summary>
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

    #region ArcGIS Component Category Registrar support
    /// <summary>
    /// Both registration helpers build the same key and must list the same categories.
    /// </summary>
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
    #endregion

    public LrsGxNetworkMenu2()
    {
      AddItem("esriCatalogUI.DeleteMenuItem");
      AddItem("esriCatalogUI.RenameMenuItem");
      AddItem("esriCatalogUI.RefreshMenuItem");

      BeginGroup(); //Separator
      AddItem("esriCatalogUI.FileNewMenu");
      // Under ArcGIS Pro only delete, rename, refresh and New remain. The network dataset commands
      // and Properties are left out.
      if (ProductEnvironment.GetProductType() != Core.Utils.ProductType.ArcGISPro)
      {
        AddItem("{76789EC2-5E53-47BF-98EA-A22BFCD93DBB}"); // Load Network Dataset
        AddItem("{1CE5174B-54CF-4654-8303-B443FEB57B6A}"); // Unload Network Dataset
        AddItem("{57505768-3F81-4A67-B954-9F3E7DF86EB9}"); // Create New Network Dataset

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
  #endregion
}

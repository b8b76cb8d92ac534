using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.CatalogUI;
using ESRI.ArcGIS.Framework;
using ESRI.Solutions.AdvancedLRS.UI.Controls;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.Forms;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using NLog;
using Microsoft.Win32;

namespace ESRI.Solutions.AdvancedLRS.UI.Commands
{
  /// <summary>
  /// A command (toolbar item) to extend the ArcCatalog context menu to allow the user to 
  /// load (convert) an LRS Network Feature Class to LRS Network Measured Routes
  /// </summary>

  [ComVisible(true)]
  [Guid("57505768-3F81-4A67-B954-9F3E7DF86EB9")]
  [ClassInterface(ClassInterfaceType.None)]
  [ProgId("ESRI.Solutions.AdvancedLRS.UI.LoadRoutesCommand")]
  public sealed class LoadRoutesCommand : BaseCommand
  {
    #region Registration Function

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.MaintainabilityRules", "CA1804:RemoveUnusedLocals", MessageId = "management")]
    [ComRegisterFunction()]
    [ComVisible(false)]
    static void RegisterFunction(Type registerType)
    {
      ArcGISCategoryRegistration(registerType);
    }
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.MaintainabilityRules", "CA1804:RemoveUnusedLocals", MessageId = "geodatabase")]
    [ComUnregisterFunction()]
    [ComVisible(false)]
    static void UnregisterFunction(Type registerType)
    {
      ArcGISCategoryUnregistration(registerType);
    }

    private static void ArcGISCategoryRegistration(Type registerType)
    {
      string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
      GxCommands.Register(regKey);
    }
    private static void ArcGISCategoryUnregistration(Type registerType)
    {
      string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
      GxCommands.Unregister(regKey);
    }

    #endregion

    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    #region Constructor

    public LoadRoutesCommand() : base()
    {
      m_category = "Roads and Highways"; //localizable text
      m_caption = Properties.Resources.LoadRoutes; //localizable text 
      m_message = Properties.Resources.LoadsRoutes;
      m_toolTip = Properties.Resources.LoadsRoutes;
      m_name = "AdvancedLRS_LoadRoutes";
    }

    #endregion

    #region Private Members

    private IApplication _application = null;

    #endregion

    #region Base Class Overrides

    /// <summary>
    /// Requires the Advanced LRS extension and a selected base network, since derived networks do
    /// not load routes here.
    /// </summary>
    public override bool Enabled
    {
      get
      {
        //check the Advanced LRS extension is enabled
        if ((_application == null) || (!_application.IsAdvancedLrsExtensionEnabled()))
          return false;

        //try to get the application interface if not set
        var app = _application as IGxApplication;
        if (app == null)
          return false;

        LrsGxNetwork network = app.SelectedObject as LrsGxNetwork;
        if ((network == null) || (network.LrsNetwork == null))
          return false;

        // only enabled for base networks
        // (derived networks have their own measured routes)
        return (!network.LrsNetwork.IsDerived);
      }
    }

    public override void OnCreate(object hook)
    {
      if (hook == null)
        return;

      _application = hook as IApplication;

      m_enabled = hook is IGxApplication;
    }

    public override void OnClick()
    {
      try
      {
        //try to get the catalog interface if not set
        var app = _application as IGxApplication;
        if (app == null)
          return;

        LrsGxNetwork selectedGxNetwork = app.SelectedObject as LrsGxNetwork;
        if (selectedGxNetwork == null || selectedGxNetwork.LrsNetwork == null)
          return;

        LrsGxObject lrsRootObject = selectedGxNetwork.Parent as LrsGxObject;
        if (lrsRootObject == null)
          return;

        ESRI.Solutions.AdvancedLRS.Core.Lrs parentLrs = lrsRootObject.Lrs;
        if (parentLrs == null)
          return;

        IWin32Window thisWindow = new Win32WindowWrapper(Process.GetCurrentProcess().MainWindowHandle);

        // need to quit in edit state otherwise it gives us the default settings
        if (GxHelper.IsEditingInArcMap(parentLrs.FeatureWorkspace))
        {
          MessageBox.Show(thisWindow, Properties.Resources.StopEditBeforeLoad,
              Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
          return;
        }
        // get the controller depending upon whether the network is empty
        BasicLoadRoutesController controller;
        bool networkIsEmpty;
        string errMessage;
        // A true return means the network is empty and gets the load controller. A false return
        // with no error means existing routes, handled by the update controller; when that case
        // also reports the network empty, the records exist without features and the user is
        // warned first. Any error message is shown and the click ends.
        if (BasicLoadRoutesController.NetworkIsEmpty(parentLrs, selectedGxNetwork.LrsNetwork,
                  out networkIsEmpty, out errMessage))
        {
          //new LRS network
          controller = new LoadRoutesController(parentLrs);
        }
        else if (string.IsNullOrEmpty(errMessage))
        {
          if (networkIsEmpty)
            MessageBox.Show(thisWindow, Properties.Resources.NetworkFeatureClassEmptyButHasRecords,
                  Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
          // existing LRS network
          controller = new UpdateRoutesController(parentLrs);
        }
        else
        {
          MessageBox.Show(thisWindow, errMessage, Properties.Resources.Error,
                       MessageBoxButtons.OK, MessageBoxIcon.Error);
          return;
        }

        // Configure controller and View
        var view = new LoadRoutesForm(controller, selectedGxNetwork.LrsNetwork);
        // Blocks until the wizard closes; its result is not used here.
        view.ShowDialog(thisWindow); //This starts the wizard
      }
      catch (Exception ex)
      {
        // Failures are logged at Error level and reported in a message box.
        Logger.ErrorException("OnClick() failed: " + ex.Message, ex);
        MessageBox.Show(ex.Message, Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    #endregion
  }
}

/*
 * Adds an ArcCatalog command that runs the intersection class setup wizard for a selected base LRS
 * network. It also deletes a newly created intersection feature class when the setup does not
 * complete. Enabled requires the Advanced LRS extension and a non-derived network. OnClick checks
 * four conditions in order: an LRS upgrade is needed, the workspace is being edited in ArcMap, the
 * Advanced license is missing, or the wizard is cancelled. It then builds the repository and
 * controller and shows the form. The retainIntersectionClass flag ties the try, catch and finally
 * blocks together: the finally block removes the class only when the flag has been cleared.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.CatalogUI;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.Forms;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using NLog;
using Microsoft.Win32;

namespace ESRI.Solutions.AdvancedLRS.UI.Commands
{
  /// <summary>
  /// A command (toolbar item) to extend the ArcCatalog context menu to allow the user to create an 
  /// Intersection Class (and associate it with LRS network(s)) 
  /// for an existing LRS 
  /// </summary>

  [ComVisible(true)]
  [Guid("3A776A3C-6873-4BB9-BE6C-0FA499BD4B41")]
  [ClassInterface(ClassInterfaceType.None)]
  [ProgId("ESRI.Solutions.AdvancedLRS.UI.NewIntersectionFeatureClassCommand")]
  public sealed class NewIntersectionFeatureClassCommand : BaseCommand
  {
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.MaintainabilityRules", "CA1804:RemoveUnusedLocals", MessageId = "management")]
    [System.Runtime.InteropServices.ComRegisterFunction()]
    [System.Runtime.InteropServices.ComVisible(false)]
    static void RegisterFunction(Type registerType)
    {
      // Invoked during COM registration to add this class to the ArcCatalog commands category.
      ArcGISCategoryRegistration(registerType);
    }

    [System.Runtime.InteropServices.ComUnregisterFunction()]
    [System.Runtime.InteropServices.ComVisible(false)]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.MaintainabilityRules", "CA1804:RemoveUnusedLocals", MessageId = "geodatabase")]
    static void UnregisterFunction(Type registerType)
    {
      ArcGISCategoryUnregistration(registerType);
    }

    private static void ArcGISCategoryRegistration(Type registerType)
    {
      // The key names this type's CLSID with literal braces produced by the doubled braces in the
      // format string.
      string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
      GxCommands.Register(regKey);
    }
    private static void ArcGISCategoryUnregistration(Type registerType)
    {
      string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
      GxCommands.Unregister(regKey);
    }

    #region Constructor

    public NewIntersectionFeatureClassCommand() : base()
    {
      m_category = "Roads and Highways"; //localizable text
      m_caption = Properties.Resources.LRSIntersectionClass; //localizable text 
      m_message = Properties.Resources.CreateLRSIntersectionClass;
      m_toolTip = Properties.Resources.CreateLRSIntersectionClass;
      m_name = "AdvancedLRS_NewIntersectionFeatureClass";
      // Unlike the privileges command, this command also supplies a 16-pixel bitmap.
      m_bitmap = Properties.Resources.IntersectionFeatureClass16;
    }

    #endregion

    #region Private Members

    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Stored by OnCreate. If it is null, Enabled returns false and OnClick returns immediately.
    /// </summary>
    private IApplication _application = null;

    #endregion

    #region Base Class Overrides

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

        ESRI.ArcGIS.CatalogUI.IGxApplication m_catalogapp = app as ESRI.ArcGIS.CatalogUI.IGxApplication;
        // A missing network or a network without LrsNetwork disables the command, and so does a
        // derived network.
        LrsGxNetwork network = m_catalogapp.SelectedObject as LrsGxNetwork;
        if ((network == null) || (network.LrsNetwork == null))
          return false;

        // only enabled for base networks
        // (derived networks can use parent network intersection class)
        return (!network.LrsNetwork.IsDerived);
      }
    }

    public override void OnCreate(object hook)
    {
      if (hook == null)
        return;

      // A hook that is not an IApplication leaves the field null, even if m_enabled ends up true.
      _application = hook as IApplication;

      //Disable if it is not a catalog application
      m_enabled = hook is IGxApplication;
    }

    public override void OnClick()
    {
      IntersectionClassSetupController newIntersectionClassController = null;
      // Starts as true, so early returns that happen before a controller exists trigger no
      // cleanup. It becomes false on a non-OK dialog result or on any exception.
      bool retainIntersectionClass = true;
      try
      {
        //try to get the catalog interface if not set
        var app = _application as IGxApplication;
        if (app == null)
          return;
        
        ESRI.ArcGIS.Catalog.IGxObject selectedObject = app.SelectedObject;

        LrsGxNetwork selectedGxNetwork = selectedObject as LrsGxNetwork;
        if (selectedGxNetwork == null)
          return;

        Network network = selectedGxNetwork.LrsNetwork;
        if (network == null)
          return;

        // Lrs object and settings
        LrsGxObject lrsGxlrsObject = selectedGxNetwork.Parent as LrsGxObject;
        if (lrsGxlrsObject == null)
          return;

        Lrs lrs = lrsGxlrsObject.Lrs;
        if (lrs == null)
          return;

        // Thrown with the resource text so that the catch block can recognise it by message and
        // show only that text.
        if (lrs.IsLrsUpgradeRequired())
          throw new Exception(Properties.Resources.NewIntersectionLRSUpgradeRequired);

        // need to quit in edit state otherwise it gives us the default settings
        if (GxHelper.IsEditingInArcMap(lrs.FeatureWorkspace))
        {
          MessageBox.Show(Properties.Resources.NewIntersectionStopEditBeforeConfigure,
              Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
          return;
        }

        // check license - an Advanced license is required
        var license = new AoInitializeClass();
        // Any product other than Advanced stops the command with a warning before the wizard
        // opens.
        if (license.InitializedProduct() != esriLicenseProductCode.esriLicenseProductCodeAdvanced)
        {
          MessageBox.Show(Properties.Resources.NewIntersectionRequiresAdvancedLicense,
                Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
          return;
        }

        // save screen position to place form
        IntPtr screenPos = Process.GetCurrentProcess().MainWindowHandle;

        // create wizard for UI
        var lrsRepositoryForExistingLrs = new LrsRepository(selectedGxNetwork.FeatureWorkspace, lrs.UserSchemaPrefix);
        // The controller is assigned to the outer variable before the form is shown, so the
        // finally block can still reach it if the form throws.
        newIntersectionClassController = new IntersectionClassSetupController(lrs, network, lrsRepositoryForExistingLrs);
        var wizard = new IntersectionClassSetupForm(newIntersectionClassController);
        // OK refreshes the selected network node so the tree shows the new class. Any other result
        // marks the class for deletion.
        if (wizard.ShowDialog(new Win32WindowWrapper(screenPos)) == DialogResult.OK)
        {
          // Refresh LRS tree
          selectedObject.Refresh();
        }
        else
          retainIntersectionClass = false;
      }
      catch (Exception ex)
      {
        // An OperationCanceledException gets no message box, but it still clears the flag, so
        // cleanup runs.
        retainIntersectionClass = false;
        if (ex.Message == Properties.Resources.NewIntersectionLRSUpgradeRequired)
          MessageBoxHelper.ShowErrorMesssageBox(Logger, ex.Message);
        else if (!(ex is System.OperationCanceledException))
          MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
      }
      finally
      {
        // Deletion needs all three conditions: the flag is cleared, the controller reports a new
        // intersection class, and the new input is not a feature class. The class is then removed
        // by FeatureClassName from the parent LRS workspace.
        if ((!retainIntersectionClass) && ((newIntersectionClassController != null)
              && newIntersectionClassController.IsNewIntersectionClass
                 && !newIntersectionClassController.IsNewInputAFeatureClass))
        {
          // delete partial or new intersection classes
          newIntersectionClassController.ParentLrs.FeatureWorkspace.DeleteDatasets(
                new System.Collections.Generic.List<string>(1) {newIntersectionClassController.IntersectionClass.FeatureClassName});
        }
      }
    }

    #endregion
  }
}

/*
 * Adds an ArcCatalog context command that runs the geoprocessing Change Privileges tool, granting
 * privileges on the LRS tables behind the selected catalog item. The command is enabled only when
 * the selection leads to an LRS whose workspace reports one of six enterprise DBMS types. OnClick
 * walks from a selected event or intersection node up through its network to the LRS root node,
 * builds a workspace path, and passes either that one table or the four LRS global tables to the
 * tool's modal dialog. OnCreate must run first, because it stores the application hook that both
 * Enabled and OnClick read.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.CatalogUI;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.GeoprocessingUI;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.UI.Commands
{
  /// <summary>
  /// A class to extend the ArcCatalog context menu to allow the user to change/update/modify
  /// User and required privileges for LRS association(s) of either EVENT or Measure/Intersection Feature Class.
  /// </summary>

  [ComVisible(true)]
  [Guid("f6c183b0-8f9b-4ce8-99bc-e321cc33d920")]
  [ClassInterface(ClassInterfaceType.None)]
  [ProgId("ESRI.Solutions.AdvancedLRS.UI.ChangeEventPrivilegesCommand")]
  public sealed class ChangeEventPrivilegesCommand : BaseCommand
  {
    [SuppressMessage("Microsoft.MaintainabilityRules", "CA1804:RemoveUnusedLocals",
        MessageId = "management")]
    [ComRegisterFunction]
    [ComVisible(false)]
    static void RegisterFunction(Type registerType)
    {
      // COM registration calls this when the assembly is registered, which adds the command's
      // class key to the ArcCatalog commands category.
      ArcGISCategoryRegistration(registerType);
    }

    [SuppressMessage("Microsoft.MaintainabilityRules", "CA1804:RemoveUnusedLocals",
      MessageId = "geodatabase")]
    [ComUnregisterFunction]
    [ComVisible(false)]

    static void UnregisterFunction(Type registerType)
    {
      ArcGISCategoryUnregistration(registerType);
    }

    private static void ArcGISCategoryRegistration(Type registerType)
    {
      // The doubled braces in the format string produce literal braces, so the key ends in the
      // registry form of the CLSID, e.g. CLSID\{guid}.
      string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
      GxCommands.Register(regKey);
    }
    private static void ArcGISCategoryUnregistration(Type registerType)
    {
      string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
      GxCommands.Unregister(regKey);
    }

    #region Constructor

    /// <summary>
    /// Fills the BaseCommand fields that the customize dialog and status bar show; m_name is the
    /// command's internal identifier.
    /// </summary>
    public ChangeEventPrivilegesCommand() : base()
    {
      m_category = "Roads and Highways"; //localizable text
      m_caption = Properties.Resources.Privileges; //localizable text 
      m_message = Properties.Resources.EstablishesOrChangesUserAccessPrivileges;
      m_toolTip = Properties.Resources.EstablishesOrChangesUserAccessPrivileges;
      m_name = "AdvancedLRS_ChangeEventPrivileges";
    }

    #endregion

    #region Private Members

    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Set only in OnCreate. If the hook was null or is not a catalog application, Enabled returns
    /// false and OnClick does nothing.
    /// </summary>
    private IApplication _application = null;

    #endregion

    #region Private Methods

    /// <summary>
    /// Prefers the node's FullName, cut at its last separator, e.g. "C:\gis\conn.sde\MyLrs" gives
    /// "C:\gis\conn.sde". Only when FullName is empty or has no separator does it ask the LRS
    /// workspace for PathName, then BrowseName, then Name, moving on at each empty result. Returns
    /// null when the node has no Lrs.
    /// </summary>
    private string GetWorkspacePath(LrsGxObject parentLrsGxObject)
    {
      //Figure out the workspace path name
      string workspacePath = parentLrsGxObject.FullName;
      Lrs lrs;

      //check if we have a FullName that we can parse. It will typically specify the database
      if (!string.IsNullOrEmpty(workspacePath))
      {
        // Backslash is tried first; forward slash is used only when the name contains no backslash
        // at all.
        int intIndex = workspacePath.LastIndexOf("\\");
        if (intIndex < 0)
          intIndex = workspacePath.LastIndexOf("/");
        if (intIndex >= 0)
          return workspacePath.Substring(0, intIndex);
      }

      //otherwise resort to inspecting the workspace
      lrs = parentLrsGxObject.Lrs;
      if (lrs == null)
        return null;

      //null check
      workspacePath = (lrs.FeatureWorkspace as IWorkspace).IfNotNull(ws => ws.PathName);

      // A workspace without a usable PathName falls back to the dataset's BrowseName and then its
      // Name.
      if (string.IsNullOrEmpty(workspacePath))
      {
        //null check
        workspacePath = (lrs.FeatureWorkspace as IDataset).IfNotNull(ds => ds.BrowseName);

        if (string.IsNullOrEmpty(workspacePath))
        {
          //null check
          workspacePath = (lrs.FeatureWorkspace as IDataset).IfNotNull(ds => ds.Name);
        }
      }

      return workspacePath;
    }

    #endregion

    #region Base Class Overrides

    /// <summary>
    /// Polled by the framework. It follows the same event/intersection → network → LRS chain as
    /// OnClick but builds no paths, and any exception makes it return false.
    /// </summary>
    public override bool Enabled
    {
      get
      {
        //try to get the application interface if not set
        var app = _application as IGxApplication;
        if (app == null)
          return false;

        ESRI.ArcGIS.Catalog.IGxObject sel = app.SelectedObject;
        if (sel == null)
          return false;
        try
        {
          LrsGxObject lrsObject = sel as LrsGxObject;
          LrsGxEvent lrsGxEvent = sel as LrsGxEvent; ;
          LrsGxIntersectionClass lrsGxIntersect = sel as LrsGxIntersectionClass;

          // Event and intersection nodes are replaced by their network's parent. A selected LRS
          // root node is used directly.
          if ((lrsGxEvent != null) || (lrsGxIntersect != null))
          {
            LrsGxNetwork network = null;
            if (lrsGxEvent != null)
            {
              if (lrsGxEvent.LrsEventTable == null)
                return false;
              network = lrsGxEvent.Parent as LrsGxNetwork;
            }
            else
            {
              if (lrsGxIntersect.LrsIntersectionClass == null)
                return false;
              network = lrsGxIntersect.Parent as LrsGxNetwork;
            }
            if (network == null)
              return false;
            lrsObject = network.Parent as LrsGxObject;
          }

          if (lrsObject == null)
            return false;

          Lrs lrs = lrsObject.Lrs;
          if (lrs == null)
            return false;

          IWorkspace workspace = lrs.FeatureWorkspace as IWorkspace;
          if (workspace == null)
            return false;

          // File and personal geodatabase types fall outside the list below, so the command stays
          // disabled for them.
          DBMSType dbmsType = workspace.GetDBMSType();

          // only enabled for databases that require this privilege change
          // (currently only the enterprise ones)
          return ((dbmsType == DBMSType.SQLServer) || (dbmsType == DBMSType.Oracle)
                      || (dbmsType == DBMSType.PostgreSQL) || (dbmsType == DBMSType.DB2)
                            || (dbmsType == DBMSType.Informix) || (dbmsType == DBMSType.SAPHANA));
        }
        catch (Exception ex)
        {
          // The exception is only logged, not shown, because Enabled is queried repeatedly.
          Logger.ErrorException(ex.Message, ex);
        }
        return false;
      }
    }

    public override void OnCreate(object hook)
    {
      if (hook == null)
        return;

      _application = hook as IApplication;

      // Only a catalog hook enables the command; other applications keep it disabled.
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

        //get the currently selected item
        IGxObject selectedGxObject = app.SelectedObject;
        if (selectedGxObject == null)
          return;

        // The selection may be an LRS root, an event node or an intersection node. For an LRS
        // root, lrsFeatureClassName stays null, and that later selects the four global tables.
        LrsGxObject lrsObject = selectedGxObject as LrsGxObject;
        LrsGxEvent lrsGxEvent = selectedGxObject as LrsGxEvent; ;
        LrsGxIntersectionClass lrsGxIntersect = selectedGxObject as LrsGxIntersectionClass;

        string lrsFeatureClassName = null;

        if ((lrsGxEvent != null) || (lrsGxIntersect != null))
        {
          LrsGxNetwork network = null;
          if (lrsGxEvent != null)
          {
            EventTable lrsEventTable = lrsGxEvent.LrsEventTable;
            if (lrsEventTable == null)
              return;
            // A non-local event table ends the click with no action. A featurized event passes its
            // feature class name; any other event passes its table name.
            if (lrsEventTable.IsLocal)
            {
              if (string.IsNullOrEmpty(lrsEventTable.TableName))
                return;

              if (lrsEventTable.IsFeaturized)
                lrsFeatureClassName = lrsEventTable.FeatureClassName.GetLocalTableName(true);
              else
                lrsFeatureClassName = lrsEventTable.TableName.GetLocalTableName(true);
            }
            else
              return;

            network = lrsGxEvent.Parent as LrsGxNetwork;
          }
          else
          {
            IntersectionClass lrsIntersectionClass = lrsGxIntersect.LrsIntersectionClass;
            if (lrsIntersectionClass == null)
              return;
            lrsFeatureClassName = lrsIntersectionClass.FeatureClassName.GetLocalTableName(true);
            network = lrsGxIntersect.Parent as LrsGxNetwork;
          }

          // Once an event or intersection was chosen, an empty name stops here rather than falling
          // through to the global-table branch.
          if (string.IsNullOrEmpty(lrsFeatureClassName))
            return;

          if (network == null)
            return;

          lrsObject = network.Parent as LrsGxObject;
        }

        if (lrsObject == null)
          return;

        string workspacePath = GetWorkspacePath(lrsObject);
        if (string.IsNullOrEmpty(workspacePath))
          return;

        // Ensures a separator so that concatenation forms a dataset path, e.g. "C:\gis\conn.sde"
        // becomes "C:\gis\conn.sde\" before the schema prefix and table name are appended.
        if (!workspacePath.EndsWith("\\") && !workspacePath.EndsWith("/"))
          workspacePath = workspacePath + "\\";

        // Use change privilege gp tool
        // do not add the tool outputs to the map while it runs
        IGeoProcessorSettings gpSettings = new GpDispatchClass().EnvironmentManager as IGeoProcessorSettings;
        // Saves the user's setting so it can be restored at the end. The restore runs only when
        // InvokeModal returns normally.
        bool addOutputsToMap = gpSettings.AddOutputsToMap;
        gpSettings.AddOutputsToMap = false;

        //set the GP Tool to Change Privileges
        var gpHelper = new GPToolCommandHelperClass() as IGPToolCommandHelper2;

        //toolbox containing "Change Privileges" tool in ArcCatalog install location
        var tbx = HelperMethods.GetArcGISDesktopInstallDir() + "\\ArcToolbox\\Toolboxes\\Data Management Tools.tbx";

        // Selects the tool by name inside the Data Management toolbox under the ArcGIS Desktop
        // install directory.
        gpHelper.SetToolByName(tbx, "ChangePrivileges");

        //Create the arguments for the GP tool
        var paramValues = new ESRI.ArcGIS.esriSystem.ArrayClass();

        Lrs lrs = lrsObject.Lrs;
        if (lrs == null)
          return;

        // Privileges are set on LRS global tables (Event and Intersection Class schemas) or the table itself

        if (string.IsNullOrEmpty(lrsFeatureClassName))
        {
          // The four global LRS tables are each addressed as workspace path plus UserSchemaPrefix
          // plus table name, and they go into one multivalue input.
          string versionTable = workspacePath + lrs.UserSchemaPrefix + "Lrs_Metadata";
          string behaviorTable = workspacePath + lrs.UserSchemaPrefix + "Lrs_Event_Behavior";
          string editLogTable = workspacePath + lrs.UserSchemaPrefix + "Lrs_Edit_Log";
          string locksTable = workspacePath + lrs.UserSchemaPrefix + "Lrs_Locks";

          paramValues.Add(CreateTablesGPParameter(versionTable,
                                  behaviorTable, editLogTable, locksTable));
        }
        else
        {
          string featureName = lrs.UserSchemaPrefix + lrsFeatureClassName;

          // A single event or intersection dataset is addressed the same way: path, prefix, then
          // the local name.
          paramValues.Add(CreateTablesGPParameter(workspacePath + featureName));
        }

        // Values follow the tool's parameter order: datasets, user (left empty for the user to
        // fill in), View privilege, Edit privilege.
        paramValues.Add(CreateStringGPParameter(""));
        paramValues.Add(CreateStringGPParameter("GRANT"));
        paramValues.Add(CreateStringGPParameter("GRANT"));

        //Call execute on the GP Helper and supply the parameters, the result can be ignored
        bool pbExecute;
        IGPMessages gpMessages;
        // Opens the tool dialog with the prepared values. The execute flag and the messages are
        // not inspected.
        gpHelper.InvokeModal(0, paramValues, out pbExecute, out gpMessages);

        gpSettings.AddOutputsToMap = addOutputsToMap;
      }
      catch (Exception ex)
      {
        // Errors from OnClick are passed with the logger to the helper's error message box.
        MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
      }
    }

    #endregion

    #region Methods used to create a GP-Tool

    // helper function to create a IGPParameterEdit interface for a string value
    private ESRI.ArcGIS.Geoprocessing.IGPParameterEdit CreateStringGPParameter(string paramValue)
    {
      // Wraps a string in a GPString value and sets it on a parameter whose data type is
      // GPStringType. It is used for the user and privilege arguments.
      ESRI.ArcGIS.Geodatabase.IGPString value = new
        ESRI.ArcGIS.Geodatabase.GPStringClass();
      value.Value = paramValue;

      ESRI.ArcGIS.Geoprocessing.GPParameterClass paramClass = new
        ESRI.ArcGIS.Geoprocessing.GPParameterClass();
      ((ESRI.ArcGIS.Geoprocessing.IGPParameterEdit)paramClass).DataType = new
        ESRI.ArcGIS.Geodatabase.GPStringTypeClass() as IGPDataType;
      ((ESRI.ArcGIS.Geoprocessing.IGPParameterEdit)paramClass).Value = value as IGPValue;

      return paramClass;
    }

    // helper function to create a IGPParameterEdit interface for multiple tables
    private ESRI.ArcGIS.Geoprocessing.IGPParameterEdit CreateTablesGPParameter(params string[] tablePaths)
    {
      // Builds one multivalue parameter with one DETable member per path, in argument order. A
      // null array yields an empty multivalue.
      ESRI.ArcGIS.Geoprocessing.IGPParameterEdit parameter = new
        ESRI.ArcGIS.Geoprocessing.GPParameterClass();

      ESRI.ArcGIS.Geodatabase.IGPDataType dataType = new
        ESRI.ArcGIS.Geodatabase.DETableTypeClass();

      ESRI.ArcGIS.Geodatabase.IGPMultiValueType inputTypes = new
        ESRI.ArcGIS.Geodatabase.GPMultiValueTypeClass();
      // The same DETableType instance is the member type of both the multivalue type and the
      // multivalue value, so every member is parsed as a table.
      inputTypes.MemberDataType = dataType;

      ESRI.ArcGIS.Geodatabase.GPMultiValueClass values = new
        ESRI.ArcGIS.Geodatabase.GPMultiValueClass();

      values.MemberDataType = dataType;

      if (tablePaths != null)
      {
        foreach (var tablePath in tablePaths)
        {
          var value = new ESRI.ArcGIS.Geodatabase.DETableClass();
          // SetAsText takes the path string as the table reference; the path is not checked here.
          value.SetAsText(tablePath);
          values.AddValue(value as ESRI.ArcGIS.Geodatabase.IGPValue);
        }
      }

      // The parameter is typed as the multivalue type rather than as a single table, which lets it
      // carry several paths.
      parameter.DataType = inputTypes as ESRI.ArcGIS.Geodatabase.IGPDataType;
      parameter.Value = values as ESRI.ArcGIS.Geodatabase.IGPValue;

      return parameter;
    }

    #endregion

  }
}

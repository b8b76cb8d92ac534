namespace ESRI.Solutions.AdvancedLRS.UI.Commands
{

    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using ArcGIS.ADF.CATIDs;

    using NLog;

    using ESRI.ArcGIS.esriSystem;

    using ESRI.ArcGIS.ADF.BaseClasses;
    using ESRI.ArcGIS.Catalog;
    using ESRI.ArcGIS.CatalogUI;
    using ESRI.ArcGIS.Framework;
    using ESRI.ArcGIS.GeoDatabaseUI;
    using ESRI.ArcGIS.Geodatabase;
    using ESRI.ArcGIS.Geoprocessing;
    using ESRI.ArcGIS.GeoprocessingUI;

    using Properties;

    using Core;
    using Core.Utils;

    /// <summary>
    /// A command that regenerates the intersection shapes and real world measurements for an LRS network
    /// </summary>
    [Guid("98573E3E-DCAE-4639-8305-F6C72EDB76EA")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.AdvancedLRS.UI.RegenerateIntersectionsCommand")]
    [ComVisible(true)]
    public sealed class RegenerateIntersectionsCommand : BaseCommand
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private IApplication _application;

        #region COM Registration Function(s)

        [ComRegisterFunction]
        [ComVisible(false)]
        private static void RegisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryRegistration(registerType);
        }

        [ComUnregisterFunction]
        [ComVisible(false)]
        private static void UnregisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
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

        /// <summary>
        /// Instantiates a new <term>RegenerateIntersectionsCommand</term> instance
        /// </summary>
        public RegenerateIntersectionsCommand()
        {
            m_category = "Roads and Highways";
            m_caption = Resources.UpdateIntersections;      //localizable text
            m_message = Resources.RegenerateIntersectionShapes;      //localizable text 
            m_toolTip = Resources.UpdateIntersections;    //localizable text 
            m_name = "AdvancedLRS_UpdateIntersections";   // unique id, non-localizable (e.g. "MyCategory_MyCommand")
        }

        #region Overridden Class Methods

        /// <summary>
        /// ArcCatalog passes its application object as the hook; in any other host the command
        /// stays disabled, and a null hook leaves it disabled too.
        /// </summary>
        public override void OnCreate(object hook)
        {
            if (hook == null)
                return;
            //Get the application
            _application = hook as IApplication;
            //Disable if it is not an ArcGIS catalog
            m_enabled = (hook is IGxApplication);
        }

        /// <summary>
        /// Occurs when this command is triggered
        /// </summary>
        public override void OnClick()
        {
            // Each step below walks up the catalog tree from the selected intersection class to
            // its network and LRS; any missing link ends the click silently.
            try
            {
                var catApp = _application as IGxApplication;
                if (catApp == null)
                    return;

                var selUnkowngxObject = catApp.SelectedObject;
                if(selUnkowngxObject == null)
                    return;

                var gxIntersectionClasses = selUnkowngxObject as LrsGxIntersectionClass;
                if(gxIntersectionClasses == null)
                    return;

                var gxNetwork = gxIntersectionClasses.Parent as LrsGxNetwork;
                if(gxNetwork == null)
                    return;

                var network = gxNetwork.LrsNetwork;
                if(network == null)
                    return;

                var gxosLinearReferencing = gxNetwork.Parent as LrsGxObject;
                if (gxosLinearReferencing == null)
                    return;

                var lrs = gxosLinearReferencing.Lrs;
                if (lrs == null)
                    return;

                // An LRS with no schema version is treated as an older layout that this tool does
                // not handle.
                if (string.IsNullOrEmpty(lrs.SchemaVersion))      //Must be a downlevel LRS
                    return;

                //If not an advanced license gdb, bail
                var aoInit = new AoInitializeClass();
                // The UpdateIntersectionPoints tool is run only under an Advanced license; other
                // licenses get a warning and nothing runs.
                if(aoInit.InitializedProduct() != esriLicenseProductCode.esriLicenseProductCodeAdvanced)
                {
                    MessageBox.Show(Resources.NewIntersectionRequiresAdvancedLicense,
                                    Resources.Warning,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning);
                    return;
                }
                // The tool takes string paths, so the workspace path is the prefix for each
                // feature class name below.
                string workspacePath = ((IWorkspace)lrs.FeatureWorkspace).PathName;
                var gxWorkspace = gxosLinearReferencing.Parent as IGxDatabase;
                // For a remote database the catalog full name is used in place of the workspace
                // path name.
                if ((gxWorkspace != null) && (gxWorkspace.Workspace.Type == esriWorkspaceType.esriRemoteDatabaseWorkspace))
                    workspacePath = ((IGxObject)gxWorkspace).FullName;
                // A trailing separator is ensured so concatenation gives, for example,
                // "C:\data.gdb\" + "Intersections" rather than a run-together name.
                if (!workspacePath.EndsWith("\\") && !workspacePath.EndsWith("/"))
                    workspacePath += "\\";

                //Construct the arguments for the tool (required to be in String form)
                IArray parameters = new ESRI.ArcGIS.esriSystem.Array();
                // Parameter order must match the tool: intersection class, then network class,
                // then the date.
                parameters.Add(CreateFcGpParameter(workspacePath + lrs.UserSchemaPrefix + gxIntersectionClasses.LrsIntersectionClass.FeatureClassName.GetLocalTableName(true)));
                parameters.Add(CreateFcGpParameter(workspacePath + lrs.UserSchemaPrefix + network.PersistedFeatureClassName.GetLocalTableName(true)));
                // Today's date at midnight is passed as text in the current culture's format.
                parameters.Add(CreateDateGpParameter(DateTime.Today.ToString()));

                //Turn off Add To Canvas just in case ArcCatalog is ever enabled
                var geoProcSettings = new GpDispatchClass().EnvironmentManager as IGeoProcessorSettings;
                // The current AddOutputsToMap value is saved so it can be restored after the tool
                // runs.
                var addOutputsSetting = geoProcSettings.AddOutputsToMap;
                geoProcSettings.AddOutputsToMap = false;

                //Result will contain any informational messages (warnings and errors)
                IGPMessages result = new GPMessagesClass();
                var gpToolCommandHelper = new GPToolCommandHelperClass() as IGPToolCommandHelper2;
                bool toolClosed;
                var toboxPAth = ProductEnvironment.GetFullToolboxPath();
                gpToolCommandHelper.SetToolByName(toboxPAth, "UpdateIntersectionPoints");
                gpToolCommandHelper.InvokeModal(0, parameters, out toolClosed, out result);
                // This restore is skipped if InvokeModal throws, which leaves the setting off.
                geoProcSettings.AddOutputsToMap = addOutputsSetting;

            }
            catch (Exception ex)
            {
                // A cancellation ends quietly; every other failure is logged and shown to the
                // user.
                if (ex is OperationCanceledException)
                    return;
                MessageBoxHelper.ShowErrorMesssageBox(Logger,ex);
            }
        }

        /// <summary>
        /// Creates a non-output geoprocessing parameter for a feature class
        /// </summary>
        /// <param name="paramValue">The fully qualified path to the feature class</param>
        /// <returns>A geoprocessing parameter with data type of 'Feature Class', value type of 'Data Element', direction
        /// of 'Input' and a value of <term>paramValue</term></returns>
        /// <remarks>This mimics the behavior of defining a variable in a script by directly typing the path in the text box instead
        /// of using the drop-down browsing facility (e.g. inFeatures = "C:\\temp\\east_greenwich_edits.gdb\\rd"). The strings must
        /// be escaped or use forward slashes</remarks>
        private IGPParameterEdit CreateFcGpParameter(string paramValue)
        {
            // The parameter's value is set by text through the data element, the same as typing a
            // path into the tool dialog.
            IGPParameterEdit param = new GPParameterClass();
            param.DataType = new GPFeatureLayerTypeClass();
            param.Value = new DEFeatureClassClass();
            ((IGPParameter)param).Value.SetAsText(paramValue);
            return param;
        }

        /// <summary>
        /// Builds a date parameter whose value is parsed from the given text.
        /// </summary>
        private IGPParameterEdit CreateDateGpParameter(string paramValue)
        {
            IGPParameterEdit param = new GPParameterClass();
            param.DataType = new GPDateTypeClass();
            param.Value = new GPDateClass();
            ((IGPParameter)param).Value.SetAsText(paramValue);
            return param;
        }

        #endregion
    }
}

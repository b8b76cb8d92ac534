/*
 * A Catalog command that starts configuration of a new LRS on the selected geodatabase node.
 * OnClick refuses while ArcMap is editing that workspace, otherwise it opens AlrsSetupForm modally
 * over the process main window and then refreshes the node whatever the dialog returned. Enabled
 * also requires that the product type is not Runtime.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.Framework;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.Forms;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using NLog;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.CatalogUI;
using ESRI.ArcGIS.Catalog;

namespace ESRI.Solutions.AdvancedLRS.UI.Commands
{
	[Guid("4374a6c7-f3a4-405b-87a9-127ef65cadd4")]
    [ClassInterface(ClassInterfaceType.None)]
	[ProgId("ESRI.Solutions.AdvancedLRS.UI.NewLrsCommand")]
    [ComVisible(true)]
	public sealed class NewLrsCommand : BaseCommand
	{
		#region Private Member Variables
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private IApplication _application; 
		#endregion
		#region COM Registration Function(s)
		[ComRegisterFunction]
		[ComVisible(false)]
		static void RegisterFunction(Type registerType)
		{
			// Required for ArcGIS Component Category Registrar support
			ArcGISCategoryRegistration(registerType);
		}

		[ComUnregisterFunction]
		[ComVisible(false)]
		static void UnregisterFunction(Type registerType)
		{
			// Required for ArcGIS Component Category Registrar support
			ArcGISCategoryUnregistration(registerType);
		}
	
		#region ArcGIS Component Category Registrar generated code
		/// <summary>
		/// Required method for ArcGIS Component Category registration -
		/// Do not modify the contents of this method with the code editor.
		/// </summary>
		private static void ArcGISCategoryRegistration(Type registerType)
		{
			string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
			GxCommands.Register(regKey);
			// Also registered in the geodatabase "New" menu category, alongside the general
			// Catalog commands.
			GxDatabaseNewMenuCommands.Register(regKey);
		}
		/// <summary>
		/// Required method for ArcGIS Component Category unregistration -
		/// Do not modify the contents of this method with the code editor.
		/// </summary>
		private static void ArcGISCategoryUnregistration(Type registerType)
		{
			string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
			GxCommands.Unregister(regKey);
			GxDatabaseNewMenuCommands.Unregister(regKey);
		}

		#endregion
		#endregion

		public NewLrsCommand()
		{
			m_category = "Roads and Highways"; 
			m_caption = Resources.AmpALRS;
			m_message = Resources.CreateAdvancedLinearReferencing;
			m_toolTip = Resources.CreateAdvancedLinearReferencing;
			m_name = "AdvancedLRS_NewALRS";

            m_bitmap = Resources.LrsSmallIcon;
		}

		public override bool Enabled
		{
		    get
		    {
                // All three must hold: a Catalog host, the extension enabled, and a product type
                // other than Runtime.
                return (_application is IGxApplication) && _application.IsAdvancedLrsExtensionEnabled()
                    && !(ProductEnvironment.GetProductType() == ProductType.Runtime);
            }
		}

		public override void OnCreate(object hook)
		{
		    // A null hook leaves _application null, so Enabled stays false.
		    if (hook == null) return;
		 
		    // we need IApplication to check for AdvancedLRS extensions 
            _application = hook as IApplication;

            m_enabled = hook is IGxApplication;
		}

		public override void OnClick()
		{
			try
			{
				var app = _application as IGxApplication;
				if (app == null) return;
				var gxObject = app.SelectedObject;
				var gxDatabase = gxObject as IGxDatabase;
				// Only geodatabase nodes are handled; any other selection does nothing.
				if (gxDatabase == null) return;

				// The workspace is cast with as, so a workspace that is not an IFeatureWorkspace
				// reaches the check and the controller as null.
				if (GxHelper.IsEditingInArcMap(gxDatabase.Workspace as IFeatureWorkspace))
				{
					MessageBox.Show(Resources.StopEditBeforeConfigureALRS, Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}

				var formHandle = Process.GetCurrentProcess().MainWindowHandle;
				var alrs = new AlrsSetupForm(new AlrsSetupController(gxDatabase.Workspace as IFeatureWorkspace));
				// The dialog result is not checked.
				alrs.ShowDialog(new Win32WindowWrapper(formHandle));

				// The node is refreshed after every dialog run so that any new LRS appears under
				// it.
				gxObject.Refresh();
			}
			catch (Exception ex)
			{
				// Any exception is shown to the user and logged through the helper.
				MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
			}
		}
	}
}

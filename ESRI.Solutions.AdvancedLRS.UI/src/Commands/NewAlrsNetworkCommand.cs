/*
 * A Catalog command that creates a new network under the selected LRS node. OnClick checks the
 * selection, stops with an error if the LRS needs an upgrade, and stops with a warning if the
 * workspace is being edited in ArcMap. It then opens an edit session and edit operation through
 * WorkspaceEditing and runs CreateNetworkWizard, whose controller writes through that same
 * session. The edits are saved only when the wizard returns OK with a named network; otherwise
 * they are discarded. The finally block deletes the network's persisted feature class when the run
 * failed after a network had been captured.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using ESRI.ArcGIS.CatalogUI;
using ESRI.ArcGIS.Catalog;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.UI.Commands
{
	[Guid("6cb51116-488d-4eec-9c5f-7561aa6a1e49")]
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("ESRI.Solutions.AdvancedLRS.UI.NewAlrsNetworkCommand")]
	[ComVisible(true)]
	public sealed class NewAlrsNetworkCommand : BaseCommand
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
			// Registered only in the Catalog command category, which matches the IGxApplication
			// checks below.
			GxCommands.Register(regKey);
		}
		/// <summary>
		/// Required method for ArcGIS Component Category unregistration -
		/// Do not modify the contents of this method with the code editor.
		/// </summary>
		private static void ArcGISCategoryUnregistration(Type registerType)
		{
			string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
			GxCommands.Unregister(regKey);
		}

		#endregion
		#endregion

		public NewAlrsNetworkCommand()
		{
			m_category = "Roads and Highways"; 
			m_caption = Resources.LRSNetwork;
			m_message = Resources.CreateLRSNetwork;
			m_toolTip = Resources.CreateLRSNetwork;
			m_name = "AdvancedLRS_NewALRSNetwork";

			m_bitmap = Resources.ALRNetwork16;
		}

		public override bool Enabled
		{
			get
			{
				// Enabled only inside a Catalog application that has the extension enabled.
				return (_application is IGxApplication) && _application.IsAdvancedLrsExtensionEnabled();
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
			WorkspaceEditing workspaceEditing = null;
			ProgressDialogObjects progressDialogObjects = null;
			// Starts true and is cleared on cancel or on any exception; the finally block reads
			// it.
			bool wasSucessful = true;

		    Network newCreatedNetwork = null;
		    // Declared outside the try so the finally block can delete datasets from this
		    // workspace.
		    IFeatureWorkspace savedWorkspace = null;
			
			try
			{
				var app = _application as IGxApplication;
				if (app == null) return;
				var gxObject = app.SelectedObject;
				var lrsGxObject = gxObject as LrsGxObject;
				if (lrsGxObject == null) 
                    return;
			    var lrs = lrsGxObject.Lrs;
			    if (lrs == null) 
                    return;

                // The exception carries the resource text so the catch block can recognise it by
                // message and show only that text.
                if (lrs.IsLrsUpgradeRequired())
                    throw new Exception(Resources.LRSUpgradeRequired);

				// Configuration is refused while ArcMap holds an edit session on this workspace.
				if (GxHelper.IsEditingInArcMap(lrs.FeatureWorkspace))
				{
					MessageBox.Show(Resources.StopEditBeforeConfigureNetwork, Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}

			    savedWorkspace = lrs.FeatureWorkspace;

			    //if user clicks Finish, then this will be saved
			    workspaceEditing = new WorkspaceEditing(lrs.FeatureWorkspace as IWorkspaceEdit2);


				//let controller know that a Network is to be created
				var networkModel = new NetworkPropertiesModel();
                networkModel.IsNewNetwork = true;
				networkModel.LRS = lrs;
				// The sibling networks and the LRS list from the repository are given to the model
				// alongside the new network.
				networkModel.SiblingNetworks = lrs.Networks;
			    var lrsRepository = new LrsRepository(savedWorkspace, lrs.UserSchemaPrefix);
			    networkModel.SiblingLrss = lrsRepository.GetMultipleAsList(null, true, null, 100);
				CreateNetworkWizard networkPropsWizard = new CreateNetworkWizard(new NetworkPropertiesController(networkModel, workspaceEditing));



				// The session and operation are opened before the dialog because the wizard's
				// controller shares workspaceEditing.
				workspaceEditing.StartEditing(true);
				workspaceEditing.StartEditOperation();
				// The process main window is used as the owner of the dialog.
				var formHandle = Process.GetCurrentProcess().MainWindowHandle;
				// OK alone is not enough: a null result or a result with an empty name goes to the
				// discard branch.
				if  (networkPropsWizard.ShowDialog(new Win32WindowWrapper(formHandle)) == DialogResult.OK
                    && ((networkModel.ResultedNetwork != null) 
                    && (!String.IsNullOrEmpty(networkModel.ResultedNetwork.Name)))) 
                {

                    newCreatedNetwork = networkModel.ResultedNetwork;
					// The operation is closed before the session is stopped with saving.
					workspaceEditing.StopEditOperation();
					workspaceEditing.StopEditing(true);
                    gxObject.Refresh();
				}
				else
				{
					// Stops the session without saving, which discards the wizard's edits.
					workspaceEditing.StopEditing(false); 
					wasSucessful = false;
				}
			}
			catch (Exception ex)
			{
				// The session is stopped without saving only if it was created before the failure.
				wasSucessful = false;
				if (workspaceEditing != null)
					workspaceEditing.StopEditing(false); //we don't save it
				
                // The upgrade error is matched by message text; OperationCanceledException is not
                // reported.
                if (ex.Message == Resources.LRSUpgradeRequired)
                    MessageBoxHelper.ShowErrorMesssageBox(Logger, ex.Message);
                else if (!(ex is OperationCanceledException))
                    MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
            }
            finally
            {
                
                // newCreatedNetwork is set only on the success path, so this deletion happens only
                // when a later step of that path throws.
                if(!wasSucessful && newCreatedNetwork != null)
                {
                    //if failure, delete orphaned feature class
                    var fdAndFcNames = new List<string> { newCreatedNetwork.PersistedFeatureClassName };

                    // Deletes the network's persisted feature class by name from the workspace
                    // saved before the edit session.
                    savedWorkspace.DeleteDatasets(fdAndFcNames);
                }

                // Both levels are null-checked before the dialog is hidden.
                if (progressDialogObjects != null)
					if (progressDialogObjects.ProgressDialog != null)
						progressDialogObjects.ProgressDialog.HideDialog();
			}
		}
	}
}

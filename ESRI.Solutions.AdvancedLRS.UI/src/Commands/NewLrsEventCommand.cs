/*
 * A Catalog command that creates an event under the selected network node. Enabled admits only a
 * non-derived network. OnClick walks from the network node to its parent LRS node, then checks for
 * a required upgrade and for ArcMap editing before running EventSetupForm with an
 * EventSetupController. On OK it refreshes the node, refreshes the parent when the LRS's network
 * does not list the new event, and reselects the event through RefreshStagingTables. On cancel or
 * error, the finally block may delete the feature class created for a new event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.Framework;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.Forms;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using NLog;
using ESRI.ArcGIS.CatalogUI;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.DAL;

namespace ESRI.Solutions.AdvancedLRS.UI.Commands
{
    [Guid("ff2e99e9-5ad9-41fe-a6a0-9feef11064b0")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.AdvancedLRS.UI.NewLrsEventCommand")]
    [ComVisible(true)]
    public sealed class NewLrsEventCommand : BaseCommand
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

        public NewLrsEventCommand()
        {
            m_category = "Roads and Highways";
            m_caption = Resources.LRSEvent;
            m_message = Resources.CreateLRSEvent;
            m_toolTip = Resources.CreateLRSEvent;
            m_name = "AdvancedLRS_NewALRSEvent";

            m_bitmap = Resources.LineEventFeatureClass16;
        }

        public override bool Enabled
        {
            get
            {
                // Checked first so that a missing application or a disabled extension turns the
                // command off before the selection is inspected.
                if (_application == null || !_application.IsAdvancedLrsExtensionEnabled())
                    return false;

                var app = _application as IGxApplication;
                if (app == null) 
                    return false;

                //Only Events in a simple or branched network are allowed. Not in an Event or Aggregated network.
                var lrsGxNetwork = app.SelectedObject as LrsGxNetwork;
                // Both a non-network selection and a network node with no loaded network disable
                // the command.
                if (lrsGxNetwork == null || lrsGxNetwork.LrsNetwork == null)
                {
                    return false;   
                }

                // Derived networks are rejected.
                return !lrsGxNetwork.LrsNetwork.IsDerived;
            }
        }

        public override void OnCreate(object hook)
        {
            if (hook == null) return;

            // we need IApplication to check for AdvancedLRS extensions 
            _application = hook as IApplication;

            m_enabled = hook is IGxApplication;
        }

        public override void OnClick()
        {
            EventSetupController eventSetupController = null;
            // Starts true and is cleared on cancel or exception; the finally block uses it to
            // decide on cleanup.
            bool wasSucessful = true;
          
            try
            {
                var app = _application as IGxApplication;
                if (app == null) return;
                var gxObject = app.SelectedObject;
                var lrsGxNetwork = gxObject as LrsGxNetwork;
                if (lrsGxNetwork == null) return;
                var parentNetwork = lrsGxNetwork.LrsNetwork;
                if (parentNetwork == null) return;
                // The network node's parent is expected to be the LRS node; any other parent ends
                // the command silently.
                var lrsGxObject = lrsGxNetwork.Parent as LrsGxObject;
                if (lrsGxObject == null) return;
                var lrs = lrsGxObject.Lrs;
                if (lrs == null) return;

                // Its message is compared in the catch block to show the upgrade notice without
                // the exception details.
                if (lrs.IsLrsUpgradeRequired())
                    throw new Exception(Resources.LRSUpgradeRequiredBeforeCreateEvent);

                // An ArcMap edit session on this workspace blocks event creation, with a warning.
                if (GxHelper.IsEditingInArcMap(lrs.FeatureWorkspace))
                {
                    MessageBox.Show(Resources.StopEditBeforeConfigureEvent, Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                var formHandle = Process.GetCurrentProcess().MainWindowHandle;
                // The repository uses the network node's workspace and the LRS's user schema
                // prefix.
                var lrsRepository = new LrsRepository(lrsGxNetwork.FeatureWorkspace, lrs.UserSchemaPrefix); 
                // Assigned before the dialog so the finally block can inspect what the controller
                // created, even after a cancel or exception.
                eventSetupController = new EventSetupController(lrs, parentNetwork, lrsRepository, null);
                var eventSetupForm = new EventSetupForm(eventSetupController);
                // Only an OK result leads to refreshing; any other result marks the run as
                // unsuccessful.
                if (eventSetupForm.ShowDialog(new Win32WindowWrapper(formHandle)) ==  DialogResult.OK)
                {
                    // Refreshes the selected network node first so it can show the new event.
                    gxObject.Refresh();
                   
                    //If parent node doesn't contain newly created Event then refresh parent node
                    //Needed to create new, hidden, Event staging tables
                    if (lrs.Networks.Find(net => net.NetworkId == parentNetwork.NetworkId)
                        .EventTables.FindIndex(evt => evt.EventId == eventSetupForm.ResultedEvent.EventId) < 0)
                    {
                        // The parent refresh is skipped when the node has no parent.
                        if (gxObject.Parent != null)
                        {
                            gxObject.Parent.Refresh();
                        }
                    }
                  
                   //If staging table isn't refreshed then we do it
                    RefreshStagingTables(lrsGxObject, eventSetupForm.ResultedEvent.Name);
                }
                else wasSucessful = false;
            }
            catch (Exception exception)
            {
                // The upgrade error is matched by text, and cancellation is silent; every other
                // error is shown and logged.
                wasSucessful = false;
                if (exception.Message == Resources.LRSUpgradeRequiredBeforeCreateEvent)
                    MessageBoxHelper.ShowErrorMesssageBox(Logger, exception.Message);
                else if (!(exception is OperationCanceledException))
                    MessageBoxHelper.ShowErrorMesssageBox(Logger, exception);
            }
            finally
            {
                // Cleanup applies only to a failed run, after the controller was built, for an
                // event the controller marks as new.
                if (!wasSucessful && eventSetupController != null && eventSetupController.IsNewEvent)
                {
                    // Only local event tables or featurized external events would have had a
                    // feature class created.
                    if (eventSetupController.EventTable.IsLocal || eventSetupController.FeaturizeExternalEvent)
                    {
                        if (!eventSetupController.IsNewEventInputAFeatureClass)
                        {
                            // The dataset is deleted by name from the parent LRS's feature
                            // workspace.
                            var fcNames = new List<string> { eventSetupController.EventTable.FeatureClassName };

                            //Only delete orphaned feature class if were not overwriting an existing feature class
                            eventSetupController.ParentLrs.FeatureWorkspace.DeleteDatasets(fcNames);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the staging tables.
        /// </summary>
        /// <param name="parentLrsGxObject">The parent Gx object.</param>
        /// <param name="newEvent">The new event string.</param>
        private void RefreshStagingTables(LrsGxObject parentLrsGxObject, string newEvent)
        {
            // Errors here are only logged; they do not change the outcome of OnClick.
            try
            {
                var app = _application as IGxApplication;
                if (app == null) return;
                var gxObject = app.SelectedObject;
                if(gxObject == null) return;
                // With no node above the LRS node there is nothing to rebuild, so only the
                // selection is refreshed.
                if (parentLrsGxObject.Parent == null)
                {
                    gxObject.Refresh();
                    return;
                }
                // The full name is read before the parent refresh so that setting Catalog.Location
                // can return to the same node afterwards.
                var labelForNode = app.SelectedObject.FullName;
                parentLrsGxObject.Parent.Refresh();
                app.Catalog.Location = labelForNode;
                // After relocation the selection should be the network node again; if it is not,
                // no event is selected.
                var lrsGxNetwork = app.SelectedObject as LrsGxNetwork;
                if (lrsGxNetwork == null)
                    return;
                var children = lrsGxNetwork.Children as IGxObjectArray;
                if (children != null)
                {
                    for (int i = 0; i < children.Count; i++)
                    {
                        // Children are matched by display name against the event name, and the
                        // first match is selected.
                        if (children.Item(i).Name == newEvent)
                        {
                            // Moves the Catalog selection to the new event node, then the loop
                            // stops.
                            app.Catalog.Selection.SetLocation(children.Item(i), null);
                            break;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.ErrorException(exception.Message, exception);
            }

        }

    }
}

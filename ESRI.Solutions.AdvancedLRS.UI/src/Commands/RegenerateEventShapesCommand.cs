/*
 * Regenerates the shapes of one LRS event table from its route definitions, run from a catalog
 * application. Both Enabled and OnClick start from the selected catalog object, which must be an
 * LrsGxEvent with an event table. OnClick then walks up through the parent network and LRS objects
 * and stops if GxHelper reports editing in ArcMap. Otherwise it opens an edit session and
 * operation and passes the table to EventPersistenceManager.RegenerateEventShapes along with a
 * progress dialog. A cancel or an error calls StopEditing(false); every other exit closes the
 * operation and calls StopEditing(true), and the dialog is hidden in every case.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.CatalogUI;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ESRI.Solutions.AdvancedLRS.UI.Utils;

using NLog;

namespace ESRI.Solutions.AdvancedLRS.UI.Commands
{
    /// <summary>
    /// A command that allows a user to regenerate event shapes based on route definition.
    /// </summary>
    [Guid("5AC68070-51FA-498D-AD0C-103C7F18D594")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.AdvancedLRS.UI.RegenerateEventShapesCommand")]
    [ComVisible(true)]
    public sealed class RegenerateEventShapesCommand : ESRI.ArcGIS.ADF.BaseClasses.BaseCommand
    {
        /// <summary>
        /// Set in OnCreate and cast to IGxApplication on every use, so a non-catalog host makes
        /// Enabled false and OnClick return at once.
        /// </summary>
        private IApplication _application;

        #region Constructor(s)

        /// <summary>
        /// Constructor.
        /// </summary>
        public RegenerateEventShapesCommand()
        {
            // The message string is a separate resource from the caption and tooltip.
            m_category = "Roads and Highways";
            m_caption = Resources.UpdateEventShapes;
            m_message = Resources.RegenerateEventShapesBasedOnRouteDef;
            m_toolTip = Resources.UpdateEventShapes;
            m_name = "AdvancedLRS_UpdateEventShapes";
        }

        #endregion Constructor(s)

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

        /// <summary>
        /// Registers with the catalog command category through GxCommands, unlike the three
        /// map-view commands.
        /// </summary>
        static void ArcGISCategoryRegistration(Type registerType) =>
            GxCommands.Register(string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID));

        static void ArcGISCategoryUnregistration(Type registerType) =>
            GxCommands.Unregister(string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID));

        #endregion COM Registration Function(s)

        #region Overriden Class Properties

        /// <summary>
        /// The host queries this on demand. It is true only for a catalog host whose selected
        /// object is an LrsGxEvent with a table whose CanSpanRoutes is false.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                var gxApplication = _application as IGxApplication;
                if (gxApplication == null)
                    return false;

                var lrsGxEvent = gxApplication.SelectedObject as LrsGxEvent;
                if ((lrsGxEvent == null) || (lrsGxEvent.LrsEventTable == null))
                    return false;
                
                return !lrsGxEvent.LrsEventTable.CanSpanRoutes;
            }
        }
        #endregion Overriden Class Properties

        #region Overriden Class Methods

        public override void OnCreate(object hook)
        {
            if (hook == null)
                return;

            _application = hook as IApplication;
            // The Enabled getter above makes its own checks and does not read this field.
            m_enabled = hook is IGxApplication;
        }

        public override void OnClick()
        {
            // Declared before the try block so that both catch blocks and the finally block can
            // close the edit session and hide the dialog.
            WorkspaceEditing workspaceEditing = null;
            ProgressDialogObjects progressDialogObjects = null;
            try
            {
                var gxApplication = _application as IGxApplication;
                if (gxApplication == null)
                    return;

                var lrsGxEvent = gxApplication.SelectedObject as LrsGxEvent;
                if ((lrsGxEvent == null) || (lrsGxEvent.LrsEventTable == null))
                    return;

                // The catalog tree is expected to run event, then network, then LRS object; any
                // missing link ends the click before editing starts.
                var lrsGxNetwork = lrsGxEvent.Parent as LrsGxNetwork;
                if (lrsGxNetwork == null)
                    return;

                var lrsNetwork = lrsGxNetwork.LrsNetwork;
                if (lrsNetwork == null)
                    return;

                var lrsGxObject = lrsGxNetwork.Parent as LrsGxObject;
                if (lrsGxObject == null)
                    return;

                var lrsObject = lrsGxObject.Lrs;
                if (lrsObject == null)
                    return;

                // Checked before the edit session opens, so a refusal leaves workspaceEditing null
                // and the finally block has nothing to stop.
                if (GxHelper.IsEditingInArcMap(lrsObject.FeatureWorkspace))
                {
                    MessageBox.Show(Resources.StopEditingBeforeRegenerateEventShapes,
                                    Resources.UpdateEventShapes,
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }

                // The LRS object's feature workspace is cast to IWorkspaceEdit2 for the wrapper.
                workspaceEditing = new WorkspaceEditing(lrsObject.FeatureWorkspace as IWorkspaceEdit2);

                workspaceEditing.StartEditing(true);
                workspaceEditing.StartEditOperation();

                // This return happens after editing has started, so the finally block still closes
                // the operation and calls StopEditing(true).
                if (string.IsNullOrEmpty(lrsObject.SchemaVersion))
                    return;

                // The progress dialog's count is the number of networks in the LRS object, and its
                // owner window comes from the application.
                progressDialogObjects = new ProgressDialogObjects(Resources.UpdateEventShapes,
                                                                  "",
                                                                  lrsObject.Networks.Count,
                                                                  true,
                                                                  HelperMethods.GetOwnerWindowHandle(_application),
                                                                  esriProgressAnimationTypes.esriProgressSpiral);

                var eventPersistenceManager = new EventPersistenceManager(lrsObject,
                                                                           lrsNetwork,
                                                                           lrsGxEvent.LrsEventTable);

                // Only the table and progress objects are supplied; the other arguments are null.
                // An OperationCanceledException from this call goes to the first catch, which
                // shows no message.
                eventPersistenceManager.RegenerateEventShapes(null, progressDialogObjects, null, null);
            }
            catch (OperationCanceledException)
            {
                if (workspaceEditing != null)
                {
                    // Clearing the reference keeps the finally block from ending the operation and
                    // calling StopEditing(true) afterwards.
                    workspaceEditing.StopEditing(false);
                    workspaceEditing = null;
                }
            }
            catch (Exception ex)
            {
                if (workspaceEditing != null)
                {
                    workspaceEditing.StopEditing(false);
                    workspaceEditing = null;
                }
                // Logs through the class logger and shows the error to the user.
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
            }
            finally
            {
                // Non-null only when no catch ran, which covers normal completion and the
                // schema-version return.
                if (workspaceEditing != null)
                {
                    workspaceEditing.StopEditOperation();
                    workspaceEditing.StopEditing(true);
                }
                // Hides the dialog on every exit once it has been created.
                if ((progressDialogObjects != null) && (progressDialogObjects.ProgressDialog != null))
                    progressDialogObjects.ProgressDialog.HideDialog();
            }
        }
        #endregion Overriden Class Methods

        #region private fields

        /// <summary>
        /// One logger is shared by all instances and named after this class.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion
    }
}

/*
 * Defines an ArcCatalog command that upgrades the schema of the LRS selected in the catalog tree
 * from its stored SchemaVersion to version 10, all inside one workspace edit session. Each
 * "schemaVersion < N" block is applied in turn, so an LRS at version 3 runs the steps for 4, 5, 6,
 * 7, 9 and 10. Every dataset the upgrade creates is listed, and the finally block drops those
 * datasets when the upgrade fails, ends the edit session and hides the progress dialog. When the
 * upgrade fills in a missing default version name, the LRS properties form opens afterwards on its
 * conflict prevention tab.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.CatalogUI;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using Application = System.Windows.Forms.Application;

namespace ESRI.Solutions.AdvancedLRS.UI.Commands
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("06cf2741-1eb9-4a7e-ab4a-483341da184d")]
    [ProgId("ESRI.Solutions.AdvancedLRS.UI.UpgradeLrsCommand")]
    [ComVisible(true)]
    public sealed class UpgradeLrsCommand : BaseCommand
    {
        /// <summary>
        /// Set in OnCreate; OnClick returns at once unless it is an IGxApplication.
        /// </summary>
        IApplication _application;
        /// <summary>
        /// Used only by the version 5 step: Snap behaviors stay for these three activities and are
        /// reset for all other activities.
        /// </summary>
        private readonly ActivityTypes[] _activitiesWithSnapBehavior;
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        #region COM Registration Function(s)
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
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            // Registers the class in the ArcCatalog commands component category, not the ArcMap
            // one.
            GxCommands.Register(regKey);
        }

        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            GxCommands.Unregister(regKey);
        }

        #endregion

        public UpgradeLrsCommand()
        {
            m_category = "Roads and Highways";
            m_caption = Resources.UpgradeALRS;
            m_message = Resources.UpgradesALRSToLatestVersion;
            m_toolTip = Resources.UpgradesALRSToLatestVersion;
            m_name = "AdvancedLRS_UpgradeALRS";
            // The activities that offer Snap in the event behavior rules (EventBehaviorRulesControl).
            _activitiesWithSnapBehavior = new[] { ActivityTypes.CreateRoute, ActivityTypes.ReassignRoute, ActivityTypes.RealignRoute };
        }

        #region Overridden Class Methods
        
        public override void OnCreate(object hook)
        {
            if (hook == null)
                return;

            _application = hook as IApplication;

            //Disable if it is not ArcCatalog
            m_enabled = hook is IGxApplication;

           
        }

        public override void OnClick()
        {
            // Assigned only after the LRS is found; the finally block uses it to drop the
            // collected datasets on failure.
            IFeatureWorkspace gdb = null;
            WorkspaceEditing we = null;
            ProgressDialogObjects po = null;
            IGxObject selectedItem = null;
            // Starts true, so the early returns before the edit session starts count as success
            // and trigger no clean-up deletes; every failure path inside the upgrade sets it to
            // false before leaving.
            var succeeded = true;
            // Datasets created during the upgrade, dropped in the finally block when succeeded is
            // false.
            List<string> deleteDatasetNames = new List<string>();
            // Set only by the version 7 step when it fills in the default version name, and
            // cleared again by the catch block, so the properties form opens only after an upgrade
            // that did not throw.
            var revertVersion = false;
            Lrs lrs = null;
            // Records whether the version 6 step created the referent method domain, so a failed
            // upgrade drops only a domain it created itself.
            bool dropUID = false;
            AdvancedLrsDataset mDataset = null;
            try
            {
                if (_application is IGxApplication == false)
                    return;
                var gxApp = _application as IGxApplication;
                if (gxApp == null)
                    return;
                selectedItem = gxApp.SelectedObject;
                var ls = selectedItem as LrsGxObject;
                if (ls == null)
                    return;
                lrs = ls.Lrs;
                if (lrs == null)
                    return;
                // An open ArcMap edit session on the same workspace stops the upgrade before
                // anything is written.
                if (GxHelper.IsEditingInArcMap(lrs.FeatureWorkspace))
                {
                    MessageBox.Show(
                        Resources.StopEditBeforeUpgrade,
                        Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    succeeded = false;
                    return;
                }
                var lrsRepo = new LrsRepository(ls.FeatureWorkspace, lrs.UserSchemaPrefix);
                gdb = lrs.FeatureWorkspace;
                we = new WorkspaceEditing(lrs.FeatureWorkspace as IWorkspaceEdit2);
                we.StartEditing(true);
                we.StartEditOperation();
                // A missing SchemaVersion counts as version 1, so every step runs; a value that is
                // not a number throws and is reported by the catch block below.
                var schemaVersion = string.IsNullOrEmpty(lrs.SchemaVersion) ? 1 : int.Parse(lrs.SchemaVersion);
                var latestSchemaVersion = int.Parse("10");
                // An LRS already at version 10 or later takes the else branch and returns, and the
                // finally block then closes the edit session with succeeded still true.
                if (schemaVersion < latestSchemaVersion)
                {
                    // The dialog total is the network count, and each step below rewrites the
                    // title to show its own progress.
                    po = new ProgressDialogObjects(Resources.UpgardeToLatest, "",
                        lrs.Networks.Count, true,
                                        HelperMethods.GetOwnerWindowHandle(_application));
                    Application.DoEvents();

                    // Rebuilds the feature class of every network. The persisted name is added in
                    // the inner finally, so a failure on the third network drops the first three
                    // network feature classes, including the one that failed part way through.
                    if (schemaVersion < 2) // Before Schema Version 2 Network column changes
                    {
                        var idx = 0;
                        foreach (var network in lrs.Networks)
                        {
                            idx++;
                            try
                            {
                                po.ProgressDialog.Title = string.Format(Resources.UpgradeNetworkCount, idx, lrs.Networks.Count);
                                Application.DoEvents();
                                NetworkFeatureClassController.CreateNetworkFC(lrs, network, null, po);
                            }
                            catch (Exception innerEx)
                            {
                                // A cancel from the progress dialog is silent; any other error is
                                // shown before the upgrade ends as failed.
                                if (!(innerEx is OperationCanceledException))
                                    MessageBox.Show(innerEx.Message, Resources.CreateNetworkError, MessageBoxButtons.OK,
                                        MessageBoxIcon.Warning);

                                succeeded = false;
                                return;
                            }
                            finally
                            {
                                //we want to delete incomplete networks, so adding them regardless of failure
                                deleteDatasetNames.Add(network.PersistedFeatureClassName);
                            }
                        }
                    }

                    if (schemaVersion < 3) // Before Schema Version 3 remove redundant event fields
                    {
                        // The event table steps require the connection to be on the default
                        // version, for example DEFAULT rather than a child version; otherwise the
                        // outer catch reports the error and the edit session ends without saving.
                        var workspaceVersion = lrs.FeatureWorkspace as IVersionedWorkspace;
                        var workspaceAsVersion = workspaceVersion as IVersion;
                        if (workspaceVersion != null && workspaceAsVersion != null && workspaceAsVersion.VersionName != workspaceVersion.DefaultVersion.VersionName)
                            throw new Exception(Resources.SwitchToDefaultVersion);

                        var idx = 0;
                        // Counted first so the dialog title can read "event 2 of 5" over local
                        // FromToMeasure event tables across all networks.
                        var totalEventTableCount = 0;
                        lrs.Networks.ForEach(delegate(Network ns)
                                                        {
                                                            totalEventTableCount +=
                                                                ns.EventTables.Count(evt => evt.ReferenceOffsetType == EventReferenceOffsetType.FromToMeasure && evt.IsLocal);
                                                        });
                        foreach (var network in lrs.Networks)
                        {
                            foreach (
                                var eventTable in
                                    network.EventTables.Where(
                                        evt => evt.ReferenceOffsetType == EventReferenceOffsetType.FromToMeasure && evt.IsLocal))
                            {
                                idx++;
                                // Records whether the event table already had a feature class
                                // before this step, so a failure drops only feature classes this
                                // upgrade made.
                                var hadFeatureClass = !string.IsNullOrEmpty(eventTable.FeatureClassName);
                                Application.DoEvents();
                                try
                                {
                                    po.ProgressDialog.Title = string.Format(Resources.UpgradeEventCount, idx,
                                        totalEventTableCount);
                                    var tbl = lrs.FeatureWorkspace.OpenTable(lrs.UserSchemaPrefix +
                                                                             eventTable.TableName.GetLocalTableName());
                                    // When the call returns true, the resulting feature class name
                                    // is listed for removal should any later step fail.
                                    if (eventTable.CreateOrUpdateEventTableFC(lrs, network, ((IDataset)tbl).FullName, false, po, true))
                                        deleteDatasetNames.Add(eventTable.FeatureClassName);
                                }
                                catch (Exception innerEx)
                                {
                                    //we want to delete incomplete event tables that this upgrade created
                                    if (!hadFeatureClass)
                                    {
                                        deleteDatasetNames.Add(eventTable.FeatureClassName);
                                        // Clearing the name stops the event table from pointing at
                                        // a feature class that the finally block is about to drop.
                                        eventTable.FeatureClassName = string.Empty;
                                    }
                                    if (!(innerEx is OperationCanceledException))
                                        MessageBox.Show(innerEx.Message, Resources.CreateEventError, MessageBoxButtons.OK,
                                            MessageBoxIcon.Warning);
                                    succeeded = false;
                                    return;
                                }
                            }
                        }
                    }
                    // Repeats the version 3 procedure for the other local event tables, those
                    // whose offset type is not FromToMeasure, with its own count and the same
                    // clean-up rules.
                    if (schemaVersion < 4) // Before Schema Version 4 fix nullable event fields
                    {
                        var workspace = lrs.FeatureWorkspace as IVersionedWorkspace;
                        var asVersion = workspace as IVersion;
                        if (workspace != null && asVersion != null && asVersion.VersionName != workspace.DefaultVersion.VersionName)
                            throw new Exception(Resources.SwitchToDefaultVersion);

                        var idx = 0;
                        var totalEventTableCount = 0;
                        lrs.Networks.ForEach(delegate(Network ns)
                        {
                            totalEventTableCount +=
                                ns.EventTables.Count(evt => evt.ReferenceOffsetType != EventReferenceOffsetType.FromToMeasure && evt.IsLocal);
                        });
                        foreach (var network in lrs.Networks)
                        {
                            foreach (
                                var eventTable in
                                    network.EventTables.Where(
                                        evt => evt.ReferenceOffsetType != EventReferenceOffsetType.FromToMeasure && evt.IsLocal))
                            {
                                idx++;
                                var hadFeatureClass = !string.IsNullOrEmpty(eventTable.FeatureClassName);
                                Application.DoEvents();
                                try
                                {
                                    po.ProgressDialog.Title = string.Format(Resources.UpgradeEventCount, idx,
                                        totalEventTableCount);
                                    var tbl = lrs.FeatureWorkspace.OpenTable(lrs.UserSchemaPrefix +
                                                                             eventTable.TableName.GetLocalTableName());
                                    if (eventTable.CreateOrUpdateEventTableFC(lrs, network, ((IDataset)tbl).FullName, false, po, true))
                                        deleteDatasetNames.Add(eventTable.FeatureClassName);
                                }
                                catch (Exception innerEx)
                                {
                                    //we want to delete incomplete event tables that this upgrade created
                                    if (!hadFeatureClass)
                                    {
                                        deleteDatasetNames.Add(eventTable.FeatureClassName);
                                        eventTable.FeatureClassName = string.Empty;
                                    }
                                    if (!(innerEx is OperationCanceledException))
                                        MessageBox.Show(innerEx.Message, Resources.CreateEventError, MessageBoxButtons.OK,
                                            MessageBoxIcon.Warning);
                                    succeeded = false;
                                    return;
                                }
                            }
                        }
                    }

                    // Created whatever the starting version, because the version 5, 6 and 7 steps
                    // use it and the finally block may call DeleteReferentMethodDomain on it.
                    mDataset = new AdvancedLrsDataset((IFeatureWorkspace)lrs.FeatureWorkspace);
                    if (schemaVersion < 5) // Before Schema Version 5
                    {
                        mDataset.CreateLrsEditLogTable(string.Empty);
                        var evb = new EventBehaviorRepository(mDataset, lrs.UserSchemaPrefix);
                        var filter = new QueryFilterClass();
                        // Restricts the behavior query to rows of this LRS, comparing against the
                        // bracketed upper-case form of its LrsId.
                        filter.WhereClause = string.Format("LrsId='{0}'", lrs.LrsId.ToBracketedUpperCaseString());
                        var evbehs = new List<EventBehavior>(evb.GetMultipleAsList(filter));
                        evbehs.ForEach(delegate(EventBehavior beh)
                                // Snap behaviors of activities that do not support snapping are reset to default
                                {
                                    // For example, a Snap behavior on an activity other than
                                    // CreateRoute, ReassignRoute or RealignRoute becomes Default
                                    // and is saved at once through evb.Update.
                                    if (beh.BehaviorType == EventBehaviorType.Snap &&
                                        !_activitiesWithSnapBehavior.Contains(beh.ActivityType))
                                    {
                                        beh.BehaviorType = EventBehaviorType.Default;
                                        evb.Update(beh);

                                    }
                                });
                                
                    }
                    if (schemaVersion < 6) // Before Schema Version 6
                    {
                        // Saves the LRS record before the domain is created; the return value
                        // decides whether a failed upgrade later drops the domain.
                        lrsRepo.Update(lrs);
                        dropUID = mDataset.CreateReferentMethodDomain(true);
                    }

                    if (schemaVersion < 7) // Before Schema Version 7 add locks table and default version name
                    {
                        // The locks table is listed for removal only when this call reports that
                        // it was created.
                        if (mDataset.CreateLrsLockTable(string.Empty))
                            deleteDatasetNames.Add("Lrs_Locks");

                        var workspace = lrs.FeatureWorkspace as IVersionedWorkspace;
                        // Runs only for a versioned workspace whose LRS has no default version
                        // name yet; filling the name in is what makes the properties form open at
                        // the end.
                        if (workspace != null && lrs.DefaultVersionName.IsNullOrWhiteSpace())
                        {
                            // Update DefaultVersionName from FeatureWorkspace
                            lrs.DefaultVersionName = workspace.DefaultVersion.VersionName;
                            revertVersion = true;
                        }
                    }

                    // No step is tied to version 8; every network takes its from-date and to-date
                    // field names from the LRS route field names.
                    if (schemaVersion < 9) //Before Schema versin 9 add from and to date fields for route begin and route end events
                    {
                        foreach (var network in lrs.Networks)
                        {
                            network.FromDateFieldName = lrs.FieldNames.Route.FromDate;
                            network.ToDateFieldName = lrs.FieldNames.Route.ToDate;
                        }
                    }

                    if (schemaVersion < 10) //Before Schema version 10 add ToRouteID to EditLog
                    {
                        const string fieldName = "ToRouteId";
                        var editLogTable = lrs.FeatureWorkspace.OpenTable(lrs.UserSchemaPrefix + "Lrs_Edit_Log");
                        // The field is added only when it is missing, so running the step against
                        // an edit log that already has ToRouteId changes nothing.
                        if (editLogTable.FindField(fieldName) == -1)
                        {
                            // A nullable string field 255 characters long, so existing log rows
                            // stay valid with a null value.
                            IFieldEdit newFieldEdit = new FieldClass();
                            newFieldEdit.Name_2 = fieldName;
                            newFieldEdit.Type_2 = esriFieldType.esriFieldTypeString;
                            newFieldEdit.Length_2 = 255;
                            newFieldEdit.IsNullable_2 = true;
                            IField newField = newFieldEdit;
                            // The edit session is stopped around the schema change; succeeded is
                            // always true at this point, so the edits so far are saved, and a new
                            // session is started for the writes that follow.
                            we.StopEditOperation();
                            we.StopEditing(succeeded);
                            //Add field to table.
                            // Call the method that will add the field to the Lrs_Edit_Log Feature Class/Table.
                            GdbUtil.AddFieldToTable(editLogTable, ref newField);
                            we.StartEditing(true);
                            we.StartEditOperation();
                        }
                    }
                    // Written only after every step has run, so a failure part way through leaves
                    // the stored version unchanged.
                    lrs.SchemaVersion = "10";
                }
                else
                    return;

                // Saves the LRS record, with the new schema version and any default version name,
                // inside the edit session that the finally block commits.
                lrsRepo.Update(lrs);
            }
            catch (Exception ex)
            {
                // Stops editing with succeeded false, which discards the edits, then nulls the
                // wrapper so the finally block does not stop it a second time.
                succeeded = false;
                revertVersion = false;
                if (we != null)
                {
                    we.StopEditing(succeeded);
                    we = null;
                }
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
            }
            finally
            {
                // Reached after a normal finish or after a return inside a step; the edits are
                // saved only when succeeded is still true, and the catalog item is refreshed to
                // show the result.
                if (we != null)
                {
                    if (po != null)
                        po.StepProgressor.Message = Resources.CommittingEdits;
                    we.StopEditOperation();
                    we.StopEditing(succeeded);
                    selectedItem.Refresh();
                }
                // On failure, drops every dataset listed during the steps and the referent method
                // domain if this run created it.
                if (!succeeded)
                {
                    gdb.DeleteDatasets(deleteDatasetNames);

                    if (dropUID && mDataset != null)
                        mDataset.DeleteReferentMethodDomain();
                }

                if (po != null && po.ProgressDialog != null)
                    po.ProgressDialog.HideDialog();
            }

            // Runs after the finally block, so the edit session is already closed when the form
            // opens over the main window of the current process.
            if (revertVersion && lrs != null)
            {
                var lrsProps = new LrsPropertiesForm2 { ActiveTab = LrsPropertiesForm2.LrsPropertiesTab.ConflictPrevention, LrsWorkspace = lrs.FeatureWorkspace, LRS = lrs };
                var xwindow = new Win32WindowWrapper(Process.GetCurrentProcess().MainWindowHandle);
                lrsProps.ShowDialog(xwindow);
            }
        }

        #endregion
    }
}

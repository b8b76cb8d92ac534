/*
 * Saves a new network described by NetworkPropertiesModel into the LRS, and checks an existing
 * network feature class against its centerline sequences. CreateNewNetwork does its work inside an
 * optional edit operation, in this order: it aligns the route id field, registers the name in the
 * dLRSNetworks domain, adds the network to the LRS, builds its feature class under a progress
 * dialog, persists the LRS, and adds the feature class name to the dReferentMethod domain.
 * AstrayRouteExists compares the route ids of the network feature class with the centerline
 * sequence rows in batches of 1000. StopEditing closes the operation and the session on the
 * WorkspaceEditing given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    /// <summary>
    /// Handles creation of a new network from properties defined in NetworkPropertiesModel class
    /// Is used in NetworkPropertiesForm
    /// </summary>
    internal class NetworkPropertiesController
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// May be null, and then CreateNewNetwork runs without an edit operation; StopEditing uses
        /// it without a null check.
        /// </summary>
        private readonly WorkspaceEditing _workspaceEditing;

        /// <summary>
        /// Gets and sets the model.
        /// </summary>
        /// <value>The model.</value>
        internal NetworkPropertiesModel Model { get; set; }

        /// <summary>
        /// Prevents a default instance of the NetworkPropertiesController class from being created.
        /// </summary>
        private NetworkPropertiesController()
        { }

        /// <summary>
        /// Initializes a new instance of the NetworkPropertiesController class.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="workspaceEditing"></param>
        internal NetworkPropertiesController(NetworkPropertiesModel model, WorkspaceEditing workspaceEditing)
        {
            Model = model;
            _workspaceEditing = workspaceEditing;
        }

        /// <summary>
        /// Creates the new network.
        /// </summary>
        internal void CreateNewNetwork()
        {
            try
            {
                // Only a new network is handled; for an existing network the method does nothing.
                if (Model.IsNewNetwork)
                {
                    if (_workspaceEditing != null)
                        _workspaceEditing.StartEditOperation();

                    //correct network field properties
                    if (Model.ResultedNetwork.RouteFieldNames.Count == 1 &&
                        Model.ResultedNetwork.PersistedFeatureClassRouteIdFieldName != Model.ResultedNetwork.RouteFieldNames[0].Name)
                    {
                        // With exactly one route field, the persisted route id field is forced to
                        // that field's name, so the feature class is built with the same column
                        // the model lists.
                        Model.ResultedNetwork.PersistedFeatureClassRouteIdFieldName = Model.ResultedNetwork.RouteFieldNames[0].Name;
                    }

                    //update domain dLRSNetworks with network name
                    try
                    {
                        var domManager = new DomainManager(Model.LRS.FeatureWorkspace as IWorkspaceDomains);
                        // The network id is used as the coded value, cast to short; in the default
                        // unchecked context, ids above 32767 wrap to 16 bits.
                        domManager.UpdateCodedValue("dLRSNetworks", (short)Model.ResultedNetwork.NetworkId, Model.ResultedNetwork.Name);
                    }
                    catch (System.Runtime.InteropServices.COMException comEx)
                    {
                        // A COM failure here stops creation before the network is added to
                        // Model.LRS.Networks or its feature class is built.
                        MessageBoxHelper.ShowErrorMesssageBox(Logger, comEx, String.Format(Properties.Resources.CannotAddNetworkNameToDomain, "dLRSNetworks"), null);
                        return;
                    }

                    // The network is added before the feature class is built and the repository is
                    // updated, so both steps see it; the new list count is also passed to the
                    // progress dialog.
                    Model.LRS.Networks.Add(Model.ResultedNetwork);
                    // The main window handle of the current process is passed to the progress
                    // dialog as an Int32.
                    var intPtr = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;

                    ProgressDialogObjects po = new ProgressDialogObjects(Properties.Resources.CreatingNetworkFeatureClass, "", Model.LRS.Networks.Count,
                                                                         true, intPtr.ToInt32(), esriProgressAnimationTypes.esriProgressShuffle);

                    try
                    {
                        NetworkFeatureClassController.CreateNetworkFC(Model.LRS, Model.ResultedNetwork, Model.ToleranceProperties, po);
                    }
                    finally
                    {
                        // Hiding the dialog in finally closes it even when CreateNetworkFC throws;
                        // the exception then reaches the outer catch, which aborts the edit
                        // operation.
                        if (po.ProgressDialog != null)
                        {
                            po.ProgressDialog.HideDialog();
                        }
                    }

                    //update network properties in a database
                    var repUpdater = new LrsRepository(Model.LRS.FeatureWorkspace, Model.LRS.UserSchemaPrefix);
                    // Writes the whole LRS, including the network just added, to the database.
                    repUpdater.Update(Model.LRS);

                    try
                    {
                        var domainManager = new DomainManager(Model.LRS.FeatureWorkspace);
                        short value;
                        // IsNameExists reports whether the feature class name already has a code;
                        // if it does, no new code is added.
                        if (Model.ResultedNetwork.PersistedFeatureClassName != null && !domainManager.IsNameExists("dReferentMethod", Model.ResultedNetwork.PersistedFeatureClassName, out value))
                        {
                            // New codes are never below 11: if the largest existing code is 7, the
                            // value becomes 10 and then 11; if it is 15, the new code is 16.
                            value = Math.Max((short)10, domainManager.GetMaxCodedValue("dReferentMethod"));
                            value++;
                            domainManager.AddCodedValue("dReferentMethod", value, Model.ResultedNetwork.PersistedFeatureClassName);
                        }
                    }
                    catch (System.Runtime.InteropServices.COMException comEx)
                    {
                        // Unlike the first domain step, this failure is shown with a plain
                        // MessageBox and logged separately, and the network and its feature class
                        // stay created.
                        MessageBox.Show(String.Format(Properties.Resources.CannotAddNetworkFeatureClassNameToDomain, "dReferentMethod")
                                      , Properties.Resources.NetworkCreationError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        if (Logger != null && comEx != null)
                        {
                            Logger.ErrorException(comEx.Message, comEx);
                        }
                        return;
                    }
                    // The edit operation is stopped here only when every step above has succeeded.
                    if (_workspaceEditing != null)
                        _workspaceEditing.StopEditOperation();
                }
            }
            catch (Exception ex)
            {
                // Any other exception aborts the edit operation so that the edits made within it
                // are discarded.
                if (_workspaceEditing != null)
                {
                    _workspaceEditing.AbortEditOperation();
                }
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex, Properties.Resources.NetworkCreationError, null);
            }
        }

        /// <summary>
        /// Returns true when some route id in the network feature class has no centerline sequence
        /// for this network, and also when the check throws. Returns false when there is nothing to
        /// check.
        /// </summary>
        internal bool AstrayRouteExists()
        {
            try
            {
                if (Model == null || Model.LRS == null || Model.ResultedNetwork == null)
                {
                    return false;
                }
                // Largest number of route ids placed in one IN list per query.
                const int permitted = 1000;
                bool featureClassExists = false;
                if (!String.IsNullOrEmpty(Model.ResultedNetwork.PersistedFeatureClassName))
                {
                    var workspace = Model.LRS.FeatureWorkspace as IWorkspace2;
                    if (workspace != null)
                    {
                        // The persisted name counts as present if it exists as either a table or a
                        // feature class.
                        if (workspace.NameExists[esriDatasetType.esriDTTable, Model.ResultedNetwork.PersistedFeatureClassName]
                            || workspace.NameExists[esriDatasetType.esriDTFeatureClass, Model.ResultedNetwork.PersistedFeatureClassName])
                        {
                            featureClassExists = true;
                        }
                    }
                }
                if (!featureClassExists)
                {
                    return false; //No table to do a check
                }
                IFeatureClass lineFC = DynamicFeatureClass.GetNetworkFeatureClass(Model.LRS, Model.ResultedNetwork, null);
                if (lineFC == null || lineFC.FeatureCount(null) == 0)
                {
                    return false; //No segments - no check possible
                }
                int index = lineFC.FindField(Model.ResultedNetwork.PersistedFeatureClassRouteIdFieldName);
                if (index < 0)
                {
                    return false; //Route ID not found - no check possible
                }

                using (var releaser = new ComReleaser())
                {
                    //Retrieve all unique RouteIds
                    IFeatureCursor cursor = lineFC.Search(null, true);
                    // The recycling cursor and every query filter are released by the ComReleaser
                    // when the using block ends.
                    releaser.ManageLifetime(cursor);
                    IFeature lineFeature;
                    List<string> uniqueRouteIds = new List<string>();
                    while ((lineFeature = cursor.NextFeature()) != null)
                    {
                        uniqueRouteIds.Add(lineFeature.Value[index].ToNullableString());
                    }
                    // Duplicates are removed so that each route id is counted once when compared
                    // with the query result.
                    uniqueRouteIds = uniqueRouteIds.Distinct().ToList();

                    // Number of passes, rounded up: 2500 ids give 2500 / 1000 = 2, plus 1 for the
                    // remaining 500, so 3 passes.
                    int total = uniqueRouteIds.Count / permitted;
                    if (uniqueRouteIds.Count % permitted != 0)
                    {
                        total++;//add pass for ending
                    }
                    for (int pass = 0; pass < total; pass++)
                    {
                        //For each piece of Seg RouteIds check Cl Seg RouteIds
                        var filter = new QueryFilterClass();
                        releaser.ManageLifetime(filter);
                        int count = 0;
                        // Visits the slice from pass*1000 up to the smaller of (pass+1)*1000 and
                        // the list count.
                        for (int i = pass * permitted; i < uniqueRouteIds.Count && i < (pass + 1) * permitted; i++)
                        {
                            // Ids are escaped and quoted, then joined with commas. The last id of
                            // the slice closes the list, so ids A, B, C build "'A',", then
                            // "'A','B',", then "RouteId IN ('A','B','C')", using the configured
                            // column name.
                            if (i == uniqueRouteIds.Count - 1 || i == (pass + 1) * permitted - 1)
                            {
                                filter.WhereClause = Model.LRS.FieldNames.CenterlineSequence.RouteId + " IN (" +
                                                   filter.WhereClause + uniqueRouteIds[i].EscapeSingleQuotes().Enquote() + ")";
                            }
                            else
                            {
                                filter.WhereClause += uniqueRouteIds[i].EscapeSingleQuotes().Enquote() + ",";
                            }
                            count++;
                        }
                        // The clause is limited to the network, for example "NetworkId=5 AND
                        // RouteId IN (...)".
                        filter.WhereClause = Model.LRS.FieldNames.CenterlineSequence.NetworkId + "=" + Model.ResultedNetwork.NetworkId +
                                             " AND " + filter.WhereClause;
                        var centerlineSequenceRepository = new CenterlineSequenceRepository(Model.LRS, false);
                        List<CenterlineSequence> sequencesWithoutRoute = centerlineSequenceRepository.GetMultipleAsList(filter, false, null);
                        // count is the number of distinct ids in this batch. If fewer distinct
                        // route ids come back, at least one of them has no sequence for this
                        // network, so the check warns and stops at the first such batch.
                        if (sequencesWithoutRoute.Select(seq => seq.RouteId).Distinct().ToList().Count != count)
                        {
                            MessageBox.Show(Properties.Resources.NoCenterlineSequenceToRoutes, Properties.Resources.NetworkCreationError, 
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception exc)
            {
                MessageBoxHelper.ShowErrorMesssageBox(Logger, exc, Properties.Resources.NetworkCreationError, null);
                // Returning true on error makes the caller treat a failed check like a found
                // mismatch.
                return true;
            }
        }

        /// <summary>
        /// Stops the current edit operation first, then ends the edit session, saving unless
        /// saveEdits is false.
        /// </summary>
        internal void StopEditing(bool saveEdits = true)
        {
            _workspaceEditing.StopEditOperation();
            _workspaceEditing.StopEditing(saveEdits);
        }
    }
}

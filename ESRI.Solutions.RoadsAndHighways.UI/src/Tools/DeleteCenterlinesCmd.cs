/*
 * Deletes the selected features in each visible LRS centerline layer in ArcMap, splitting them
 * into two groups. Rows with no roadway id, or whose roadway id has no centerline sequence with a
 * route id, are deleted directly by deleteCenterlines inside one editor operation. Rows whose
 * roadway ids do have such sequences are passed, per LRS, to a conflicts dialog. OnClick runs the
 * whole flow while the centerline and editor event listeners are paused. deleteCenterlines uses
 * the editor captured by the Enabled getter, so Enabled must have been read before a click.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.Forms;
using ESRI.Solutions.RoadsAndHighways.UI.Listeners;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;

namespace ESRI.Solutions.RoadsAndHighways.UI.Tools
{
    /// <summary>
    /// The fixed GUID and ProgId are the COM identity under which ArcMap finds this command, and
    /// the registration methods below build the registry key from this GUID.
    /// </summary>
    [Guid("2874EB77-8162-4FFC-BD41-8DF150F75452")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.RoadsAndHighways.UI.Tools.DeleteCenterlinesCmd")]
    [ComVisible(true)]
    public sealed class DeleteCenterlinesCmd : BaseCommand
    {
        #region COM Registration Function(s)
        /// <summary>
        /// COM registration of the assembly calls this, which adds the command to the ArcMap
        /// command category.
        /// </summary>
        [ComRegisterFunction]
        [ComVisible(false)]
        static void RegisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support.
            ArcGISCategoryRegistration(registerType);
        }

        [ComUnregisterFunction]
        [ComVisible(false)]
        static void UnregisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support.
            ArcGISCategoryUnregistration(registerType);
        }

        #region ArcGIS Component Category Registrar Generated Methods
        /// <summary>
        /// The doubled braces in the format string produce literal braces, so the key reads
        /// HKEY_CLASSES_ROOT\CLSID\{guid} for this type's GUID.
        /// </summary>
        private static void ArcGISCategoryRegistration(Type registerType)
        {
            MxCommands.Register(string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID));
        }

        /// <summary>
        /// Removes the same registry key that ArcGISCategoryRegistration added.
        /// </summary>
        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            MxCommands.Unregister(string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID));
        }

        #endregion
        #endregion

        #region Private Fields
        /// <summary>
        /// Set from the hook in OnCreate, and null when the host is not an IApplication.
        /// </summary>
        private IApplication _application;
        /// <summary>
        /// Backing cache for HighwaysToolsExtension.
        /// </summary>
        private IHighwaysToolsShared _highwayToolsExtension;
        /// <summary>
        /// Batch size for both the roadway id IN query and the OID delete query, so no where clause
        /// lists more than 500 values.
        /// </summary>
        private const int _numItemsPerLoop = 500;
        /// <summary>
        /// Assigned only in the Enabled getter, never in OnCreate, and deleteCenterlines uses it
        /// directly.
        /// </summary>
        private IEditor2 _editor;
        #endregion

        #region Private Properties
        private IHighwaysToolsShared HighwaysToolsExtension
        {
            get
            {
                // Looked up on first use and cached, but a null result is not cached, so the
                // lookup is tried again on the next access.
                if (_highwayToolsExtension == null)
                {
                    _highwayToolsExtension = _application.GetHighwaysToolsSharedExt();
                }
                return _highwayToolsExtension;
            }
        }
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public DeleteCenterlinesCmd()
        {
            m_category = "Roads and Highways";
            m_caption = Properties.Resources.DeleteCenterlines;
            m_message = Properties.Resources.DeleteCenterlinesMessage;
            m_toolTip = Properties.Resources.DeleteCenterlines;
            // Unique command name, kept fixed while the caption and tooltip come from resources.
            m_name = "Roads and HighwaysDeleteCenterlinesTool";
            m_bitmap = Properties.Resources.DeleteCenterlines16;
        }

        #region Overridden Class Methods
        public override bool Enabled
        {
            get
            {
                // Refreshed each time the framework polls Enabled, so _editor follows the current
                // editor by the time OnClick runs.
                _editor = _application.GetEditor();
                return CommandUtils.CanEnableCenterlineEditingTool(_application, HighwaysToolsExtension);
            }
        }

        /// <summary>
        /// Occurs when this command is created.
        /// </summary>
        /// <param name="hook">Instance of the application.</param>
        public override void OnCreate(object hook)
        {
            _application = hook as IApplication;
            // The command is disabled in any host other than ArcMap.
            m_enabled = hook is IMxApplication;
        }
        #endregion

        public override void OnClick()
        {
            if (HighwaysToolsExtension == null)
            {
                return;
            }

            // The previous values are saved so the finally block can restore them instead of
            // forcing false, which keeps any outer pause in effect. While paused, the listeners do
            // not react to the deletions made here.
            var pauseValue = CenterlineEditListener.PauseListening;
            var mxEditorPauseValue = MxEditorEventsHandler.PauseListening;
            CenterlineEditListener.PauseListening = true;
            MxEditorEventsHandler.PauseListening = true;
            try
            {
                var lfLayers = getCenterlineFeatureLayers();
                // If no visible centerline layer with an LRS exists, the command shows a message
                // and ends.
                if (lfLayers.IsEmpty() || lfLayers.Any(obj => !obj.FeatureLayer.Visible))
                {
                    MessageBox.Show(Properties.Resources.CenterlineDeletionTool_CenterlineLayerNotVisibleError, "Roads and Highways",
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
                using (var comLifetimeManager = new ComReleaser())
                {
                    // All three maps are keyed by LRS: routed sequences found, OIDs to delete
                    // directly, and OID-to-roadway-id tables.
                    var centerlineSequences = new Dictionary<Lrs, List<CenterlineSequence>>();
                    var nonLrsCenterlineOidsToDelete = new Dictionary<Lrs, HashSet<int>>();
                    var cLineOIDsToDelete = new Dictionary<Lrs, Hashtable>();
                    foreach (var lfLayer in lfLayers)
                    {
                        // Only selected features are considered, and a layer with nothing selected
                        // is skipped.
                        var selSet = ((IFeatureSelection)lfLayer.FeatureLayer).SelectionSet;
                        if (selSet.Count == 0)
                            continue;
                        var roadwayIdColIndex = lfLayer.FeatureLayer.FeatureClass.Fields.FieldIndex(lfLayer.Lrs.FieldNames.Centerline.RoadwayId);
                        // A layer whose feature class lacks the roadway id field is skipped.
                        if (roadwayIdColIndex < 0)
                            continue;
                        var qf = new QueryFilter();
                        // Only the roadway id and OID are fetched. The cursor is recycling, so
                        // each row's values are read before the next call to NextRow.
                        qf.SubFields = lfLayer.Lrs.FieldNames.Centerline.RoadwayId + "," + lfLayer.FeatureLayer.FeatureClass.OIDFieldName;
                        ICursor cursor;
                        selSet.Search(qf, true, out cursor);
                        comLifetimeManager.ManageLifetime(qf);
                        comLifetimeManager.ManageLifetime(cursor);
                        IRow row;
                        while ((row = cursor.NextRow()) != null)
                        {
                            var roadwayId = row.Value[roadwayIdColIndex].ToNullableGuid();
                            // A row whose roadway id gives no Guid is tied to no route, so it goes
                            // straight into the direct-delete set for its LRS.
                            if (!roadwayId.HasValue)
                            {
                                HashSet<int> nonLrsCenterlineOids;
                                if (!nonLrsCenterlineOidsToDelete.TryGetValue(lfLayer.Lrs, out nonLrsCenterlineOids))
                                    nonLrsCenterlineOids = new HashSet<int>();
                                nonLrsCenterlineOids.Add(row.OID);
                                nonLrsCenterlineOidsToDelete[lfLayer.Lrs] = nonLrsCenterlineOids;
                                continue;
                            }
                            Hashtable oidsToDelete;
                            if (!cLineOIDsToDelete.TryGetValue(lfLayer.Lrs, out oidsToDelete))
                                oidsToDelete = new Hashtable();
                            // Keyed by OID, so each feature appears once. Several OIDs may share
                            // one roadway id, so Values can repeat a Guid.
                            oidsToDelete[row.OID] = roadwayId.Value;
                            cLineOIDsToDelete[lfLayer.Lrs] = oidsToDelete;
                        }
                    }

                    // Neither map has entries when the layers had no selected rows with a readable
                    // roadway id.
                    if (cLineOIDsToDelete.IsEmpty() && nonLrsCenterlineOidsToDelete.IsEmpty())
                    {
                        MessageBox.Show(Properties.Resources.SelectCenterlinesToDelete, "Roads and Highways",
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                    }

                    foreach (var keyValuePair in cLineOIDsToDelete)
                    {
                        var lrs = keyValuePair.Key;
                        var roadwayIdsHashTable = keyValuePair.Value;
                        if (roadwayIdsHashTable == null || roadwayIdsHashTable.Count == 0)
                            continue;
                        // For example, 1,201 roadway ids give Math.Ceiling(1201 / 500.0) = 3
                        // batches of 500, 500 and 201.
                        var iterationCount = (int)Math.Ceiling(roadwayIdsHashTable.Count / (double)_numItemsPerLoop);
                        var roadwayids = roadwayIdsHashTable.Values.Cast<Guid>().ToList();
                        for (int i = 0; i < iterationCount; i++)
                        {
                            List<Guid> roadwayIds = roadwayids.Skip(i * _numItemsPerLoop).Take(_numItemsPerLoop).ToList();

                            var oidQueryFilter = new QueryFilter();
                            comLifetimeManager.ManageLifetime(oidQueryFilter);

                            // Builds a roadway id IN clause for the current batch only.
                            oidQueryFilter.WhereClause = lrs.FieldNames.Centerline.RoadwayId + " in (" + roadwayIds.AsCommaSeparatedString(0, roadwayIds.Count) + ")";
                            var repository = new CenterlineSequenceRepository(lrs);
                            var centerlineSequenceList = repository.GetMultipleAsList(oidQueryFilter, false);
                            // Sequences without a route id are dropped, so their roadway ids are
                            // treated as unrouted below.
                            centerlineSequenceList.RemoveAll(clSeq => string.IsNullOrWhiteSpace(clSeq.RouteId));
                            // The first batch creates the list for this LRS, and later batches
                            // append to it.
                            if (!centerlineSequences.ContainsKey(lrs))
                            {
                                centerlineSequences[lrs] = centerlineSequenceList;
                            }
                            else
                            {
                                centerlineSequences[lrs].AddRange(centerlineSequenceList);
                            }
                            roadwayIds.Clear();
                        }

                        if (centerlineSequences.ContainsKey(lrs))
                        {
                            // Every roadway id left with no routed sequence has all of its OIDs
                            // moved into the direct-delete set. For example, if OIDs 7 and 9 both
                            // map to roadway G and G has no routed sequence, both join that LRS's
                            // set.
                            foreach (var roadwayId in roadwayids.Where(obj => !centerlineSequences[lrs].Exists(clSeq => clSeq.RoadwayId == obj)).ToList())
                            {
                                var roadwayOids = roadwayIdsHashTable.Keys.OfType<int>().Where(p => ((Guid)roadwayIdsHashTable[p]) == roadwayId);
                                HashSet<int> allRoadwaysOids;
                                if (!nonLrsCenterlineOidsToDelete.TryGetValue(lrs, out allRoadwaysOids))
                                    allRoadwaysOids = new HashSet<int>();
                                allRoadwaysOids.UnionWith(roadwayOids);
                                nonLrsCenterlineOidsToDelete[lrs] = allRoadwaysOids;
                            }
                        }
                    }
                    // Direct deletes run before any dialog opens, as a single undoable edit
                    // operation.
                    deleteCenterlines(nonLrsCenterlineOidsToDelete);
                    if (centerlineSequences.Count > 0)
                    {
                        foreach (var keyValuePair in centerlineSequences)
                        {
                            if (!keyValuePair.Value.IsEmpty())
                            {
                                // One modal conflicts dialog opens per LRS with routed sequences,
                                // shown one after another.
                                var deleteCenterlineConflictsForm = new DeleteCenterlineConflictsForm(_application, keyValuePair.Key, keyValuePair.Value, Properties.Resources.CustomDelete);
                                deleteCenterlineConflictsForm.ShowDialog();
                            }
                        }
                    }
                    // Redraws the map and notifies each layer that its selection may have changed
                    // now that features are gone.
                    var activeView = ((IMxDocument)_application.Document).ActiveView;
                    activeView.Refresh();
                    foreach (var lfLayer in lfLayers)
                    {
                        var featSel = (IFeatureSelection)lfLayer.FeatureLayer;
                        featSel.SelectionChanged();
                    }
                }
            }
            finally
            {
                // Restores the saved pause flags even when an exception or early return leaves the
                // try block.
                CenterlineEditListener.PauseListening = pauseValue;
                MxEditorEventsHandler.PauseListening = mxEditorPauseValue;
            }
        }

        /// <summary>
        /// Deletes the given OIDs from each LRS's centerline feature class in batches of
        /// _numItemsPerLoop, all inside one editor operation, so a single undo reverts every batch
        /// for every LRS.
        /// </summary>
        private void deleteCenterlines(Dictionary<Lrs, HashSet<int>> oidsToDelete)
        {
            using (var comLifetimeManager = new ComReleaser())
            {
                _editor.StartOperation();
                try
                {
                    foreach (var singleoidsToDelete in oidsToDelete)
                    {
                        var lrs = singleoidsToDelete.Key;
                        var features = singleoidsToDelete.Value;

                        // An LRS whose set is null or empty is skipped without touching its
                        // feature class.
                        if (features == null || features.Count == 0)
                            continue;
                        var iterationCount = (int)Math.Ceiling(features.Count / (double)_numItemsPerLoop);
                        for (int i = 0; i < iterationCount; i++)
                        {
                            var objIds = features.Skip(i * _numItemsPerLoop).
                                                  Take(_numItemsPerLoop).ToList();

                            var oidQueryFilter = new QueryFilter();
                            comLifetimeManager.ManageLifetime(oidQueryFilter);

                            // Targets the LRS's centerline feature class, not the layer, and
                            // DeleteSearchedRows then removes every row matching this batch's OID
                            // list.
                            oidQueryFilter.WhereClause = lrs.CenterlineFeatureClass.OIDFieldName + " in (" + objIds.ToList().AsCommaSeparatedString(isStringType: false) + ")";

                            ((ITable)lrs.CenterlineFeatureClass).DeleteSearchedRows(oidQueryFilter);
                            objIds.Clear();
                        }
                    }
                }
                catch
                {
                    // A delete that throws (a locked row, say) takes the whole operation back.
                    _editor.AbortOperation();
                    // The original exception reaches the caller, and StopOperation is never called
                    // for the aborted operation.
                    throw;
                }
                // Reached only after every batch succeeds, and the resource caption names the undo
                // entry.
                _editor.StopOperation(Properties.Resources.DeleteCenterlines);
            }
        }

        private List<LrsFeatureLayer> getCenterlineFeatureLayers()
        {
            // Keeps only visible layers of the centerline entity type that have an LRS, and
            // returns an empty list when none match.
            return _application.GetRoadsAndHighwaysExtension().MxDocumentEventsHandler.LrsLayers
                               .Where(cel => cel.EntityType == LrsEntityType.Centerline && cel.Lrs != null && cel.FeatureLayer.Visible).ToList();
        }
    }
}

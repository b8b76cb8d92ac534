/*
 * Finds stretches where road centerlines overlap one another, replaces each shared stretch with
 * one new centerline, and points the route sequences of the old centerlines at it.
 * ExtractCommonCenterlines runs a fixed pipeline inside one edit session: self-intersect the
 * centerline class into a scratch feature class, tag identical overlap shapes with a common GUID,
 * restore roundabout geometry, trim the shared parts off the old centerlines, insert the shared
 * parts as new centerlines with copied sequences, delete sequences of centerlines that vanished,
 * and then handle self-closing loop routes. The stages share the scratch feature class and the
 * _roundabouts and _deletedCenterlineGUIDs fields, so they must run in that order. A stage that
 * returns false ends the pipeline, and the edits are then discarded.
 */
using System.Linq;
using ESRI.ArcGIS.AnalysisTools;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Windows.Forms;
    using ESRI.ArcGIS.Geodatabase;
    using ESRI.ArcGIS.Geometry;
    using ESRI.ArcGIS.Geoprocessor;
    using ESRI.Solutions.AdvancedLRS.Core;
    using ESRI.Solutions.AdvancedLRS.Core.DAL;
    using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
    using ESRI.Solutions.AdvancedLRS.Core.Utils;
    using ESRI.Solutions.AdvancedLRS.UI.Utils;
    using Geoprocessing = ESRI.ArcGIS.Geoprocessor;

    /// <summary>
    /// Encapsulates the logic for extracting common centerlines and updating LRS accordingly.
    /// </summary>
    public class CenterlineDuplicationController
    {
        #region Public members

        /// <summary>
        /// Gets error message.
        /// </summary>
        public string ErrorMsg { get { return this._errorMsg; } }

        #endregion

        #region Ctor

        /// <summary>
        /// Keeps the LRS whose centerline feature class, centerline sequence table, field names and
        /// networks the stages read and edit; the argument is stored as given.
        /// </summary>
        public CenterlineDuplicationController(Lrs lrs) { this._lrs = lrs; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Extracts common centerlines.
        /// </summary>
        /// <returns></returns>
        public bool ExtractCommonCenterlines()
        {
            // Cleared first so a message left by an earlier run is not reported for this one; the
            // stages set it only when they catch an exception.
            this._errorMsg = string.Empty;
            System.DateTime t1 = System.DateTime.Now;
            TimeSpan timeElapsed = TimeSpan.Zero;

            // The edit session is not started yet. The geoprocessing on the scratch workspace runs
            // first, and saveEdits decides in the finally block whether the edit operation is
            // stopped and saved or aborted.
            var workspaceEdit = new WorkspaceEditing(this._lrs.FeatureWorkspace as IWorkspaceEdit2);
            var saveEdits = false;
            try
            {
                var hWnd = new Win32WindowWrapper(Process.GetCurrentProcess().MainWindowHandle);
                // The dialog has NumberOfProgressSteps (800) positions. Each stage owns a band of
                // 100 that starts at its step constant, and UpdateProgress adds a 0–100 percent
                // value inside that band. Its TrackCancel is the object that every stage polls to
                // see whether the user cancelled.
                this._pdo = new ProgressDialogObjects(Properties.Resources.Processing, Properties.Resources.Executing, NumberOfProgressSteps, true, hWnd.Handle.ToInt32(), esriProgressAnimationTypes.esriProgressSpiral);
                this._pdo.ProgressDialog.Description = "";

                // The scratch workspace holds the Intersect output, which is never written to the
                // LRS geodatabase. If it cannot be created, the run stops here with an error
                // message.
                IWorkspace scratchWorkspace = GenericUtils.CreateScratchWorkspace();
                if (scratchWorkspace == null)
                {
                    this._errorMsg = Properties.Resources.UnableToCreateScratchWorkspace;
                    return false;
                }

                string fileName = "CommonCL_Intersect";
                // The same fileName is used below to reopen the output as a feature class, so the
                // path and the name must stay in step.
                string intersectTablePath = scratchWorkspace.PathName + "\\" + fileName;

                // init support structures
                this._deletedCenterlineGUIDs = new List<Guid>();
                // Reset on every run. _roundabouts maps the OID of an intersect row to the roadway
                // GUID of its source centerline, and _deletedCenterlineGUIDs collects roadway
                // GUIDs of centerlines removed during trimming.
                this._roundabouts = new Dictionary<int, Guid>();
                // employ 'Intersect' gp tool
                if (!this.ExecuteIntersectGPTool(intersectTablePath))
                {
                    // On cancellation the intersect step returns false without setting ErrorMsg;
                    // only an exception sets a message.
                    return false;
                }

                IFeatureClass intersectFC = ((IFeatureWorkspace) scratchWorkspace).OpenFeatureClass(fileName);
                // An empty Intersect output means no two centerlines overlap. The method reports
                // success without editing anything and without starting the edit session.
                if (intersectFC.FeatureCount(null) == 0)
                {
                    Logger.Debug("ExtractCommonCenterlines(): no common centerlines found");
                    return true; // no common centerlines found
                }

                // Everything below, including the centerline and sequence edits, belongs to one
                // edit operation, so the finally block can keep or discard it as a unit.
                workspaceEdit.StartEditing(false);
                workspaceEdit.StartEditOperation();

                // go to work :)
                this._pdo.StepProgressor.Message = Properties.Resources.ExtractingCommonCenterlines;
                // The position is moved to the start of the band before the stage runs, so the bar
                // jumps forward even if the stage has nothing to process.
                this._pdo.StepProgressor.Position = ExtractingCommonCenterlinesStep;
                // Must come before the roundabout stage because it fills _roundabouts. Must also
                // come before CopySplitCenterlines because it writes the NewRoadwayIdGuid values
                // that drive the grouping there.
                if (!this.PopulateNewRoadwayGUIDs(intersectFC, ExtractingCommonCenterlinesStep))
                {
                    return false;
                }

                this._pdo.StepProgressor.Message = Properties.Resources.ProcessingRoundabouts;
                this._pdo.StepProgressor.Position = ProcessingRoundaboutsStep;
                // Rewrites the shapes of roundabout rows in the intersect class before the next
                // two stages read those shapes.
                if (!this.FixRoundaboutShapes(intersectFC, ProcessingRoundaboutsStep))
                {
                    return false;
                }

                this._pdo.StepProgressor.Message = Properties.Resources.UpdatingCenterline;
                this._pdo.StepProgressor.Position = UpdatingOriginalCenterlinesStep;
                // Removes the shared portions from the existing centerlines and records the
                // roadway GUIDs of centerlines that are left with nothing.
                if (!this.UpdateOriginalCenterlines(intersectFC, UpdatingOriginalCenterlinesStep))
                {
                    return false;
                }

                this._pdo.StepProgressor.Message = Properties.Resources.UpdatingCenterlineSequence;
                this._pdo.StepProgressor.Position = CopyingSplitCenterlinesStep;
                // Inserts each shared portion once as a new centerline and copies the route
                // sequences of every overlapping centerline onto it.
                if (!this.CopySplitCenterlines(intersectFC, CopyingSplitCenterlinesStep))
                {
                    return false;
                }

                this._pdo.StepProgressor.Message = Properties.Resources.UpdatingRouteTable;
                this._pdo.StepProgressor.Position = DeletingUnusedCenterlineSequenceStep;
                // Consumes _deletedCenterlineGUIDs, which is filled only by the previous trimming
                // stage.
                if (!this.DeleteUnusedCenterlineSequences(DeletingUnusedCenterlineSequenceStep))
                {
                    return false;
                }

                this._pdo.StepProgressor.Message = Properties.Resources.ProcessingSelfClosingLoops;
                this._pdo.StepProgressor.Position = FixingSelfClosingLoopsStep;
                // Runs last because it examines routes and centerlines as they stand after all
                // earlier edits.
                if (!this.FixSelfclosingLoops(FixingSelfClosingLoopsStep))
                {
                    return false;
                }

                timeElapsed = System.DateTime.Now - t1;
                Logger.Debug("ExtractCommonCenterlines(): Time Elapsed: " + timeElapsed.Hours.ToString("00") + ":" + timeElapsed.Minutes.ToString("00") + ":" + timeElapsed.Seconds.ToString("00"));
                // This is the only place saveEdits becomes true, so any early return or exception
                // leads to an abort in the finally block.
                saveEdits = true;
                return true;
            }
            catch (Exception ex)
            {
                Logger.InfoException("ExtractCommonCenterlines() failed: " + ex.Message, ex);
                this._errorMsg = string.Format(Properties.Resources.ExtractCommonCenterlinesError, ex.Message);
                return false;
            } finally
            {              
                this._pdo.StepProgressor.Message = Properties.Resources.FinalizingTransaction;
                this._pdo.StepProgressor.Position = FinalizingTransactionStep;

                // The edit operation is closed one way or the other before the session is stopped,
                // because StopEditing expects no open operation.
                if (saveEdits)
                {
                    workspaceEdit.StopEditOperation();
                }
                else
                {
                    workspaceEdit.AbortEditOperation();
                }
                System.DateTime t2 = System.DateTime.Now;
                // StopEditing(true) persists all stage edits and StopEditing(false) discards them.
                // It is timed separately because writing the edits can take noticeable time.
                workspaceEdit.StopEditing(saveEdits);
                timeElapsed = System.DateTime.Now - t2;
                Logger.Debug("workspaceEdit.StopEditing(saveEdits) Time Elapsed: " + timeElapsed.Hours.ToString("00") + ":" + timeElapsed.Minutes.ToString("00") + ":" + timeElapsed.Seconds.ToString("00"));

                this._pdo.StepProgressor.Message = Properties.Resources.Done;
                this._pdo.StepProgressor.Position = DoneStep;
                // The dialog is hidden and the reference dropped so a later run builds a fresh
                // one.
                if (this._pdo != null && this._pdo.ProgressDialog != null)
                {
                    this._pdo.ProgressDialog.HideDialog();
                    this._pdo = null;
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Executes 'Inersect' GP tool on Centerline feature class.
        /// </summary>
        /// <param name="tablePath">intersect path archive</param>
        /// <returns>True if success.</returns>
        private bool ExecuteIntersectGPTool(string tablePath)
        {
            System.DateTime t1 = System.DateTime.Now;
            TimeSpan timeElapsed = TimeSpan.Zero;
            // A new geoprocessor is created per call. Its two settings changed below are read
            // first so the finally block can put them back.
            Geoprocessing.Geoprocessor gp = new Geoprocessing.Geoprocessor();
            // set geoprocessor
            bool currAddOutputsToMap = gp.AddOutputsToMap;
            // The scratch output should not appear in the map. OverwriteOutput lets a
            // CommonCL_Intersect left from an earlier run be replaced instead of making the tool
            // fail.
            gp.AddOutputsToMap = false;
            bool currOverwriteOutput = gp.OverwriteOutput;
            gp.OverwriteOutput = true;

            try
            {
                // run tool
                gp.ProgressChanged += this.gp_ProgressChanged;
                gp.MessagesCreated += this.gp_MessagesCreated;
                // Intersect with a single input writes the places where features of that class
                // overlap each other. Each output row keeps the source attributes plus a
                // FID_<class name> field holding the source OID, which later stages use to get
                // back to the source centerline.
                Intersect gp_tool = new Intersect();
                gp_tool.in_features = this._lrs.CenterlineFeatureClass;
                gp_tool.out_feature_class = tablePath;
                // Passing TrackCancel lets the Cancel button of the progress dialog reach the
                // running tool.
                gp.Execute(gp_tool, this._pdo.TrackCancel);
                gp.ProgressChanged -= this.gp_ProgressChanged;
                gp.MessagesCreated -= this.gp_MessagesCreated;

                // Cancellation is checked after every tool call. The method then returns false
                // with no message, and the caller aborts the edit.
                if (!this._pdo.TrackCancel.Continue())
                {
                    return false;
                }

                // add new GUID field
                AddField addField = new AddField();
                // This GUID column receives the group GUIDs written by PopulateNewRoadwayGUIDs and
                // read by CopySplitCenterlines.
                addField.in_table = tablePath;
                addField.field_name = NEW_ROADWAY_ID_GUID;
                addField.field_type = "GUID";
                gp.Execute(addField, this._pdo.TrackCancel);
                if (!this._pdo.TrackCancel.Continue())
                {
                    return false;
                }

                AddIndex addIndex = new AddIndex();
                addIndex.in_table = tablePath;
                // Index on the source-OID field that UpdateOriginalCenterlines sorts by; the field
                // name assumes Intersect's FID_ prefix plus the centerline class name.
                addIndex.fields = "FID_" + this._lrs.CenterlineFCName;
                addIndex.index_name = "idx1";
                gp.Execute(addIndex, this._pdo.TrackCancel);
                if (!this._pdo.TrackCancel.Continue())
                {
                    return false;
                }

                // The same AddIndex object is reused; only the field and index name change, and
                // the table path is set again.
                addIndex.in_table = tablePath;
                addIndex.fields = NEW_ROADWAY_ID_GUID;
                addIndex.index_name = "idx2";
                gp.Execute(addIndex, this._pdo.TrackCancel);
                if (!this._pdo.TrackCancel.Continue())
                {
                    return false;
                }

                return true;
            } catch (Exception ex)
            {
                Logger.InfoException("ExecuteIntersectGPTool() failed: " + ex.Message, ex);
                this._errorMsg = string.Format(Properties.Resources.ExecuteIntersectError, ex.Message);
                return false;
            } finally
            {
                timeElapsed = System.DateTime.Now - t1;
                Logger.Debug("ExecuteIntersectGPTool(): Time Elapsed: " + timeElapsed.Hours.ToString("00") + ":" + timeElapsed.Minutes.ToString("00") + ":" + timeElapsed.Seconds.ToString("00"));

                // restore Geoprocessor settings
                gp.AddOutputsToMap = currAddOutputsToMap;
                // Restored even after an exception, so settings on the geoprocessor are left as
                // they were read.
                gp.OverwriteOutput = currOverwriteOutput;
            }
        }

        /// <summary>
        /// Populates new GUIDs for split centerline features.
        /// </summary>
        /// <param name="intersectFC">Feature class in scratch workspace.</param>
        /// <param name="progressOffset">progress offset</param>
        /// <returns>True if success.</returns>
        private bool PopulateNewRoadwayGUIDs(IFeatureClass intersectFC, int progressOffset)
        {
            System.DateTime t1 = System.DateTime.Now;
            TimeSpan timeElapsed = TimeSpan.Zero;
            
            try
            {
                using (ComReleaser comReleaser = new ComReleaser())
                {
                    // NEW_ROADWAY_ID_GUID was added by the intersect step, so its index is
                    // expected to exist.
                    int newRoadwayIdIndex = intersectFC.FindField(NEW_ROADWAY_ID_GUID);
                    int roadwayIdIndex = intersectFC.FindField(this._lrs.FieldNames.Centerline.RoadwayId);
                    // When the roadway-id name is not found in the intersect output, the field two
                    // positions before the added GUID column is used instead.
                    if (roadwayIdIndex == -1)
                    {
                        roadwayIdIndex = newRoadwayIdIndex - 2;
                    }
                    IQueryFilter queryFilter = new QueryFilterClass();
                    // Rows are visited in OID order. The grouping below compares each row only
                    // with the shape of the current group, so the order decides which rows end up
                    // sharing a GUID.
                    queryFilter.AddOrderByClause(intersectFC, intersectFC.OIDFieldName);
                    // A recycling update cursor reuses one feature object for every row, so the
                    // group shape is kept as ShapeCopy rather than Shape.
                    IFeatureCursor nextFCs = intersectFC.Update(queryFilter, true);
                    comReleaser.ManageLifetime(nextFCs);
                    IGeometry prevShape = null;
                    // The GUID of the first group exists before the loop so the first row can be
                    // stamped without a special case.
                    Guid newRoadwayGuid = Guid.NewGuid();
                    int iFeatureCount = intersectFC.FeatureCount(null);
                    int curFeature = 0;
                    IFeature nextF = null;

                    while ((nextF = nextFCs.NextFeature()) != null)
                    {
                        curFeature++;
                        // Consecutive rows with spatially equal shapes share one GUID, and a
                        // differing shape starts a new group. Example: shapes S1, S1, S2, S1 in
                        // OID order get G1, G1, G2, G3; the last S1 gets a new GUID because it is
                        // compared only with S2.
                        if (prevShape != null)
                        {
                            if (!((IRelationalOperator) prevShape).Equals(nextF.Shape))
                            {
                                prevShape = nextF.ShapeCopy;
                                newRoadwayGuid = Guid.NewGuid();
                            }
                        }
                        else
                        {
                            prevShape = nextF.ShapeCopy;
                        }
                        // Stored as the bracketed upper-case string form of the GUID, the same
                        // text form used for every roadway GUID in this class.
                        nextF.Value[newRoadwayIdIndex] = newRoadwayGuid.ToBracketedUpperCaseString();
                        nextFCs.UpdateFeature(nextF);

                        // Roundabout detection only runs on rows with a non-empty shape.
                        if (nextF.Shape != null && !nextF.Shape.IsEmpty)
                        {
                            var polyline = nextF.Shape as IPolyline;
                            var relationalOperator = polyline.FromPoint as IRelationalOperator;
                            // Read from the source roadway-id column of the intersect row; a null
                            // value leaves the row out of _roundabouts.
                            Guid? roadwayGuid = nextF.Value[roadwayIdIndex].ToNullableGuid();

                            // a value of null should not occur, but it would indicate that the intersect flagged a roundabout
                            // sharing only an endpoint (not an entire node) with an adjacent roadway.  but this intersection situation
                            // would have been caught in the GeometryAnalyzer.
                            if (roadwayGuid != null)
                            {
                                // for non-complex (simple) roundabouts the check for a closed-loop (center & outer) roadway is straight forward since the from
                                // and to points of the polyline representing the roundabout are the same.
                                // a complex roundabout is one where the roundabout shape is defined by more than once polyline.
                                if (relationalOperator.Equals(polyline.ToPoint) || this.IsComplexRoundabout(polyline))
                                {
                                    // Keys are intersect OIDs, which are unique, so Add cannot hit
                                    // a duplicate. The value lets the next stage find the source
                                    // centerline by roadway GUID.
                                    this._roundabouts.Add(nextF.OID, (Guid)roadwayGuid);
                                } 
                            }
                        }

                        // UpdateProgress returns false only when the user cancelled; the stage
                        // then stops and the caller aborts the edit.
                        if (!this.UpdateProgress(curFeature, iFeatureCount, progressOffset, Properties.Resources.ExtractingCommonCenterlinesPercentComplete))
                        {
                            return false;
                        }
                    }
                }
                Logger.Info("PopulateNewRoadwayGUIDs(): found " + this._roundabouts.Count + " potential roundabout(s)");
                return true;
            } catch (Exception ex)
            {
                Logger.InfoException("PopulateNewRoadwayGUIDs() failed: " + ex.Message, ex);
                this._errorMsg = string.Format(Properties.Resources.PopulateNewRoadwayGuidError, ex.Message);
                return false;
            } finally
            {
                timeElapsed = System.DateTime.Now - t1;
                Logger.Debug("PopulateNewRoadwayGUIDs(): Time Elapsed: " + timeElapsed.Hours.ToString("00") + ":" + timeElapsed.Minutes.ToString("00") + ":" + timeElapsed.Seconds.ToString("00"));
            }
        }

        /// <summary>
        /// For each intersect row flagged as a roundabout, finds the centerline with the same
        /// roadway GUID. When its shape is spatially equal to the intersect shape, the centerline's
        /// geometry is copied onto the intersect row. Spatial equality ignores vertex order and
        /// start point, so the copy keeps the centerline's own form of the loop for the later
        /// stages. The work runs in batches of BATCH_SIZE entries, and with no roundabouts no batch
        /// runs and the method returns true.
        /// </summary>
        private bool FixRoundaboutShapes(IFeatureClass intersectFC, int progressOffset)
        {
            System.DateTime t1 = System.DateTime.Now;
            TimeSpan timeElapsed = TimeSpan.Zero;
            try
            {
                int successfullyFixedRoundaboutCounter = 0;
                int processedFeaturesCounter = 0;
                // Two different indexes are needed: one into the centerline class for the lookup,
                // and one into the intersect class for the row being rewritten.
                int clFieldIndex = this._lrs.CenterlineFeatureClass.FindField(this._lrs.FieldNames.Centerline.RoadwayId);
                int roadwayIdIndex = intersectFC.FindField(this._lrs.FieldNames.Centerline.RoadwayId);
                if (roadwayIdIndex == -1)
                {
                    // When the name is not found in the intersect output, the second-to-last field
                    // is used.
                    roadwayIdIndex = intersectFC.Fields.FieldCount - 2;
                }

                // Ceiling division. For 1,234 roundabouts: 1,234 / 500 = 2 with remainder 234, so
                // there are 3 batches covering entries 0–499, 500–999 and 1000–1233.
                int numberOfBatches = this._roundabouts.Count / BATCH_SIZE;
                if (this._roundabouts.Count % BATCH_SIZE != 0)
                {
                    numberOfBatches++;
                }

                for (int batch = 0; batch < numberOfBatches; batch++)
                {
                    string clWhereClause = "";
                    string intersectWhereClause = "";
                    // ElementAt walks the dictionary from the start on every call. The positions
                    // stay consistent only because _roundabouts is not changed while the batches
                    // run.
                    for (int i = batch * BATCH_SIZE; i < this._roundabouts.Count && i < (batch + 1) * BATCH_SIZE; i++)
                    {
                        var kp = this._roundabouts.ElementAt(i);
                        int fid = kp.Key;
                        var value = kp.Value.ToBracketedUpperCaseString().Enquote();
                        // The last entry of the batch, or of the whole dictionary, closes both IN
                        // lists; earlier entries only append a value and a comma. Example with
                        // OIDs 7, 12 and 19: "7," then "7,12," then "<OID field> IN (7,12,19)".
                        if (i == this._roundabouts.Count - 1 || i == (batch + 1) * BATCH_SIZE - 1)
                        {
                            clWhereClause = this._lrs.FieldNames.Centerline.RoadwayId + " IN (" + clWhereClause + value + ")";
                            intersectWhereClause = intersectFC.OIDFieldName + " IN (" + intersectWhereClause + fid + ")";
                        } else
                        {
                            clWhereClause = clWhereClause + value + ",";
                            intersectWhereClause = intersectWhereClause + fid + ",";
                        }
                    }

                    using (ComReleaser comReleaser = new ComReleaser())
                    {
                        var queryFilter = new QueryFilterClass();
                        queryFilter.WhereClause = clWhereClause;
                        // A non-recycling cursor is used so every feature kept in clFeatures stays
                        // a distinct object after the cursor moves on.
                        IFeatureCursor clCursor = this._lrs.CenterlineFeatureClass.Search(queryFilter, false);
                        comReleaser.ManageLifetime(clCursor);
                        List<IFeature> clFeatures = new List<IFeature>();
                        IFeature clFeature;
                        while ((clFeature = clCursor.NextFeature()) != null)
                        {
                            clFeatures.Add(clFeature);
                        }

                        queryFilter = new QueryFilterClass();
                        queryFilter.WhereClause = intersectWhereClause;
                        // An update cursor is used so the shape change can be written back row by
                        // row through UpdateFeature.
                        IFeatureCursor intersectCursor = intersectFC.Update(queryFilter, false);
                        comReleaser.ManageLifetime(intersectCursor);
                        IFeature intersectFeature;
                        while ((intersectFeature = intersectCursor.NextFeature()) != null)
                        {
                            processedFeaturesCounter++;
                            Guid roadwayGuid = intersectFeature.Value[roadwayIdIndex].ToGuid();
                            // Only the first centerline with the matching GUID is used. Rows whose
                            // GUID matches no fetched centerline keep their shape.
                            clFeature = clFeatures.Find(f => f.Value[clFieldIndex].ToGuid() == roadwayGuid);
                            if (clFeature != null)
                            {
                                // The shape is replaced only when the two geometries cover the
                                // same space; otherwise the intersect shape stays as Intersect
                                // produced it.
                                if (((IRelationalOperator) clFeature.Shape).Equals(intersectFeature.Shape))
                                {
                                    successfullyFixedRoundaboutCounter++;
                                    intersectFeature.Shape = clFeature.Shape;
                                    intersectCursor.UpdateFeature(intersectFeature);
                                }
                            }

                            // Progress counts processed rows against the total number of
                            // roundabouts, not against the current batch, so the bar keeps
                            // advancing across batches.
                            if (!this.UpdateProgress(processedFeaturesCounter, this._roundabouts.Count, progressOffset, Properties.Resources.ProcessingRoundaboutsPercent))
                            {
                                return false;
                            }
                        }
                    }
                }
                Logger.Info("FixRoundaboutShapes(): number of fixed roundabouts is " + successfullyFixedRoundaboutCounter);
                return true;
            } catch (Exception ex)
            {
                Logger.InfoException("FixRoundaboutShapes() failed: " + ex.Message, ex);
                this._errorMsg = string.Format(Properties.Resources.RoundaboutShapesError, ex.Message);
                return false;
            } finally
            {
                timeElapsed = System.DateTime.Now - t1;
                Logger.Debug("FixRoundaboutShapes(): Time Elapsed: " + timeElapsed.Hours.ToString("00") + ":" + timeElapsed.Minutes.ToString("00") + ":" + timeElapsed.Seconds.ToString("00"));
            }
        }

        /// <summary>
        /// Updates original Centerline features with new shapes.
        /// </summary>
        /// <param name="intersectFC">Feature class in scratch workspace.</param>
        /// <param name="progressOffset">progress offset</param>
        /// <returns>True if success.</returns>
        private bool UpdateOriginalCenterlines(IFeatureClass intersectFC, int progressOffset)
        {
            System.DateTime t1 = System.DateTime.Now;
            TimeSpan timeElapsed = TimeSpan.Zero;
            try
            {
                using (ComReleaser comReleaser = new ComReleaser())
                {
                    // The index is into the centerline class, not the intersect class. It is
                    // passed to UpdateOriginalCenterline, which reads roadway GUIDs from the
                    // centerline features.
                    int roadwayIdIndex = this._lrs.CenterlineFeatureClass.FindField(this._lrs.FieldNames.Centerline.RoadwayId);
                    int fidIndex = intersectFC.FindField("FID_" + this._lrs.CenterlineFCName);
                    // When FID_<class name> is not found, the third field of the intersect output
                    // is taken as the source-OID field.
                    if (fidIndex == -1)
                    {
                        fidIndex = 2;
                    }
                    string fidName = intersectFC.Fields.Field[fidIndex].Name;
                    IQueryFilter queryFilter = new QueryFilterClass();
                    // Sorting by source OID puts all overlap rows of one centerline next to each
                    // other, so a single running union per centerline is enough.
                    queryFilter.AddOrderByClause(intersectFC, fidName);
                    // A recycling cursor is enough here because each shape is consumed at once:
                    // the first one is cloned and later ones are merged into a new union geometry.
                    IFeatureCursor nextFCs = intersectFC.Search(queryFilter, true);
                    comReleaser.ManageLifetime(nextFCs);
                    Dictionary<int, IGeometry> centerlineShapesToUpdate = new Dictionary<int, IGeometry>();
                    IGeometry unionGeometry = null;
                    int prevFID = -1;
                    int curFID = -1;
                    int iFeatureCount = intersectFC.FeatureCount(null);
                    int curFeature = 0;
                    IFeature nextF = null;
                    while ((nextF = nextFCs.NextFeature()) != null)
                    {
                        curFeature++;
                        curFID = nextF.Value[fidIndex].ToInt();

                        // A new source OID closes the previous group. Example with source OIDs 4,
                        // 4, 9: the first row adds (-1, null) and starts group 4; the second row
                        // merges into it; the third row adds (4, union of both shapes) and starts
                        // 9; the final block after the loop adds 9.
                        if (curFID != prevFID)
                        {
                            centerlineShapesToUpdate.Add(prevFID, unionGeometry);
                            // Once at least BATCH_SIZE groups are pending they are written out.
                            // UpdateOriginalCenterline clears the dictionary, so collection starts
                            // again from empty.
                            if (centerlineShapesToUpdate.Count >= BATCH_SIZE)
                            {
                                this.UpdateOriginalCenterline(centerlineShapesToUpdate, roadwayIdIndex);
                            }

                            unionGeometry = null;
                            prevFID = curFID;
                        }
                        this.UnionGeometries(ref unionGeometry, nextF.Shape);
                        if (!this.UpdateProgress(curFeature, iFeatureCount, progressOffset, Properties.Resources.UpdatingCenterlinePercent))
                        {
                            return false;
                        }
                    }

                    // The last group has no following row to close it, so it is added here.
                    if (curFID == prevFID)
                    {
                        centerlineShapesToUpdate.Add(curFID, unionGeometry);
                    }

                    // Writes whatever is still pending, including a final batch smaller than
                    // BATCH_SIZE.
                    this.UpdateOriginalCenterline(centerlineShapesToUpdate, roadwayIdIndex);
                }
                return true;
            } catch (Exception ex)
            {
                Logger.InfoException("UpdateOriginalCenterlines() failed: " + ex.Message, ex);
                this._errorMsg = string.Format(Properties.Resources.UpdateOriginalCenterlinesError, ex.Message);
                return false;
            } finally
            {
                timeElapsed = System.DateTime.Now - t1;
                Logger.Debug("UpdateOriginalCenterlines(): Time Elapsed: " + timeElapsed.Hours.ToString("00") + ":" + timeElapsed.Minutes.ToString("00") + ":" + timeElapsed.Seconds.ToString("00"));
            }
        }

        /// <summary>
        /// Reads every intersect row and passes them in batches of BATCH_SIZE to
        /// CopySplitCenterlinesHelper. The helper inserts a new centerline for each group of rows
        /// sharing a NewRoadwayIdGuid value and copies the route sequences of the overlapping
        /// centerlines onto it. The insert cursors and buffers are opened once and reused for every
        /// batch.
        /// </summary>
        private bool CopySplitCenterlines(IFeatureClass intersectFC, int progressOffset)
        {
            System.DateTime t1 = System.DateTime.Now;
            TimeSpan timeElapsed = TimeSpan.Zero;
            
            try
            {
                using (ComReleaser comReleaser = new ComReleaser())
                {
                    // Buffered insert cursors. Rows reach the table when the helper flushes at the
                    // end of each batch, or when the cursor is released.
                    IFeatureCursor clInsertCursor = this._lrs.CenterlineFeatureClass.Insert(true);
                    comReleaser.ManageLifetime(clInsertCursor);
                    IFeatureBuffer clFeatureBuffer = this._lrs.CenterlineFeatureClass.CreateFeatureBuffer();
                    comReleaser.ManageLifetime(clFeatureBuffer);
                    ICursor clsInsertCursor = this._lrs.CenterlineSequenceTable.Insert(true);
                    comReleaser.ManageLifetime(clsInsertCursor);
                    IRowBuffer clsRowBuffer = this._lrs.CenterlineSequenceTable.CreateRowBuffer();
                    comReleaser.ManageLifetime(clsRowBuffer);

                    // Field indexes are resolved once here and passed down, so the helper does no
                    // name lookups per batch.
                    int clRoadwayIdIndex = this._lrs.CenterlineFeatureClass.FindField(this._lrs.FieldNames.Centerline.RoadwayId);
                    int clsFromDateIndex = this._lrs.CenterlineSequenceTable.FindField(this._lrs.FieldNames.CenterlineSequence.FromDate);
                    int clsToDateIndex = this._lrs.CenterlineSequenceTable.FindField(this._lrs.FieldNames.CenterlineSequence.ToDate);
                    int clsRoadwayIdIndex = this._lrs.CenterlineSequenceTable.FindField(this._lrs.FieldNames.CenterlineSequence.RoadwayId);
                    int clsNetworkIdIndex = this._lrs.CenterlineSequenceTable.FindField(this._lrs.FieldNames.CenterlineSequence.NetworkId);
                    int clsRouteIdIndex = this._lrs.CenterlineSequenceTable.FindField(this._lrs.FieldNames.CenterlineSequence.RouteId);
                    int roadwayIdIndex = intersectFC.FindField(this._lrs.FieldNames.Centerline.RoadwayId);
                    int newRoadwayIdIndex = intersectFC.FindField(NEW_ROADWAY_ID_GUID);
                    QueryFilterClass queryFilter = new QueryFilterClass();
                    queryFilter.AddOrderByClause(intersectFC, NEW_ROADWAY_ID_GUID);
                    // A non-recycling cursor keeps every feature collected in clFeatures as its
                    // own object until the batch is handed over.
                    IFeatureCursor nextFCs = intersectFC.Search(null, false);
                    comReleaser.ManageLifetime(nextFCs);
                    // prevGuid and guidsPerPart travel by ref through every helper call. A group
                    // that straddles a batch boundary is therefore inserted only once, and its
                    // later rows reuse the part GUIDs chosen in the earlier batch.
                    Guid prevGuid = Guid.Empty;
                    List<Guid> guidsPerPart = new List<Guid>();
                    List<IFeature> clFeatures = new List<IFeature>();
                    int iFeatureCount = intersectFC.FeatureCount(null);
                    int curFeature = 0;
                    IFeature nextF = null;
                    while ((nextF = nextFCs.NextFeature()) != null)
                    {
                        curFeature++;
                        clFeatures.Add(nextF);
                        // Every BATCH_SIZE-th row triggers a batch. For 1,234 rows the helper runs
                        // after rows 500 and 1,000, and the remaining 234 are handled after the
                        // loop.
                        if (curFeature % BATCH_SIZE == 0)
                        {
                            this.CopySplitCenterlinesHelper(
                                clFeatures,
                                ref prevGuid, ref guidsPerPart,
                                clInsertCursor, clFeatureBuffer, clsInsertCursor, clsRowBuffer,
                                clRoadwayIdIndex, clsFromDateIndex, clsToDateIndex,clsRoadwayIdIndex, clsNetworkIdIndex, clsRouteIdIndex,
                                roadwayIdIndex, newRoadwayIdIndex);
                            clFeatures.Clear();
                        }

                        if (!this.UpdateProgress(curFeature, iFeatureCount, progressOffset, Properties.Resources.UpdatingCenterlineSequencePercent))
                        {
                            return false;
                        }
                    }

                    // The remainder smaller than BATCH_SIZE, if any.
                    if (clFeatures.Count > 0)
                    {
                        this.CopySplitCenterlinesHelper(
                                clFeatures, 
                                ref prevGuid, ref guidsPerPart, 
                                clInsertCursor, clFeatureBuffer, clsInsertCursor, clsRowBuffer,
                                clRoadwayIdIndex, clsFromDateIndex, clsToDateIndex, clsRoadwayIdIndex, clsNetworkIdIndex, clsRouteIdIndex,
                                roadwayIdIndex, newRoadwayIdIndex);
                    }
                }
                return true;
            } catch (Exception ex)
            {
                Logger.InfoException("CopySplitCenterlines() failed: " + ex.Message, ex);
                this._errorMsg = string.Format(Properties.Resources.CopySlipCenterlinesError, ex.Message);
                return false;
            } finally
            {
                timeElapsed = System.DateTime.Now - t1;
                Logger.Debug("CopySplitCenterlines(): Time Elapsed: " + timeElapsed.Hours.ToString("00") + ":" + timeElapsed.Minutes.ToString("00") + ":" + timeElapsed.Seconds.ToString("00"));
            }
        }

        /// <summary>
        /// Handles one batch of intersect rows. It first loads, in one query, the sequence rows of
        /// every source roadway in the batch. For each row whose NewRoadwayIdGuid differs from the
        /// previous row's, it inserts the row's shape as new centerline(s). Then, for every row, it
        /// inserts copies of its source roadway's sequences that point at those new centerlines.
        /// Example: centerlines A and B overlap on S, giving rows (A, G) and (B, G). G is inserted
        /// once, and A's two sequences and B's one sequence are each copied onto G, so each part of
        /// G gets three sequence rows.
        /// </summary>
        private void CopySplitCenterlinesHelper(
            List<IFeature> intersectFeatures, 
            ref Guid previousGuid, ref List<Guid> guidsPerPart,
            IFeatureCursor clInsertCursor, IFeatureBuffer clFeatureBuffer, ICursor clsInsertCursor, IRowBuffer clsRowBuffer,
            int clRoadwayIdIndex, int clsFromDateIndex, int clsToDateIndex, int clsRoadwayIdIndex, int clsNetworkIdIndex, int clsRouteIdIndex,
            int roadwayIdIndex, int newRoadwayIdIndex)
        {
            using (ComReleaser comReleaser = new ComReleaser())
            {
                var queryFilter = new QueryFilterClass
                                    {
                                        WhereClause = ""
                                    };

                // Builds a comma-terminated list of quoted source roadway GUIDs. Empty GUIDs are
                // skipped, and a GUID may appear more than once when a centerline has several
                // overlaps in the batch.
                for (int i = 0; i < intersectFeatures.Count; i++)
                {
                    Guid roadwayGuid = intersectFeatures[i].Value[roadwayIdIndex].ToGuid();
                    if (roadwayGuid != Guid.Empty)
                    {
                        queryFilter.WhereClause = queryFilter.WhereClause + roadwayGuid.ToBracketedUpperCaseString().Enquote() + ",";
                    }
                }

                List<IRow> clsRows = new List<IRow>();
                // With no usable GUID, no query is run and clsRows stays empty, so no sequence
                // copies are made for this batch.
                if (queryFilter.WhereClause.Length > 0)
                {
                    // Substring drops the trailing comma before the list is wrapped in
                    // "<roadway-id field> IN (...)".
                    queryFilter.WhereClause = this._lrs.FieldNames.CenterlineSequence.RoadwayId + " IN (" + queryFilter.WhereClause.Substring(0, queryFilter.WhereClause.Length - 1) + ")";
                    ICursor clsCursor = this._lrs.CenterlineSequenceTable.Search(queryFilter, false);
                    comReleaser.ManageLifetime(clsCursor);
                    IRow clsRow;
                    while ((clsRow = clsCursor.NextRow()) != null)
                    {
                        clsRows.Add(clsRow);
                    }
                }

                for (int i = 0; i < intersectFeatures.Count; i++)
                {
                    var intersectFeature = intersectFeatures[i];
                    Guid oldGuid = intersectFeature.Value[roadwayIdIndex].ToGuid();
                    Guid newGuid = intersectFeature.Value[newRoadwayIdIndex].ToGuid();
                    // ShapeCopy is simplified rather than the row's own shape, so the intersect
                    // row stays untouched.
                    var multiPartPolyline = intersectFeature.ShapeCopy as IPolyline;
                    if (multiPartPolyline != null)
                    {
                        // After simplification the shape may hold several paths; each path becomes
                        // a separate centerline below.
                        multiPartPolyline.Simplify(true, true);
                    }
                    // A shape that is not a polyline counts as one part.
                    int parts = multiPartPolyline != null ? ((IGeometryCollection) multiPartPolyline).GeometryCount : 1;
                    // Runs only for the first row of a group. Part 0 takes the group GUID and each
                    // further part gets a fresh GUID, so a three-part shape yields centerlines G,
                    // N1 and N2, recorded in that order in guidsPerPart.
                    if (newGuid != previousGuid) // first Part
                    {
                        guidsPerPart.Clear();
                        for (int iPart = 0; iPart < parts; iPart++)
                        {
                            Guid currGuid = iPart == 0 ? newGuid : Guid.NewGuid();
                            guidsPerPart.Add(currGuid);
                            IPolyline part = this.GetPolylinePart(multiPartPolyline, iPart);
                            clFeatureBuffer.Value[clRoadwayIdIndex] = currGuid.ToBracketedUpperCaseString();
                            clFeatureBuffer.Shape = part;
                            clInsertCursor.InsertFeature(clFeatureBuffer);
                        }
                        previousGuid = newGuid;
                    }
                    // Every row of a group, not only the first, adds sequence copies, because each
                    // row stands for a different source centerline sharing the same stretch.
                    // Dates, network and route come from the old sequence row; only the roadway
                    // GUID changes.
                    if (oldGuid != Guid.Empty)
                    {
                        foreach (var oldCenterlineSequence in clsRows.Where(r => r.Value[clsRoadwayIdIndex].ToGuid() == oldGuid).ToList())
                        {
                            for (int iPart = 0; iPart < parts; iPart++)
                            {
                                clsRowBuffer.Value[clsFromDateIndex] = oldCenterlineSequence.Value[clsFromDateIndex];
                                clsRowBuffer.Value[clsToDateIndex] = oldCenterlineSequence.Value[clsToDateIndex];
                                clsRowBuffer.Value[clsRoadwayIdIndex] = guidsPerPart[iPart].ToBracketedUpperCaseString();
                                clsRowBuffer.Value[clsNetworkIdIndex] = oldCenterlineSequence.Value[clsNetworkIdIndex];
                                clsRowBuffer.Value[clsRouteIdIndex] = oldCenterlineSequence.Value[clsRouteIdIndex];
                                clsInsertCursor.InsertRow(clsRowBuffer);
                            }
                        }
                    }
                }

                // Flushed at the end of every batch so the inserted rows are written before the
                // next batch starts.
                clInsertCursor.Flush();
                clsInsertCursor.Flush();
            }
        }

        /// <summary>
        /// Deletes Cetnerline Sequences that reference deleted Centerlines.
        /// </summary>
        /// <param name="progressOffset">progress offset</param>
        /// <returns>True if success.</returns>
        private bool DeleteUnusedCenterlineSequences(int progressOffset)
        {
            System.DateTime t1 = System.DateTime.Now;
            TimeSpan timeElapsed = TimeSpan.Zero;
            
            try
            {
                using (ComReleaser comReleaser = new ComReleaser())
                {
                    // Ceiling division of the deleted GUIDs into batches. With none recorded there
                    // are zero batches, and the method returns true having deleted nothing.
                    int numberOfBatches = this._deletedCenterlineGUIDs.Count / BATCH_SIZE;
                    if (this._deletedCenterlineGUIDs.Count % BATCH_SIZE != 0)
                    {
                        numberOfBatches++;
                    }

                    // deleting sequences in batches
                    for (int batch = 0; batch < numberOfBatches; batch++)
                    {
                        var queryFilter = new QueryFilterClass();
                        queryFilter.WhereClause = "";
                        for (int i = batch * BATCH_SIZE; i < this._deletedCenterlineGUIDs.Count && i < (batch + 1) * BATCH_SIZE; i++)
                        {
                            var deletedRoadwayId = this._deletedCenterlineGUIDs[i].ToBracketedUpperCaseString().Enquote();
                            // The last GUID of the batch or of the list closes the IN clause; the
                            // others only append a value and a comma, as in the roundabout stage.
                            if (i == this._deletedCenterlineGUIDs.Count - 1 || i == (batch + 1) * BATCH_SIZE - 1)
                            {
                                queryFilter.WhereClause = this._lrs.FieldNames.CenterlineSequence.RoadwayId + " IN (" + queryFilter.WhereClause + deletedRoadwayId + ")";
                            }
                            else
                            {
                                queryFilter.WhereClause = queryFilter.WhereClause + deletedRoadwayId + ",";
                            }
                        }

                        ICursor clsCursor = this._lrs.CenterlineSequenceTable.Search(queryFilter, false);
                        comReleaser.ManageLifetime(clsCursor);
                        int iCounter = 0;
                        int iFeatureCount = 0;
                        // With a single batch, progress is per deleted row, so the exact row count
                        // is fetched. With several batches, progress advances once per batch
                        // instead.
                        if (numberOfBatches == 1)
                        {
                            iFeatureCount = this._lrs.CenterlineSequenceTable.RowCount(queryFilter);
                        }

                        IRow nextRow = null;
                        while ((nextRow = clsCursor.NextRow()) != null)
                        {
                            iCounter++;
                            // Each matching sequence row is deleted as the search cursor reaches
                            // it.
                            nextRow.Delete();
                            if (numberOfBatches == 1)
                            {
                                if (!this.UpdateProgress(iCounter, iFeatureCount, progressOffset, Properties.Resources.UpdatingRouteTablePercent))
                                {
                                    return false;
                                }
                            }
                        }

                        if (numberOfBatches > 1)
                        {
                            // The batch index is 0-based, so with 3 batches progress reports 0, 33
                            // and 66 percent of the band.
                            if (!this.UpdateProgress(batch, numberOfBatches, progressOffset, Properties.Resources.UpdatingRouteTablePercent))
                            {
                                return false;
                            }
                        }
                    }
                }
                return true;
            } catch (Exception ex)
            {
                Logger.InfoException("DeleteUnusedCenterlineSequences() failed: " + ex.Message, ex);
                this._errorMsg = string.Format(Properties.Resources.DeleteUnusedCenterlineSequencesError, ex.Message);
                return false;
            } finally
            {
                timeElapsed = System.DateTime.Now - t1;
                Logger.Debug("DeleteUnusedCenterlineSequences(): Time Elapsed: " + timeElapsed.Hours.ToString("00") + ":" + timeElapsed.Minutes.ToString("00") + ":" + timeElapsed.Seconds.ToString("00"));
            }
        }
        /// <summary>
        /// Fixes Self-closing Routes.
        /// </summary>
        /// <param name="progressOffset">progress offset</param>
        /// <returns>True if success.</returns>
        private bool FixSelfclosingLoops(int progressOffset)
        {
            System.DateTime t1 = System.DateTime.Now;
            TimeSpan timeElapsed = TimeSpan.Zero;

            try
            {
                using (ComReleaser comReleaser = new ComReleaser())
                {
                    // Both repositories are created once and reused for every network and every
                    // route.
                    var centerlineRepository = new CenterlineRepository(this._lrs, false);
                    var centerlineSequenceRepository = new CenterlineSequenceRepository(this._lrs, false);
                    for (int i = 0; i < this._lrs.Networks.Count; ++i)
                    {
                        var network = this._lrs.Networks[i];
                        // Route features of this network; each is tested for being a self-closing
                        // loop.
                        IFeatureClass networkFeatureClass = DynamicFeatureClass.GetNetworkFeatureClass(this._lrs, network, null);
                        // The network's from-date field supplies the temporal view date set on the
                        // centerline repository for each loop route.
                        int temporalViewFieldIndex = networkFeatureClass.FindField(network.FromDateFieldName);
                        int routeIdFieldIndex = networkFeatureClass.FindField(network.PersistedFeatureClassRouteIdFieldName);
                        int currFeature = 0;
                        int networkFCCount = networkFeatureClass.FeatureCount(null);
                        // A recycling cursor: nextF is the same object for every route, so its
                        // values are read before NextFeature is called again.
                        IFeatureCursor nextFeatures = networkFeatureClass.Search(null, true);
                        comReleaser.ManageLifetime(nextFeatures);
                        IFeature nextF = null;

                        while ((nextF = nextFeatures.NextFeature()) != null)
                        {
                            currFeature++;
                            // Only routes that LollipopUtils reports as self-closing loops are
                            // processed; other routes only count toward progress.
                            if (LollipopUtils.IsSelfclosingLoop(nextF.Shape as IPolyline))
                            {
                                // The repository's TemporalViewDate is set to the route's
                                // from-date value before the route's centerlines are fetched.
                                centerlineRepository.TemporalViewDate = nextF.Value[temporalViewFieldIndex].ToNullableDateTime();
                                List<Centerline> clList = centerlineRepository.GetMultipleByRouteId(network.NetworkId, nextF.Value[routeIdFieldIndex].ToNullableString(), null, null);
                                // An empty result is replaced by a fresh list so both loops below
                                // can iterate without further checks.
                                if (clList.IsEmpty())
                                {
                                    clList = new List<Centerline>();
                                }
                                // The start point of the loop route is the point that must
                                // coincide with a centerline endpoint.
                                var endpoint = (nextF.Shape as IPolyline).FromPoint;

                                // First pass: if the start point already touches an endpoint of
                                // any of the route's centerlines, no split is needed.
                                bool endpointTouchesCenterline = false;
                                foreach (var centerline in clList)
                                {
                                    var cl = centerline.Shape as IPolyline;
                                    if (cl.IsNullOrEmpty())
                                        continue;
                                    if (endpoint.TouchesPoint(cl.FromPoint) || endpoint.TouchesPoint(cl.ToPoint))
                                    {
                                        endpointTouchesCenterline = true;
                                        break;
                                    }
                                }

                                // Second pass: the first centerline whose interior holds the start
                                // point, touching the line at tolerance 0 but neither endpoint, is
                                // split at that point. Only one centerline is split per route.
                                if (!endpointTouchesCenterline)
                                {
                                    foreach (var centerline in clList)
                                    {
                                        var cl = centerline.Shape as IPolyline;
                                        if (cl.IsNullOrEmpty())
                                            continue;
                                        if (endpoint.TouchesPolyline(cl, 0) &&
                                            !endpoint.TouchesPoint(cl.FromPoint) &&
                                            !endpoint.TouchesPoint(cl.ToPoint))
                                        {
                                            var splitter = this._lrs.CenterlineFeatureClass.GetFeature(centerline.ObjectId) as IFeatureEdit;
                                            // A null split result ends the search for this route
                                            // without any further change.
                                            ISet splitResult = splitter.Split(endpoint);
                                            if (splitResult == null)
                                                break;
                                            splitResult.Reset();
                                            // The first feature in the split result gets a fresh
                                            // roadway GUID; the other half keeps the existing one.
                                            Centerline newCenterline = centerlineRepository.GetSingleFromRow(splitResult.Next() as IRow);
                                            Guid? origRoadwayId = newCenterline.RoadwayId;
                                            Guid newRoadwayId = Guid.NewGuid();
                                            newCenterline.RoadwayId = newRoadwayId;
                                            centerlineRepository.Update(newCenterline);

                                            // The sequences of the split roadway are read, given
                                            // the new GUID, and added as new rows, so both halves
                                            // end up on the same routes.
                                            List<CenterlineSequence> clsList = centerlineSequenceRepository.GetMultipleByRoadwayId(origRoadwayId.Value, false);
                                            foreach (var item in clsList)
                                            {
                                                item.RoadwayId = newRoadwayId;
                                            }
                                            centerlineSequenceRepository.Add(clsList);
                                            break;
                                        }
                                    }
                                }

                                // Runs for every loop route, whether or not a split happened: the
                                // route feature becomes a route object, and intermediate points
                                // are added to it.
                                var networkRoute = new NetworkRouteRepository(
                                                        this._lrs, 
                                                        network.NetworkId, 
                                                        false,
                                                        null).GetSingleFromRow(nextF);
                                LollipopUtils.AddIntermediatePointsForSelfclosingLoop(this._lrs, network, networkRoute);
                            }

                            // With one network, progress follows features within it; with several,
                            // it advances once per network further below.
                            if (this._lrs.Networks.Count == 1)
                            {
                                if (!this.UpdateProgress(currFeature, networkFCCount, progressOffset,
                                                         Properties.Resources.ProcessingSelfClosingLoopsPercentComplete))
                                {
                                    return false;
                                }
                            }
                        }

                        if (this._lrs.Networks.Count > 1)
                        {
                            if (!this.UpdateProgress(i, this._lrs.Networks.Count, progressOffset,
                                                     Properties.Resources.ProcessingSelfClosingLoopsPercentComplete))
                            {
                                return false;
                            }
                        }
                    }
                }
                return true;
            } catch (Exception ex)
            {
                Logger.InfoException("FixSelfclosingLoops() failed: " + ex.Message, ex);
                this._errorMsg = string.Format(Properties.Resources.CannotFixSelfClosingLoopsError, ex.Message);
                return false;
            } finally
            {
                timeElapsed = System.DateTime.Now - t1;
                Logger.Debug("FixSelfclosingLoops(): Time Elapsed: " + timeElapsed.Hours.ToString("00") + ":" + timeElapsed.Minutes.ToString("00") + ":" + timeElapsed.Seconds.ToString("00"));
            }
        }

        /// <summary>
        /// Updates progress.
        /// </summary>
        /// <param name="i">cursor position</param>
        /// <param name="featureCount">cursor count</param>
        /// <param name="progressOffset">progress offset</param>
        /// <param name="message">progress message</param>
        /// <returns>True if success.</returns>
        private bool UpdateProgress(int i, int featureCount, int progressOffset, string message)
        {
            // Both values are whole percentages. Example with 200 features: i = 5 gives prev
            // (int)2.0 = 2 and current (int)2.5 = 2, so nothing happens; i = 6 gives 3 > 2, so the
            // position becomes offset + 3, for instance 303 in the band starting at 300.
            int prevProgress = (int) (((double) (i - 1) / featureCount) * 100);
            int currentProgress = (int) (((double) i / featureCount) * 100);
            // The dialog and the cancel check are touched only when the percentage changes, plus
            // once at i == 1 so the first message appears at once.
            if (currentProgress > prevProgress || i == 1)
            {
                // no need to check progress too frequently
                if (!this._pdo.TrackCancel.Continue())
                {
                    return false;
                }

                // The position stays within the stage's band of 100 as long as i does not exceed
                // featureCount.
                this._pdo.StepProgressor.Position = progressOffset + currentProgress;
                this._pdo.StepProgressor.Message = string.Format(message, currentProgress);
            }
            return true;
        }

        /// <summary>
        /// Merges 2 geoemtries together.
        /// </summary>
        /// <param name="unionGeometry">initial geoemtry.</param>
        /// <param name="addGeometry">geometry to add</param>
        private void UnionGeometries(ref IGeometry unionGeometry, IGeometry addGeometry)
        {
            // Simplify changes the passed geometry in place, so the caller's shape object is
            // modified too.
            if (addGeometry != null)
            {
                addGeometry.Simplify(true, true);
            }
            // The first geometry of a group is cloned, so the union never shares an object with a
            // cursor row.
            if (unionGeometry == null)
            {
                unionGeometry = addGeometry.Clone<IGeometry>();
                return;
            }

            if (addGeometry != null)
            {
                // Union returns a new geometry. The previous union is released right away to free
                // its COM object before the reference is replaced.
                var newGeometry = ((ITopologicalOperator) unionGeometry).Union(addGeometry);
                unionGeometry.FinalReleaseComObject();
                unionGeometry = newGeometry;
            }
        }

        /// <summary>
        /// Computes geometry difference.
        /// </summary>
        /// <param name="origGeometry">first geometry</param>
        /// <param name="subtractGeometry">second geometry</param>
        /// <returns>Geometry, which is first geometry - second geometry</returns>
        private IGeometry GetGeometryDifference(IGeometry origGeometry, IGeometry subtractGeometry)
        {
            // A null source geometry gives null, which the caller treats like a shape with nothing
            // left.
            if (origGeometry == null)
            {
                return null;
            }
            if (subtractGeometry != null)
            {
                // The subtracted geometry is simplified in place before the topological operation.
                subtractGeometry.Simplify(true, true);
            }

            try
            {
                // The result is the part of origGeometry not covered by subtractGeometry. For a
                // centerline, that is the stretch that is not shared with any other centerline.
                return ((ITopologicalOperator) origGeometry).Difference(subtractGeometry);
            } catch (Exception)
            {
                // When Difference throws but the two geometries are spatially equal, null is
                // returned to mean nothing remains; any other failure is rethrown to the caller.
                if (((IRelationalOperator) origGeometry).Equals(subtractGeometry))
                {
                    return null;
                }

                throw;
            }
        }

        /// <summary>
        /// Updates original Centerlines.
        /// </summary>
        /// <param name="centerlineShapesToUpdate">original centerline Guid vs. its new shape.</param>
        /// <param name="roadwayIdIndex">roadway id index.</param>
        private void UpdateOriginalCenterline(Dictionary<int, IGeometry> centerlineShapesToUpdate, int roadwayIdIndex)
        {
            // A null or empty batch is a no-op.
            if (centerlineShapesToUpdate == null || centerlineShapesToUpdate.Count == 0)
            {
                return;
            }

            using (ComReleaser comReleaser = new ComReleaser())
            {
                QueryFilterClass queryFilter = new QueryFilterClass
                                                   {
                                                       WhereClause = ""
                                                   };
                // The keys are source centerline OIDs, joined into a single "<object-id field> IN
                // (...)" query for the whole batch.
                for (int i = 0; i < centerlineShapesToUpdate.Count; i++)
                {
                    var kp = centerlineShapesToUpdate.ElementAt(i);
                    if (i == centerlineShapesToUpdate.Count - 1)
                    {
                        queryFilter.WhereClause = this._lrs.FieldNames.Centerline.ObjectId + " IN (" + queryFilter.WhereClause + kp.Key + ")";
                    }
                    else
                    {
                        queryFilter.WhereClause = queryFilter.WhereClause + kp.Key + ",";
                    }
                }

                List<IFeature> clFeatures = new List<IFeature>();
                string clRoadwayIds = string.Empty;
                IFeatureCursor clCursor = this._lrs.CenterlineFeatureClass.Search(queryFilter, false);
                comReleaser.ManageLifetime(clCursor);
                IFeature clFeature;
                while ((clFeature = clCursor.NextFeature()) != null)
                {
                    clFeatures.Add(clFeature);
                    // roadwayIdIndex comes from the centerline class. Empty GUIDs are left out of
                    // the sequence lookup list.
                    Guid roadwayGuid = clFeature.Value[roadwayIdIndex].ToGuid();
                    if (roadwayGuid != Guid.Empty)
                    {
                        clRoadwayIds += roadwayGuid.ToBracketedUpperCaseString().Enquote() + ",";
                    }
                }
                // Trailing comma removed and the list wrapped as a roadway-id IN clause. It stays
                // empty when no centerline has a GUID, and ReadCenterlineSequences then returns an
                // empty list.
                if (!string.IsNullOrEmpty(clRoadwayIds))
                {
                    clRoadwayIds = this._lrs.FieldNames.CenterlineSequence.RoadwayId + " IN (" + clRoadwayIds.Substring(0, clRoadwayIds.Length - 1) + ")";
                }

                // The sequence cache and the insert cursors are created lazily, only when the
                // first multi-part remainder appears in the batch.
                List<IRow> origClsList = null;
                IFeatureCursor clInsertCursor = null;
                IFeatureBuffer clFeatureBuffer = null;
                ICursor clsInsertCursor = null;
                IRowBuffer clsRowBuffer = null;

                List<int> objectIdsToDelete = new List<int>();
                Dictionary<int, IGeometry> centerlineShapeUpdates = new Dictionary<int, IGeometry>();
                for (int i = 0; i < centerlineShapesToUpdate.Count; i++)
                {
                    var kp = centerlineShapesToUpdate.ElementAt(i);
                    var fid = kp.Key;
                    var centerlineShape = kp.Value;
                    // Groups with no union geometry, such as the (-1, null) entry added at the
                    // start of collection, are skipped.
                    if (centerlineShape == null)
                    {
                        continue;
                    }

                    // First throws when no fetched centerline has that OID; the exception reaches
                    // the catch in UpdateOriginalCenterlines and ends the stage.
                    IFeature origClFeature = clFeatures.First(f => f.OID == fid);
                    // The remainder is the centerline minus its shared stretches. Example: a
                    // centerline running 0–10 km that shares 3–5 km leaves two parts, 0–3 and
                    // 5–10, and takes the multi-part branch below.
                    var oldCenterlineShape = GetGeometryDifference(origClFeature.Shape, centerlineShape) as IPolyline;
                    // Nothing left means the whole centerline is shared. It is deleted, and its
                    // roadway GUID is recorded so its sequences are removed in a later stage.
                    if (oldCenterlineShape == null || oldCenterlineShape.IsEmpty)
                    {
                        var roadwayGuid = origClFeature.Value[roadwayIdIndex].ToGuid();
                        if (roadwayGuid != Guid.Empty)
                        {
                            this._deletedCenterlineGUIDs.Add(roadwayGuid);
                        }
                        objectIdsToDelete.Add(fid);
                    }
                    else
                    {
                        var oldCenterlineShapeAsCollection = oldCenterlineShape as IGeometryCollection;
                        // A single-part remainder simply replaces the centerline's shape.
                        if (oldCenterlineShapeAsCollection == null || oldCenterlineShapeAsCollection.GeometryCount <= 1)
                        {
                            centerlineShapeUpdates.Add(fid, oldCenterlineShape);
                        }
                        else
                        {
                            // Sequences of every centerline in the batch are read in one query and
                            // cached for the multi-part handling.
                            if (origClsList == null)
                            {
                                origClsList = this.ReadCenterlineSequences(clRoadwayIds);
                                clInsertCursor = this._lrs.CenterlineFeatureClass.Insert(true);
                                comReleaser.ManageLifetime(clInsertCursor);
                                clFeatureBuffer = this._lrs.CenterlineFeatureClass.CreateFeatureBuffer();
                                comReleaser.ManageLifetime(clFeatureBuffer);
                                clsInsertCursor = this._lrs.CenterlineSequenceTable.Insert(true);
                                comReleaser.ManageLifetime(clsInsertCursor);
                                clsRowBuffer = this._lrs.CenterlineSequenceTable.CreateRowBuffer();
                                comReleaser.ManageLifetime(clsRowBuffer);
                            }

                            this.DealWithMultiPartCenterline(oldCenterlineShape, origClFeature, origClsList, clInsertCursor, clFeatureBuffer, clsInsertCursor, clsRowBuffer);
                        }
                    }
                }

                // Deletions run before shape updates. Both helpers empty their input collections
                // when they have run.
                this.DeleteOriginalCenterlines(objectIdsToDelete);
                this.UpdateOriginalCenterlineShapes(centerlineShapeUpdates);

                // Flushes the inserts made for multi-part remainders. Both cursors are created
                // together, so both are null or both are set.
                if (clInsertCursor != null && clsInsertCursor != null)
                {
                    clInsertCursor.Flush();
                    clsInsertCursor.Flush();
                }

                // Releases the union geometries built by UpdateOriginalCenterlines now that they
                // have been used.
                for (int i = 0; i < centerlineShapesToUpdate.Count; i++)
                {
                    centerlineShapesToUpdate.ElementAt(i).Value.FinalReleaseComObject();
                }

                // Emptied so the caller's dictionary collects the next batch from scratch.
                centerlineShapesToUpdate.Clear();
            }
        }

        /// <summary>
        /// Deletes the centerline features with the listed object ids through one IN query, then
        /// empties the list. A null or empty list is a no-op.
        /// </summary>
        private void DeleteOriginalCenterlines(List<int> clObjectIds)
        {
            if (clObjectIds == null || clObjectIds.Count == 0)
            {
                return;
            }

            using (ComReleaser comReleaser = new ComReleaser())
            {
                QueryFilterClass queryFilter = new QueryFilterClass
                                                   {
                                                       WhereClause = ""
                                                   };
                for (int i = 0; i < clObjectIds.Count; i++)
                {
                    if (i == clObjectIds.Count - 1)
                    {
                        queryFilter.WhereClause = this._lrs.FieldNames.Centerline.ObjectId + " IN (" + queryFilter.WhereClause + clObjectIds[i] + ")";
                    }
                    else
                    {
                        queryFilter.WhereClause = queryFilter.WhereClause + clObjectIds[i] + ",";
                    }
                }

                IFeatureCursor clCursor = this._lrs.CenterlineFeatureClass.Search(queryFilter, false);
                comReleaser.ManageLifetime(clCursor);
                IFeature clFeature;
                while ((clFeature = clCursor.NextFeature()) != null)
                {
                    // Each matching feature is deleted through the feature itself as the search
                    // cursor reaches it.
                    clFeature.Delete();
                }
            }

            clObjectIds.Clear();
        }

        /// <summary>
        /// Writes new shapes onto centerline features keyed by object id, using one IN query and an
        /// update cursor, then empties the dictionary. A null or empty dictionary is a no-op.
        /// </summary>
        private void UpdateOriginalCenterlineShapes(Dictionary<int, IGeometry> centerlineShapes)
        {
            if (centerlineShapes == null || centerlineShapes.Count == 0)
            {
                return;
            }

            using (ComReleaser comReleaser = new ComReleaser())
            {
                QueryFilterClass queryFilter = new QueryFilterClass
                                                   {
                                                       WhereClause = ""
                                                   };
                for (int i = 0; i < centerlineShapes.Count; i++)
                {
                    var kp = centerlineShapes.ElementAt(i);
                    if (i == centerlineShapes.Count - 1)
                    {
                        queryFilter.WhereClause = this._lrs.FieldNames.Centerline.ObjectId + " IN (" + queryFilter.WhereClause + kp.Key + ")";
                    }
                    else
                    {
                        queryFilter.WhereClause = queryFilter.WhereClause + kp.Key + ",";
                    }
                }

                IFeatureCursor clCursor = this._lrs.CenterlineFeatureClass.Update(queryFilter, false);
                comReleaser.ManageLifetime(clCursor);
                IFeature clFeature;
                while ((clFeature = clCursor.NextFeature()) != null)
                {
                    // The OID of the fetched feature looks up its new shape. Every fetched feature
                    // came from the dictionary's keys, so the lookup finds a shape.
                    clFeature.Shape = centerlineShapes[clFeature.OID];
                    clCursor.UpdateFeature(clFeature);
                }
            }

            centerlineShapes.Clear();
        }

        /// <summary>
        /// Gets i-th part of multi-part polyline.
        /// </summary>
        /// <param name="multiPartPolyline">source multipart polyline</param>
        /// <param name="index">index to get polyline part by.</param>
        /// <returns>Polyline part.</returns>
        private IPolyline GetPolylinePart(IPolyline multiPartPolyline, int index)
        {
            try
            {
                // A null or empty polyline is returned as passed in.
                if (multiPartPolyline == null || multiPartPolyline.IsEmpty)
                {
                    return multiPartPolyline;
                }
                int partCount = ((IGeometryCollection) multiPartPolyline).GeometryCount;
                // An index outside 0..partCount-1 returns the whole polyline instead of a part.
                if (index < 0 || index > partCount - 1)
                {
                    return multiPartPolyline;
                }

                IPolyline polylinePart = multiPartPolyline.Clone<IPolyline>();
                var geometryCollection = polylinePart as IGeometryCollection;
                // Parts before the index are removed, and then everything after the new first
                // part. Example with 4 parts and index 2: removing 2 from position 0 leaves parts
                // 2 and 3, and removing 1 from position 1 leaves part 2. Index 3 needs only the
                // first removal, and index 0 only the second.
                if (index > 0) // remove beginning parts
                {
                    geometryCollection.RemoveGeometries(0, index);
                }
                if (index < partCount - 1) // remove after
                {
                    geometryCollection.RemoveGeometries(1, geometryCollection.GeometryCount - 1);
                }
                return polylinePart;
            } catch (Exception)
            {
            }

            // Any exception during the cloning or removal is swallowed and null is returned.
            return null;
        }

        /// <summary>
        /// Reads CenterlineSequence features.
        /// </summary>
        /// <param name="whereClause">Where clause.</param>
        /// <returns>List of rows</returns>
        private List<IRow> ReadCenterlineSequences(string whereClause)
        {
            List<IRow> clsRows = new List<IRow>();
            // An empty or null clause runs no query and yields an empty list rather than reading
            // the whole table.
            if (!string.IsNullOrEmpty(whereClause))
            {
                using (ComReleaser comReleaser = new ComReleaser())
                {
                    IQueryFilter clsQueryFilter = new QueryFilterClass();
                    clsQueryFilter.WhereClause = whereClause;
                    ICursor clsCursor = this._lrs.CenterlineSequenceTable.Search(clsQueryFilter, false);
                    comReleaser.ManageLifetime(clsCursor);
                    IRow clsRow;
                    while ((clsRow = clsCursor.NextRow()) != null)
                    {
                        clsRows.Add(clsRow);
                    }
                }
            }
            return clsRows;
        }

        /// <summary>
        /// Splits one centerline whose remainder has several parts. Part 0 becomes the feature's
        /// new shape and is stored at once. Each further part is inserted as a new centerline with
        /// a fresh roadway GUID, and every sequence row of the old roadway is copied onto it.
        /// Example: three parts give the feature part 0 plus two new centerlines, and each new
        /// centerline gets copies of all of the old roadway's sequences. The inserts are buffered
        /// and flushed by the caller.
        /// </summary>
        private void DealWithMultiPartCenterline(
            IPolyline multiPartPolyline, 
            IFeature origClFeature,
            List<IRow> clsRowsCache,
            IFeatureCursor clInsertCursor, IFeatureBuffer clFeatureBuffer, ICursor clsInsertCursor, IRowBuffer clsRowBuffer)
        {
            int clRoadwayIdIndex = this._lrs.CenterlineFeatureClass.FindField(this._lrs.FieldNames.Centerline.RoadwayId);
            int clsFromDateIndex = this._lrs.CenterlineSequenceTable.FindField(this._lrs.FieldNames.CenterlineSequence.FromDate);
            int clsToDateIndex = this._lrs.CenterlineSequenceTable.FindField(this._lrs.FieldNames.CenterlineSequence.ToDate);
            int clsRoadwayIdIndex = this._lrs.CenterlineSequenceTable.FindField(this._lrs.FieldNames.CenterlineSequence.RoadwayId);
            int clsNetworkIdIndex = this._lrs.CenterlineSequenceTable.FindField(this._lrs.FieldNames.CenterlineSequence.NetworkId);
            int clsRouteIdIndex = this._lrs.CenterlineSequenceTable.FindField(this._lrs.FieldNames.CenterlineSequence.RouteId);
            List<IRow> origClsList;
            // A centerline without a roadway GUID has no sequences to copy; its extra parts are
            // still inserted as new centerlines.
            if (origClFeature.Value[clRoadwayIdIndex].ToGuid() != Guid.Empty)
            {
                origClsList = clsRowsCache.Where(r => r.Value[clsRoadwayIdIndex].ToGuid()
                                                    == origClFeature.Value[clRoadwayIdIndex].ToGuid()).ToList();
            } else
            {
                origClsList = new List<IRow>();
            }

            int parts = ((IGeometryCollection) multiPartPolyline).GeometryCount;
            for (int iPart = 0; iPart < parts; iPart++)
            {
                var alteredPolyline = this.GetPolylinePart(multiPartPolyline, iPart);
                if (iPart == 0)
                {
                    // Store writes the shortened shape of the existing feature immediately instead
                    // of going through the insert cursor.
                    origClFeature.Shape = alteredPolyline;
                    origClFeature.Store();
                } else
                {
                    Guid newGuid = Guid.NewGuid();
                    clFeatureBuffer.Value[clRoadwayIdIndex] = newGuid.ToBracketedUpperCaseString();
                    clFeatureBuffer.Shape = alteredPolyline;
                    clInsertCursor.InsertFeature(clFeatureBuffer);
                    foreach (var cs in origClsList)
                    {
                        clsRowBuffer.Value[clsFromDateIndex] = cs.Value[clsFromDateIndex];
                        clsRowBuffer.Value[clsToDateIndex] = cs.Value[clsToDateIndex];
                        clsRowBuffer.Value[clsRoadwayIdIndex] = newGuid.ToBracketedUpperCaseString();
                        clsRowBuffer.Value[clsNetworkIdIndex] = cs.Value[clsNetworkIdIndex];
                        clsRowBuffer.Value[clsRouteIdIndex] = cs.Value[clsRouteIdIndex];
                        clsInsertCursor.InsertRow(clsRowBuffer);
                    }
                }
            }
        }

        private void gp_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var gpResult = e.GPResult;
            var progressChangedType = e.ProgressChangedType;
        }

        private void gp_MessagesCreated(object sender, MessagesCreatedEventArgs e)
        {
            IGPMessages gpMessages = e.GPMessages;
            if (gpMessages.Count > 0)
            {
                for (int iM = 0; iM < gpMessages.Count; iM++)
                {
                    IGPMessage aMessage = gpMessages.GetMessage(iM);
                }
            }
        }        

        /// <summary>
        /// Checks for complex roundabouts.  The definition of a complex roundabout is 2 or more path objects contained within a
        /// polyline geometry that when considered individually represent a non-complex roundabout.
        /// general example of a complex roundabout:
        ///        +-b-+
        ///       /     \
        ///      /       \
        ///     a*--------*c *-d
        ///     
        /// both paths <a,b> & <a,c> are individually non-complex roundabouts sharing a common endpoint <a>, so that a complex polyline is created:
        /// {<a,b>, <a,c>, <c,d>}  // notice path <c,d> which is a simple line segment that connects both path objects representing the non-complex roundabouts.
        /// </summary>
        /// <param name="polyline">multi-part polyline</param>
        /// <returns><c>True</c> if the from point and the to point of every path each match exactly one endpoint of the other paths</returns>
        private bool IsComplexRoundabout(IPolyline polyline)
        {
            try
            {
                IGeometryCollection multipartPolyline = polyline as IGeometryCollection;

                // A polyline with fewer than two paths cannot be a complex roundabout; the
                // single-loop case is tested separately by the caller.
                if (multipartPolyline == null || multipartPolyline.GeometryCount < 2)
                {
                    return false;
                }

                // Every path is compared with every other path, so the cost grows with the square
                // of the path count.
                for (int i = 0; i < multipartPolyline.GeometryCount; i++)
                {
                    IPath pa = multipartPolyline.Geometry[i] as IPath;
                    int fromPointCount = 0;
                    int toPointCount = 0;
                    for (int j = 0; j < multipartPolyline.GeometryCount; j++)
                    {
                        if (j != i)
                        {
                            IPath pb = multipartPolyline.Geometry[j] as IPath;
                            if (((IRelationalOperator) pa.FromPoint).Equals(pb.FromPoint))
                            {
                                fromPointCount++;
                            }

                            if (((IRelationalOperator) pa.FromPoint).Equals(pb.ToPoint))
                            {
                                fromPointCount++;
                            }

                            if (((IRelationalOperator) pa.ToPoint).Equals(pb.FromPoint))
                            {
                                toPointCount++;
                            }

                            if (((IRelationalOperator) pa.ToPoint).Equals(pb.ToPoint))
                            {
                                toPointCount++;
                            }
                        }
                    }

                    // Each path's from point and to point must each match exactly one endpoint of
                    // the other paths. Example: paths a→c and c→a give each from point one match
                    // and each to point one match, so the result is true. A path whose endpoint
                    // meets two other paths gives a count of 2 and the result is false.
                    if (fromPointCount != 1 || toPointCount != 1)
                    {
                        return false;
                    }
                }

                return true;
            } catch (Exception ex)
            {
                // A failure during the comparison is logged, and the polyline is then treated as
                // not a roundabout.
                Logger.InfoException("IsComplexRoundabout() failed: " + ex.Message, ex);
            }
            return false;
        }

        #endregion

        #region Vars

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Name of the GUID column added to the scratch Intersect output; PopulateNewRoadwayGUIDs
        /// fills it and CopySplitCenterlines reads it.
        /// </summary>
        private const string NEW_ROADWAY_ID_GUID = "NewRoadwayIdGuid";
        /// <summary>
        /// Upper bound on entries per IN list and per batch of pending centerline updates, and the
        /// number of intersect rows handed to the copy helper at a time.
        /// </summary>
        private const int BATCH_SIZE = 500;

        /// <summary>
        /// Each stage constant below marks the start of a band of 100 progress positions;
        /// UpdateProgress adds 0–100 within the band.
        /// </summary>
        private const int NumberOfProgressSteps = 800;
        private const int ExtractingCommonCenterlinesStep = 100;
        private const int ProcessingRoundaboutsStep = 200;
        private const int UpdatingOriginalCenterlinesStep = 300;
        private const int CopyingSplitCenterlinesStep = 400;
        private const int DeletingUnusedCenterlineSequenceStep = 500;
        private const int FixingSelfClosingLoopsStep = 600;
        private const int FinalizingTransactionStep = 700;
        private const int DoneStep = 800;

        private Lrs _lrs;
        private string _errorMsg = string.Empty;
        /// <summary>
        /// Filled by UpdateOriginalCenterline when a centerline is deleted, and read by
        /// DeleteUnusedCenterlineSequences.
        /// </summary>
        private List<Guid> _deletedCenterlineGUIDs;
        /// <summary>
        /// Intersect OID mapped to source roadway GUID. Filled by PopulateNewRoadwayGUIDs and read
        /// by FixRoundaboutShapes.
        /// </summary>
        private Dictionary<int, Guid> _roundabouts;
        /// <summary>
        /// Created at the start of each run and set to null when the dialog is hidden. The stages
        /// use its TrackCancel and StepProgressor while it exists.
        /// </summary>
        private ProgressDialogObjects _pdo;

        #endregion
    }      
    
}

/*
 * Merges two or more selected centerline features of one LRS into single features and edits the
 * centerline sequence table so that routes refer only to the roadway ids that remain. OnClick
 * pauses the centerline and editor event listeners, picks the visible centerline layer of the
 * active LRS (or of the only visible LRS), checks the selection and passes it to mergeCenterlines.
 * mergeCenterlines reads each selected feature's roadway id and comparable attributes, fetches the
 * matching sequence rows in chunks, and asks findRoadwayIdsToMerge which roadway ids share a
 * route, network and time slice. After route locks are acquired,
 * updateCenterlineAndCenterlineSequence unions each group's geometries into one retained feature
 * and deletes the other features and their sequence rows inside one editor operation. That method
 * uses the editor reference captured when the Enabled property was last read.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.Listeners;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using FieldNames = ESRI.Solutions.AdvancedLRS.Core.FieldNames;
using ESRI.Solutions.AdvancedLRS.UI;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.Utils;

namespace ESRI.Solutions.RoadsAndHighways.UI.Tools
{
    #region MergeCenterlinesCmd

    /// <summary>
    /// The Merge centerlines command lets the end user select two or more centerline features and merges them to form one centerline feature.
    /// </summary>
    [Guid("A41965B4-C778-42E6-9A6D-23C8B635FCF9")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.RoadsAndHighways.UI.Tools.MergeCenterlinesCmd")]
    [ComVisible(true)]
    public sealed class MergeCenterlinesCmd : BaseCommand
    {
        /// <summary>
        /// Set from the hook in OnCreate, and every other member reads it, so OnCreate must run
        /// before Enabled, OnClick or the extension property are used.
        /// </summary>
        private IApplication _application;
        /// <summary>
        /// Largest number of values placed in one SQL "in (...)" list. Fetches and deletes split
        /// their id lists into chunks of this size, so 1,203 ids run as 500, 500 and 203.
        /// </summary>
        private const int _numItemsPerLoop = 500;
        /// <summary>
        /// Assigned each time the framework reads Enabled. updateCenterlineAndCenterlineSequence
        /// uses it to start, abort and stop the edit operation.
        /// </summary>
        private IEditor2 _editor;
        private IHighwaysToolsShared _highwayToolsExtension;

        #region COM Registration Function(s)

        /// <summary>
        /// Runs during COM registration so that the command is also added to the ArcMap command
        /// category.
        /// </summary>
        [ComRegisterFunction]
        [ComVisible( false )]
        private static void RegisterFunction( System.Type registerType )
        {
            ArcGISCategoryRegistration( registerType );
        }

        [ComUnregisterFunction]
        [ComVisible( false )]
        private static void UnregisterFunction( System.Type registerType )
        {
            ArcGISCategoryUnregistration( registerType );
        }

        /// <summary>
        /// Builds the registry key of this class's CLSID, with the GUID in braces, and registers it
        /// in the ArcMap commands component category.
        /// </summary>
        private static void ArcGISCategoryRegistration( System.Type registerType )
        {
            string regKey = string.Format( "HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID );
            MxCommands.Register( regKey );
        }

        /// <summary>
        /// Mirror of ArcGISCategoryRegistration: removes the same CLSID key from the category when
        /// the class is unregistered.
        /// </summary>
        private static void ArcGISCategoryUnregistration( System.Type registerType )
        {
            string regKey = string.Format( "HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID );
            MxCommands.Unregister( regKey );
        }

        #endregion

        /// <summary>
        /// Looked up from the application on first use and cached. A null result is not cached, so
        /// the lookup is tried again on the next read.
        /// </summary>
        private IHighwaysToolsShared HighwaysToolsExtension
        {
            get
            {
                if( this._highwayToolsExtension == null )
                    this._highwayToolsExtension = this._application.GetHighwaysToolsSharedExt();
                return this._highwayToolsExtension;
            }
        }

        /// <summary>
        /// Sets the category, caption, status message, tooltip, name and 16-pixel bitmap that the
        /// framework shows for the command. The caption and the tooltip use the same resource
        /// string.
        /// </summary>
        public MergeCenterlinesCmd()
        {
            this.m_category = "Roads and Highways";
            this.m_caption = Properties.Resources.MergeCenterlines;
            this.m_message = Properties.Resources.MergeCenterlinesCommandMessage;
            this.m_toolTip = Properties.Resources.MergeCenterlines;
            this.m_name = "Roads and HighwaysMergeCenterlinesTool";
            this.m_bitmap = Properties.Resources.MergeCenterlines16;
        }

        #region Overridden class methods

        /// <summary>
        /// Ignores m_enabled; the answer comes from CommandUtils.CanEnableCenterlineEditingTool.
        /// Reading this property also refreshes _editor.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                this._editor = this._application.GetEditor();
                return CommandUtils.CanEnableCenterlineEditingTool( this._application, this.HighwaysToolsExtension );
            }
        }

        /// <summary>
        /// Occurs when this command is created
        /// </summary>
        /// <param name="hook">Instance of the application</param>
        public override void OnCreate( object hook )
        {
            // m_enabled is true only for an ArcMap hook. Without a map document or a focus map,
            // the method stops before removing any graphics.
            this._application = hook as IApplication;
            this.m_enabled = hook is IMxApplication;
            IMxDocument mxDocument = this._application.Document as IMxDocument;

            if( mxDocument == null )
                return;

            IMap map = mxDocument.FocusMap;

            if( map == null )
                return;

            // Removes the graphics stored under two fixed keys from the focus map when the command
            // is created.
            map.RemoveGraphics( "B4646DCE-D512-4C3D-82D2-837BB16CD72B", true );
            map.RemoveGraphics( "6E3DD2C5-32BF-4CDA-9B1B-736BB0635586", true );
        }

        /// <summary>
        /// Called when the command is triggered in ArcMap
        /// </summary>
        public override void OnClick()
        {
            // Without the highways tools extension nothing can be merged, so the click is ignored.
            if( this.HighwaysToolsExtension == null )
                return;

            // The current pause flags are saved so the finally block restores them instead of
            // forcing them to false. A pause already set by a caller therefore stays in effect.
            bool pauseCenterlineEditChecksSetting = CenterlineEditListener.PauseListening;
            bool pauseMxDocListenerSetting = MxEditorEventsHandler.PauseListening;

            // disable loggings of centerline edits when processing
            CenterlineEditListener.PauseListening = true;
            MxEditorEventsHandler.PauseListening = true;

            try
            {
                // getCenterlineFeatureLayers keeps only visible centerline layers that have an
                // LRS, so an empty list means no such layer is visible.
                List<LrsFeatureLayer> centerlineLayers = this.getCenterlineFeatureLayers();

                if( centerlineLayers.IsEmpty() || !centerlineLayers.Any( obj => obj.FeatureLayer.Visible ) )
                {
                    MessageBox.Show( Properties.Resources.CenterlineLayerNotVisibleError, "Roads and Highways",
                                 MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
                    return;
                }

                // get centerline LRS feature layer
                LrsFeatureLayer centerlineFeatureLayer;
                // When the extension has an active LRS, the visible layer of that LRS is used. If
                // that layer is not among the visible ones, the user is told and nothing is
                // changed.
                if( this.HighwaysToolsExtension.Lrs != null )
                {
                    int layerPosition = centerlineLayers.FindIndex( obj => obj.Lrs == HighwaysToolsExtension.Lrs );
                    if( layerPosition < 0 )
                    {
                        MessageBox.Show( Properties.Resources.CenterlineLayerNotVisibleError, "Roads and Highways",
                                 MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
                        return;
                    }
                    centerlineFeatureLayer = centerlineLayers[layerPosition];
                }
                else
                {
                    // Without an active LRS, the command works only when all visible centerline
                    // layers belong to one LRS, and then the first of those layers is used.
                    List<Lrs> distinctLrs = centerlineLayers.Select( cl => cl.Lrs ).Distinct().ToList();
                    if( distinctLrs.Count > 1 )
                    {
                        MessageBox.Show( Properties.Resources.MoreThanOneLrsVisible, "Roads and Highways",
                                 MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
                        return;
                    }

                    centerlineFeatureLayer = centerlineLayers[0];
                }

                // Merging edits the centerline sequence table, so an unversioned sequence table
                // stops the command before any change is made.
                if( ( centerlineFeatureLayer.Lrs != null ) && centerlineFeatureLayer.Lrs.CenterlineSequenceTable.IsUnversioned() )
                {
                    MessageBox.Show( Properties.Resources.CenterlineSequenceTableUnversioned, "Roads and Highways",
                                 MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
                    return;
                }

                // get the selection on the centerline feature layer
                ISelectionSet selectionSet = ( (IFeatureSelection)centerlineFeatureLayer.FeatureLayer ).SelectionSet;
                if( selectionSet.Count < 2 ) // if less than 2 centerline features are selected, then raise error
                {
                    MessageBox.Show( Properties.Resources.SelectAtleastTwo, "Roads and Highways",
                                 MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
                    return;
                }

                // merge centerlines
                this.mergeCenterlines( centerlineFeatureLayer, selectionSet );

                //// Refresh The View
                ( this._application.Document as IMxDocument ).ActiveView.Refresh();

                ( (IFeatureSelection) ( centerlineFeatureLayer.FeatureLayer ) ).SelectionChanged();
            }
            finally
            {
                // Runs on every exit path, including early returns and exceptions, so the
                // listeners resume with their earlier settings.
                CenterlineEditListener.PauseListening = pauseCenterlineEditChecksSetting;
                MxEditorEventsHandler.PauseListening = pauseMxDocListenerSetting;
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Extracts the centerline feature layer(s) from map's feature layer
        /// </summary>
        private List<LrsFeatureLayer> getCenterlineFeatureLayers()
        {
            // Takes the LRS layers tracked by the Roads and Highways document events handler and
            // keeps the visible centerline layers that have an LRS.
            return this._application.GetRoadsAndHighwaysExtension().MxDocumentEventsHandler.LrsLayers.
                Where( cel => cel.EntityType == LrsEntityType.Centerline && cel.Lrs != null && cel.FeatureLayer.Visible ).ToList();
        }

        /// <summary>
        /// Drives the merge: reads the selection, checks attributes, finds groups of roadway ids to
        /// merge, locks the affected routes and writes the changes. Each early return shows a
        /// message and leaves the data unchanged, and the finally block hides the progress dialog
        /// on every exit.
        /// </summary>
        private void mergeCenterlines( LrsFeatureLayer centerlineFeatureLayer, ISelectionSet selectionSet )
        {
            // The progress range runs from 0 to 5 with a step of 1, and the progressor is stepped
            // after each phase.
            ProgressDialogObjects progressDialogObjects = new ProgressDialogObjects( Properties.Resources.MergingStatus, "", -1, false,
                HelperMethods.GetOwnerWindowHandle(this._application), esriProgressAnimationTypes.esriProgressGlobe );
            progressDialogObjects.StepProgressor.MinRange = 0;
            progressDialogObjects.StepProgressor.MaxRange = 5;
            progressDialogObjects.StepProgressor.Message = Properties.Resources.MergingStatus;
            progressDialogObjects.StepProgressor.StepValue = 1;

            try
            {
                // Message boxes in this method are owned by the process's main window so they
                // appear over ArcMap while the progress dialog is open.
                IWin32Window win32Window = new Win32WindowWrapper( Process.GetCurrentProcess().MainWindowHandle );

                using( ComReleaser careTaker = new ComReleaser() )
                {
                    // fetch the selected centerline features
                    IQueryFilter queryFilter = new QueryFilterClass();
                    // The ComReleaser releases the query filter and the cursor when the using
                    // block ends, including on an early return.
                    careTaker.ManageLifetime( queryFilter );

                    ICursor selectedItemsCursor;
                    // An empty query filter returns every selected row. The cursor is recycling,
                    // so a row is valid only until the next NextRow call.
                    selectionSet.Search( queryFilter, true, out selectedItemsCursor );
                    careTaker.ManageLifetime( selectedItemsCursor );

                    IRow row = null;
                    careTaker.ManageLifetime( row );
                    // fetch complete

                    progressDialogObjects.StepProgressor.Step();

                    // Maps each selected feature's object id to its roadway id. Several features
                    // may share one roadway id.
                    Dictionary<int, Guid> centerlines = new Dictionary<int, Guid>();
                    int centerlinesRoadwayIdIndex = centerlineFeatureLayer.FeatureLayer.FeatureClass.Fields.FieldIndex( centerlineFeatureLayer.Lrs.FieldNames.Centerline.RoadwayId );
                    // Freshly generated value used in place of a null roadway id. Every feature
                    // without a roadway id lands in one group, and this value is filtered out
                    // before the sequence table is queried.
                    Guid emptyRoadwayGuid = Guid.NewGuid();

                    // fetch selected features attributes
                    List<object> differentiatingAttributes = null;
                    // The first row's comparable attribute values become the reference. Every
                    // later row must match them, or the merge is cancelled with an error before
                    // anything is written.
                    while( ( row = selectedItemsCursor.NextRow() ) != null )
                    {
                        // Example: features with OIDs 10, 11 and 12, where 12 has no roadway id,
                        // give {10: A, 11: B, 12: empty marker}.
                        Guid? roadwayId = row.get_Value( centerlinesRoadwayIdIndex ).ToNullableGuid();
                        centerlines[row.OID] = roadwayId ?? emptyRoadwayGuid;

                        // validate that all users have selected similar attributes
                        if( differentiatingAttributes == null )
                            differentiatingAttributes = this.GetCenterlineAttributes( row, centerlineFeatureLayer.Lrs.FieldNames.Centerline );
                        else if( !this.CenterlineAttributesEqual( row, centerlineFeatureLayer.Lrs.FieldNames.Centerline, differentiatingAttributes ) )
                        {
                            MessageBox.Show( win32Window, Properties.Resources.AttributesError, "Roads and Highways",
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
                            return;
                        }
                    } // end while
                    progressDialogObjects.StepProgressor.Step();

                    //fetch centerline sequence rows corresponding to selected rows
                    progressDialogObjects.StepProgressor.Message = Properties.Resources.FetchDataStatus;
                    // Only real roadway ids are queried. Duplicates from features that share an id
                    // stay in the list.
                    List<CenterlineSequence> centerlineSequenceList = this.fetchCorrespondingCenterlineSequenceRows( centerlineFeatureLayer.Lrs,
                        centerlines.Values.Where( obj => obj != emptyRoadwayGuid ).Cast<Guid>().ToList() );

                    // Roadway ids that have at least one sequence row with a route id. Features
                    // whose roadway id is missing here, including all features with the empty
                    // marker, form the leftover group.
                    HashSet<Guid?> centerlinesInCenterlineSequence = centerlineSequenceList.Select( clSeq => clSeq.RoadwayId ).ToHashSet();
                    Dictionary<int, Guid> centerlinesNotInCenterlineSequence = centerlines
                        .Where( cl => !centerlinesInCenterlineSequence.Contains( cl.Value ) ).ToDictionary( kvp => kvp.Key, kvp => kvp.Value );

                    progressDialogObjects.StepProgressor.Step();

                    // create a list of roadwayIds that share boundaries between their start-end dates
                    //  e.g. { 1, 2 } means centerlines with roadwayIds 1 & 2 share boundaries during some time period
                    progressDialogObjects.StepProgressor.Message = Properties.Resources.AnalyzeCenterlinesStatus;
                    // Returns sets of roadway ids that fall in the same route, network and time
                    // slice. These sets are the groups that get merged.
                    List<HashSet<Guid>> commonRoadwayIds = this.findRoadwayIdsToMerge( centerlineSequenceList, progressDialogObjects );

                    // finally have a centerline feature or two that does not exist in centerline sequence
                    // add it to the result set
                    if( centerlinesNotInCenterlineSequence != null && centerlinesNotInCenterlineSequence.Count > 0 )
                        commonRoadwayIds.Add( centerlinesNotInCenterlineSequence.Values.ToHashSet() );

                    progressDialogObjects.StepProgressor.Step();
                    progressDialogObjects.StepProgressor.Message = Properties.Resources.UpdatingDBStatus;

                    // Example: the sequence-based groups [{A, B}] plus leftover {C} give [{A, B},
                    // {C}]. A leftover group with one real id is later skipped by
                    // updateCenterlineAndCenterlineSequence; a group holding only the empty marker
                    // is not.
                    if( !commonRoadwayIds.IsEmpty() )
                    {
                        // Collects the network and route of every sequence row whose roadway id is
                        // in any group, so those routes can be locked before editing. Rows without
                        // a network id are skipped.
                        HashSet<RouteIdentity> routesToLock = new HashSet<RouteIdentity>();
                        commonRoadwayIds.ForEach( roadwayIdSet =>
                        {
                            roadwayIdSet.ToList().ForEach( roadwayId =>
                            {
                                centerlineSequenceList.Where( clSeq => ( ( clSeq.RoadwayId == null ) ? false : ( clSeq.RoadwayId == roadwayId ) ) ).ToList().ForEach( clSeq =>
                                {
                                    if( clSeq.NetworkId.HasValue )
                                        routesToLock.Add( new RouteIdentity( clSeq.NetworkId.Value, clSeq.RouteId ) );
                                } );
                            } );
                        } );

                        string errorMessage = Properties.Resources.RoutesAssociatedToEditedCenterlineLockedByOther;
                        // If any route lock cannot be acquired, the merge stops before the edit
                        // operation begins, so no centerline or sequence row is changed.
                        if( !LockChecker.AcquireRouteLocks( win32Window, centerlineFeatureLayer.Lrs, routesToLock, errorMessage ) )
                        {
                            MessageBox.Show( win32Window, Properties.Resources.RouteLocksError, "Roads and Highways",
                                                     MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
                            return;
                        }
                        this.updateCenterlineAndCenterlineSequence( centerlineFeatureLayer.Lrs, commonRoadwayIds, centerlines, centerlineSequenceList, emptyRoadwayGuid );
                    }
                    else
                    {
                        // Reached only when there are no groups at all: no shared route time slice
                        // and no leftover features.
                        MessageBox.Show( win32Window, Properties.Resources.NoCommonCenterlinesToMerge, "Roads and Highways",
                                                     MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
                        return;
                    }

                    // Final progress step. DoEvents lets the dialog repaint before it is hidden.
                    if( ( progressDialogObjects != null ) && ( progressDialogObjects.StepProgressor != null ) )
                    {
                        progressDialogObjects.StepProgressor.Step();
                        Application.DoEvents();
                    }
                } // ComReleaser

            }
            finally
            {
                // Hides the dialog on every exit, including the early returns after message boxes.
                if( progressDialogObjects != null && progressDialogObjects.ProgressDialog != null )
                    progressDialogObjects.ProgressDialog.HideDialog();
            }
        }

        /// <summary>
        /// Reads the centerline sequence rows whose roadway id is in the given list, querying in
        /// chunks of _numItemsPerLoop ids. Rows with a blank route id are dropped so later grouping
        /// sees only rows tied to a route. An empty list gives zero chunks and an empty result.
        /// </summary>
        private List<CenterlineSequence> fetchCorrespondingCenterlineSequenceRows( Lrs lrs, List<Guid> roadwayIds )
        {
            using( ComReleaser cr = new ComReleaser() )
            {           
                // Example: 1,203 ids give ceil(1203 / 500) = 3 chunks, and the last chunk holds
                // 203 ids.
                int queryChunks = ( Math.Ceiling( roadwayIds.Count / (double)_numItemsPerLoop ) ).ToInt();
                List<CenterlineSequence> centerlineSequenceList = new List<CenterlineSequence>();

                for( int i = 0 ; i < queryChunks ; ++i )
                {
                    List<Guid> roadwayIdsSegment = roadwayIds.Skip( i * _numItemsPerLoop ).Take( _numItemsPerLoop ).ToList();
                    IQueryFilter queryFilter = new QueryFilterClass();
                    cr.ManageLifetime( queryFilter );
                    queryFilter.WhereClause = lrs.FieldNames.Centerline.RoadwayId + " in (" + roadwayIdsSegment.AsCommaSeparatedString<Guid>( 0, roadwayIdsSegment.Count, true, true ) + ")";

                    CenterlineSequenceRepository centerlineSequenceRepository = new CenterlineSequenceRepository( lrs, false );
                    List<CenterlineSequence> centerlineSequenceSegmentList = centerlineSequenceRepository.GetMultipleAsList( queryFilter, false, null, 100 );

                    // Rows with an empty or whitespace route id cannot be grouped by route. Once
                    // dropped, their roadway ids count as absent from the sequence table in
                    // mergeCenterlines.
                    centerlineSequenceSegmentList.RemoveAll( clSeq => string.IsNullOrWhiteSpace( clSeq.RouteId ) );
                    centerlineSequenceList.AddRange( centerlineSequenceSegmentList );

                    roadwayIdsSegment.Clear();
                }
                return centerlineSequenceList;
            } 
        }

        //----------------------------------------------------------------------
        // This method returns a nested list containing hashsets of all overlapping roads per
        // unique route + network id + date range combination
        //
        // e.g. [ { 1, 2 }, { 2, 3 } ] means that there are two unique route + network id + date range combinations
        //  So, centerlines with roadway ids 1 & 2 are part of one such combinations and overlaps in time boundaries
        //  Similarly, centerlines with roadway ids 2 & 3 are part of second luch combination and overlaps in time boundaries
        //----------------------------------------------------------------------
        public List<HashSet<Guid>> findRoadwayIdsToMerge( List<CenterlineSequence> centerlineSequenceList, ProgressDialogObjects progressDialogObjects )
        {
            // Empty input gives an empty list. Otherwise the sequences are first grouped into
            // route, network and time slice combinations by
            // projectCenterlineSequencesToRouteCenterlines.
            List<HashSet<Guid>> matchesList = new List<HashSet<Guid>>();

            if( centerlineSequenceList.IsEmpty() )
                return matchesList;

            List<RoutesAndAssociatedCenterlines> routesAndAssociatedCenterlinesList =
                this.projectCenterlineSequencesToRouteCenterlines( centerlineSequenceList );

            if( ( progressDialogObjects != null ) && ( progressDialogObjects.StepProgressor != null ) )
            {
                progressDialogObjects.StepProgressor.Step();
                progressDialogObjects.StepProgressor.Message = Properties.Resources.FindingMatchesStatus;
            }

            // exit the method if only single combination of unique route + network id + date range is found
            if( ( routesAndAssociatedCenterlinesList.Count == 1 ) )
            {
                // With a single combination, its roadway ids form the only group when there is
                // more than one id. A single id means there is nothing to merge.
                if( routesAndAssociatedCenterlinesList[0].RoadwayIds.Count > 1 )
                    matchesList.Add( routesAndAssociatedCenterlinesList[0].RoadwayIds );
                return matchesList;
            }

            // create a list containing intersection, differences and roadwayIds for easier analysis in next loop
            List<HashSet<Guid>> rhsLhsComparer = new List<HashSet<Guid>>();
            // Collects roadway ids found alone in a combination, an intersection or a difference.
            // Such an id is never merged and is stripped from every candidate group.
            HashSet<Guid> excludeList = new HashSet<Guid>();
            // Compares combination i (0 to Count-2) with combination j (1 to Count-1), which
            // includes pairs where i equals j and pairs seen in both orders. Each pair splits into
            // its intersection and two differences. Any part with two or more non-excluded ids
            // becomes a candidate group unless an equal set is already listed.
            for( int i = 0 ; i < ( routesAndAssociatedCenterlinesList.Count - 1 ) ; i++ )
            {
                HashSet<Guid> first = routesAndAssociatedCenterlinesList[i].RoadwayIds;
                if( first.Count == 1 )
                    excludeList.UnionWith( first );

                for( int j = 1 ; j < routesAndAssociatedCenterlinesList.Count ; j++ )
                {
                    HashSet<Guid> second = routesAndAssociatedCenterlinesList[j].RoadwayIds;
                    if( second.Count == 1 )
                        excludeList.UnionWith( second );

                    // analyse intersections found and accordingly carry out remaining calculations
                    HashSet<Guid> setIntersection = first.Intersect( second ).ToHashSet();
                    // Example: first {A, B, C} and second {B, C, D}, with nothing excluded. The
                    // intersection {B, C} becomes a candidate, while the differences {A} and {D}
                    // hold one id each and are added to excludeList.
                    setIntersection.RemoveWhere( obj => excludeList.Contains( obj ) );
                    // The SetEquals check keeps equal sets out of the candidate list as it grows.
                    // Distinct with DistinctItemComparer repeats this check at the end.
                    if( setIntersection.Count > 1 && !rhsLhsComparer.Exists( obj => obj.SetEquals( setIntersection ) ) )
                        rhsLhsComparer.Add( setIntersection );

                    // analyse differences found and accordingly carry out remaining calculations
                    HashSet<Guid> setDifferenceFirst = first.Except( second ).ToHashSet();
                    setDifferenceFirst.RemoveWhere( obj => excludeList.Contains( obj ) );
                    if( setDifferenceFirst.Count > 1 && !rhsLhsComparer.Exists( obj => obj.SetEquals( setDifferenceFirst ) ) )
                        rhsLhsComparer.Add( setDifferenceFirst );

                    HashSet<Guid> setDifferenceSecond = second.Except( first ).ToHashSet();
                    setDifferenceSecond.RemoveWhere( obj => excludeList.Contains( obj ) );
                    if( setDifferenceSecond.Count > 1 && !rhsLhsComparer.Exists( obj => obj.SetEquals( setDifferenceSecond ) ) )
                        rhsLhsComparer.Add( setDifferenceSecond );

                    // populate list of roadwayIds to avoid further analysis
                    if( setIntersection.Count == 1 )
                        excludeList.UnionWith( setIntersection );
                    // Ids excluded here also affect later pairs in the loop, because each new part
                    // is filtered against excludeList before it is considered.
                    if( setDifferenceFirst.Count == 1 )
                        excludeList.UnionWith( setDifferenceFirst );
                    if( setDifferenceSecond.Count == 1 )
                        excludeList.UnionWith( setDifferenceSecond );
                } // end inner for
            } // end outer for

            if( ( progressDialogObjects != null ) && ( progressDialogObjects.StepProgressor != null ) )
            {
                progressDialogObjects.StepProgressor.Step();
                Application.DoEvents();
            }

            // Strips excluded ids from the candidates already collected. This can leave groups of
            // one id, which excludes further ids, until a pass changes nothing.
            removeExcludedItems( rhsLhsComparer, excludeList );

            // only return distinct element he list, before returning
            return rhsLhsComparer.Distinct( new DistinctItemComparer() ).ToList();
        }

        /// <summary>
        /// Builds one entry per network, route and time slice, holding the roadway ids whose
        /// sequence rows cover that slice. The route's ranges are normalized first, and each
        /// sequence's own range is then cut into slices against them, so sequences A and B whose
        /// slices coincide share one entry {A, B}.
        /// </summary>
        private List<RoutesAndAssociatedCenterlines> projectCenterlineSequencesToRouteCenterlines( List<CenterlineSequence> centerlineSequenceList )
        {
            List<RoutesAndAssociatedCenterlines> routesAndAssociatedCenterlinesList =
                new List<RoutesAndAssociatedCenterlines>();
            // if several selected roadway records are part of the same route and network id and are more than 1 in number, then
            //      get the time period for that route and network id by taking the least of start dates and max of end dates as start and end dates
            //      project the selected roadway ids on this time period and fetch the attributes of the projected events
            //  We are now left with event attributes and projection begin/end
            foreach( int networkId in centerlineSequenceList.Where( clSeq => clSeq.NetworkId.HasValue ).Select( clSeq => clSeq.NetworkId.Value ).Distinct().ToList() )
                foreach( string routeId in centerlineSequenceList.Where( p => ( p.NetworkId == networkId ) ).Select( p => p.RouteId ).Distinct().ToList() )
                {
                    // Route ids are matched exactly here, while the lookup of an existing entry
                    // below ignores case.
                    IEnumerable<CenterlineSequence> centerlineSequences = centerlineSequenceList.Where(
                        p => ( p.NetworkId == networkId ) &&
                             ( p.RouteId == routeId ) );

                    List<TemporalRange> temporalRangesForRoute = this.getTemporalRangesForRoute( centerlineSequences );

                    foreach( CenterlineSequence centerlineSequence in centerlineSequences )
                    {
                        // A missing from date is read as DateTime.MinValue and a missing to date
                        // as DateTime.MaxValue, so an open range extends to that end of time.
                        DateTime from = centerlineSequence.FromDate ?? DateTime.MinValue;
                        DateTime to = centerlineSequence.ToDate ?? DateTime.MaxValue;
                        foreach( TemporalRange temporalRange in EventPersistenceManager.TimeSliceTemporalRangesWithRoute( temporalRangesForRoute, new TemporalRange( from, to ) ) )
                        {
                            // Adds the roadway id to the entry with the same network, route and
                            // slice, or creates that entry with this id as its first member.
                            int routesAndAssociatedCenterlinesIndex = routesAndAssociatedCenterlinesList.FindIndex(
                                obj => ( obj.NetworkId == centerlineSequence.NetworkId ) &&
                                obj.RouteId.Equals( centerlineSequence.RouteId, StringComparison.InvariantCultureIgnoreCase ) &&
                                    obj.TemporalRange.Equals( temporalRange ) );

                            if( routesAndAssociatedCenterlinesIndex < 0 )
                                routesAndAssociatedCenterlinesList.Add( new RoutesAndAssociatedCenterlines
                                {
                                    RouteId = centerlineSequence.RouteId,
                                    NetworkId = centerlineSequence.NetworkId ?? int.MinValue,
                                    TemporalRange = temporalRange,
                                    RoadwayIds = new HashSet<Guid> { centerlineSequence.RoadwayId.Value }
                                } );
                            else
                                routesAndAssociatedCenterlinesList[routesAndAssociatedCenterlinesIndex].RoadwayIds.Add( centerlineSequence.RoadwayId.Value );
                        } // end foreach( temporalRange )
                    } // end foreach( centerlineSequence )
                } // end foreach( routeid )

            return routesAndAssociatedCenterlinesList;
        }

        //----------------------------------------------------------------------
        // For every route  + networkid–termporalrange combination, we’ve to recalibrate the
        // temporal ranges of events to account for this route respecting temporal boundaries
        private List<TemporalRange> getTemporalRangesForRoute( IEnumerable<CenterlineSequence> centerlineSequences )
        {
            // Builds one range per sequence from its from and to dates as given, nulls included.
            // The list is passed through NormalizeTemporalRanges and becomes the route's reference
            // ranges.
            List<TemporalRange> list = new List<TemporalRange>();
            foreach( CenterlineSequence centerlineSequence in centerlineSequences )
            {
                TemporalRange temporalRange = new TemporalRange( centerlineSequence.FromDate, centerlineSequence.ToDate );
                list.Add( temporalRange );
            }
            list.NormalizeTemporalRanges();
            return list;
        }

        //--------------------------------------------------------------------
        // REMOVE ALL EXCLUDED ITEMS FROM MATCHLIST AND DETERMINE IF ONE MORE LOOP IS REQUIRED
        // - remove roadwayids from matchList where roawayid has been found in the exclusion list
        // - if a roadwayid after above step occurs as the only remaining item in match list, then we need another loop
        private static void removeExcludedItems( List<HashSet<Guid>> matchesList, HashSet<Guid> excludeList )
        {
            // Loops until a pass adds nothing to excludeList. Example: groups [{A, B}, {B, C}]
            // with A excluded. Pass one leaves {B}, so B is excluded and that group is dropped.
            // Pass two leaves {C}, so C is excluded. Pass three changes nothing, and the list ends
            // empty.
            bool oneMoreLoop = true;
            while( oneMoreLoop )
            {
                oneMoreLoop = false;
                // remove matches by exclusion list
                matchesList.ForEach( match => match.RemoveWhere( excludeList.Contains ) );

                // if individual match still has only one element, add them to exclusion list
                // and go for another loop
                matchesList.ForEach( match =>
                {
                    if( match.Count == 1 )
                    {
                        excludeList.UnionWith( match );
                        oneMoreLoop = true;
                    }
                } );

                // remove those matches with zero or one elements
                matchesList.RemoveAll( match => match.Count <= 1 );
            }
        }

        //----------------------------------------------------------------------
        // This method takes two things as input:
        //  - a nested list of all possible combinations of roadwayIds that could be merged or would make sense to merge
        //  - a hash table (basically list of key-value pairs) where roadway record object id is mapped to roadway id
        //  * Using the above two inputs determine as to which roadway record object ids should we have to retain
        //      and which should we delete
        //  * Update centerlines and centerline sequences for those gets to be retained
        //      and commit a delete for those that are supposed to be deleted
        //----------------------------------------------------------------------
        private void updateCenterlineAndCenterlineSequence( Lrs lrs, List<HashSet<Guid>> commonRoadwayIds,
            Dictionary<int, Guid> centerlines, List<CenterlineSequence> centerlineSequenceList, Guid emptyRoadwayIdGuid )
        {
            // A group is merged when it has two or more roadway ids, or when it is the single
            // empty-marker group. A group with one real roadway id is left untouched. All writes
            // happen in one editor operation, which is stopped under the command caption only if
            // every write succeeds.
            if( commonRoadwayIds.IsEmpty() )
                return;

            _editor.StartOperation();
            try
            {
                // OIDs are collected across all groups so the deletes run once, after every merged
                // geometry is saved.
                CenterlineRepository centerlineRepository = new CenterlineRepository( lrs, false );
                HashSet<int> oidsToDelete = new HashSet<int>();
                HashSet<int> centerlineSequenceOIDsToDelete = new HashSet<int>();

                foreach( HashSet<Guid> commonRoadwayIdSet in commonRoadwayIds )
                {
                    List<Guid> roadwayIds = commonRoadwayIdSet.ToList();

                    if( ( roadwayIds.Count > 1 ) || ( ( roadwayIds.Count == 1 ) && roadwayIds[0] == emptyRoadwayIdGuid ) )
                    {
                        Centerline centerlineForGeometryAndAttribs = null;

                        // fetch all geometries that match corresponding roadway ids
                        List<IPolyline> polylineList = new List<IPolyline>();
                        // OIDs of the selected features whose roadway id is in this group. The
                        // first feature fetched keeps its attributes and receives the merged
                        // shape.
                        List<int> sameRoadwayIdCenterline = centerlines.Where( cl => roadwayIds.Contains( cl.Value ) ).Select( p => p.Key ).ToList();
                        for( int i = 0 ; i < sameRoadwayIdCenterline.Count ; i++ )
                        {
                            int oid = sameRoadwayIdCenterline[i];
                            // Each feature is read by OID through the repository as a Centerline
                            // object, and its Shape and ObjectId are used below.
                            Centerline centerline = centerlineRepository.GetSingleByObjectId( oid );
                            if( i == 0 )
                                centerlineForGeometryAndAttribs = centerline;

                            // Features with no shape or an empty shape take no part in the union,
                            // but they are still deleted unless they are the retained feature.
                            if( ( centerline.Shape != null ) && !centerline.Shape.IsEmpty )
                                polylineList.Add( centerline.Shape as IPolyline );
                        }

                        // union the polylines
                        IGeometry mergedPolyline = RouteGeometry.UnionPolylinesFast( polylineList,
                                    ( (IGeoDataset)lrs.CenterlineFeatureClass ).SpatialReference, true, true );

                        // update centerline polyline with the cascaded polyline
                        centerlineForGeometryAndAttribs.Shape = mergedPolyline;
                        // The retained feature keeps its own roadway id and its other attributes;
                        // only its shape changes.
                        centerlineRepository.Update( centerlineForGeometryAndAttribs );

                        // except for one record with which we had started with, all other records have to be deleted
                        sameRoadwayIdCenterline.Remove( centerlineForGeometryAndAttribs.ObjectId );
                        // Every other feature of the group is queued for deletion. Example: group
                        // {A, B} with OIDs 10 (A) and 11 (B) keeps OID 10 with the union of both
                        // shapes and deletes OID 11.
                        oidsToDelete.UnionWith( sameRoadwayIdCenterline );

                        // delete all centerline sequences that reference a centerline other than the retained one
                        foreach( Guid roadwayId in roadwayIds )
                        {
                            // Sequence rows of every other roadway id in the group are deleted, so
                            // routes refer only to the retained feature's roadway id. In the
                            // example, the rows of B are deleted and the rows of A stay. When the
                            // retained feature has no roadway id, no sequence row is deleted for
                            // the group.
                            if( centerlineForGeometryAndAttribs.RoadwayId != null )
                            {
                                // this centerline sequence row holds reference for some other centerline row
                                if( roadwayId != centerlineForGeometryAndAttribs.RoadwayId.Value )
                                {
                                    List<CenterlineSequence> centerlineSeqListToBeDeleted = centerlineSequenceList.Where( obj => ( obj.RoadwayId != null ) &&
                                            ( obj.RoadwayId.Value == roadwayId ) ).ToList();
                                    if( !centerlineSeqListToBeDeleted.IsEmpty() )
                                    {
                                        centerlineSeqListToBeDeleted.ForEach( clSeq => centerlineSequenceOIDsToDelete.Add( clSeq.ObjectId ) );
                                    }
                                }
                            }
                        }
                    }
                }

                // Sequence rows are deleted before the centerline features they referenced.
                this.deleteRedundantCenterlineSequences( lrs, centerlineSequenceOIDsToDelete );
                this.deleteRedundantCenterlines( lrs, oidsToDelete );
            }
            catch
            {
                // A write that throws (a locked row, say) takes the whole operation back.
                _editor.AbortOperation();
                // Rethrows so the caller sees the failure, and StopOperation is not reached.
                throw;
            }

            _editor.StopOperation( Properties.Resources.MergeCenterlines );
        }

        /// <summary>
        /// Deletes centerline features by OID in chunks of _numItemsPerLoop, with one
        /// DeleteSearchedRows call and one OID "in" list per chunk. An empty set does nothing.
        /// </summary>
        private void deleteRedundantCenterlines( Lrs lrs, HashSet<int> oidsToDelete )
        {
            if( oidsToDelete.Count == 0 )
                return;

            using( ComReleaser rc = new ComReleaser() )
            {
                // Same chunk count as in the fetch: 501 OIDs give two deletes, of 500 and 1.
                int queryChunks = ( Math.Ceiling( oidsToDelete.Count / (double)_numItemsPerLoop ) ).ToInt();

                for( int i = 0 ; i < queryChunks ; i++ )
                {
                    List<int> oidsToDeleteForThisIteration =
                        oidsToDelete.Skip( i * _numItemsPerLoop ).Take( _numItemsPerLoop ).ToList();

                    IQueryFilter queryFilter = new QueryFilterClass();
                    rc.ManageLifetime( queryFilter );
                    queryFilter.WhereClause = lrs.CenterlineFeatureClass.OIDFieldName + " in (" +
                                    oidsToDeleteForThisIteration.ToList().AsCommaSeparatedString<int>( 0, oidsToDeleteForThisIteration.Count, false, true ) + ")";
                    ( (ITable)lrs.CenterlineFeatureClass ).DeleteSearchedRows( queryFilter );

                    oidsToDeleteForThisIteration.Clear();
                }
            }
        }

        /// <summary>
        /// Same chunked delete as deleteRedundantCenterlines, applied to the centerline sequence
        /// table.
        /// </summary>
        private void deleteRedundantCenterlineSequences( Lrs lrs, HashSet<int> oidsToDelete )
        {
            if( oidsToDelete.Count == 0 )
                return;

            using( ComReleaser rc = new ComReleaser() )
            {
                int queryChunks = ( Math.Ceiling( oidsToDelete.Count / (double)_numItemsPerLoop ) ).ToInt();

                for( int i = 0 ; i < queryChunks ; i++ )
                {
                    List<int> oidsToDeleteForThisIteration =
                        oidsToDelete.Skip( i * _numItemsPerLoop ).Take( _numItemsPerLoop ).ToList();

                    IQueryFilter queryFilter = new QueryFilterClass();
                    rc.ManageLifetime( queryFilter );
                    queryFilter.WhereClause = lrs.CenterlineSequenceTable.OIDFieldName + " in (" +
                                    oidsToDeleteForThisIteration.ToList().AsCommaSeparatedString<int>( 0, oidsToDeleteForThisIteration.Count, false, true ) + ")";
                    lrs.CenterlineSequenceTable.DeleteSearchedRows( queryFilter );

                    oidsToDeleteForThisIteration.Clear();
                }
            }
        }

        /// <summary>
        /// Collects, in field order, the values of editable fields other than geometry, blob,
        /// raster, XML and the roadway id field. These are the attributes that all selected
        /// features must share.
        /// </summary>
        private List<object> GetCenterlineAttributes( IRow centerline, FieldNames.CenterlineFieldNames centerlineFieldNames )
        {
            List<object> differentiatingAttributes = new List<object>();

            for( int i = 0 ; i < centerline.Fields.FieldCount ; i++ )
            {
                IField field = centerline.Fields.get_Field( i );

                if( field.Editable &&
                    ( field.Type != esriFieldType.esriFieldTypeGeometry ) &&
                    ( field.Type != esriFieldType.esriFieldTypeBlob ) &&
                    ( field.Type != esriFieldType.esriFieldTypeRaster ) &&
                    ( field.Type != esriFieldType.esriFieldTypeXML ) &&
                    !field.Name.IsEqual( centerlineFieldNames.RoadwayId, StringComparison.OrdinalIgnoreCase ) )
                {
                    differentiatingAttributes.Add( centerline.get_Value( i ) );
                }
            }

            return differentiatingAttributes;
        }

        /// <summary>
        /// Walks the fields with the same filter as GetCenterlineAttributes, so the nth kept field
        /// lines up with the nth stored value. Values are compared as nullable strings, and the
        /// first mismatch returns false.
        /// </summary>
        private bool CenterlineAttributesEqual( IRow centerline, FieldNames.CenterlineFieldNames centerlineFieldNames, List<object> centerlineAttributes )
        {
            // An empty reference list, which happens when no field passes the filter, counts as
            // equal.
            if( centerlineAttributes.IsEmpty() )
                return true;

            int attribIndex = -1;
            for( int i = 0 ; i < centerline.Fields.FieldCount ; i++ )
            {
                IField field = centerline.Fields.get_Field( i );

                if( field.Editable &&
                    ( field.Type != esriFieldType.esriFieldTypeGeometry ) &&
                    ( field.Type != esriFieldType.esriFieldTypeBlob ) &&
                    ( field.Type != esriFieldType.esriFieldTypeRaster ) &&
                    ( field.Type != esriFieldType.esriFieldTypeXML ) &&
                    !field.Name.IsEqual( centerlineFieldNames.RoadwayId, StringComparison.OrdinalIgnoreCase ) )
                {
                    ++attribIndex;
                    if( centerlineAttributes[attribIndex].ToNullableString() != centerline.get_Value( i ).ToNullableString() )
                        return false;
                }
            }

            return true;
        }

        #endregion

        #region private classes

        /// <summary>
        /// Holds one route, network and time slice combination and the roadway ids whose sequence
        /// rows fall in it.
        /// </summary>
        private class RoutesAndAssociatedCenterlines
        {
            public int NetworkId;
            public string RouteId;
            public TemporalRange TemporalRange;
            public HashSet<Guid> RoadwayIds;
        }

        /// <summary>
        /// Treats two sets as equal when they hold the same ids in any order, so Distinct drops
        /// repeated groups.
        /// </summary>
        private class DistinctItemComparer : IEqualityComparer<HashSet<Guid>>
        {
            #region IEqualityComparer<HashSet<Guid>> Members

            /// <summary>
            /// Equal counts plus every element of x being found in y mean the sets hold the same
            /// ids.
            /// </summary>
            public bool Equals( HashSet<Guid> x, HashSet<Guid> y )
            {
                // return true if both sets hold the same elements
                return ( ( x.Count == y.Count ) && x.ToList().TrueForAll( y.Contains ) );
            }

            public int GetHashCode( HashSet<Guid> obj )
            {
                // Starts from the first element's hash and XORs in the rest. An empty set gives
                // Int32.MinValue.
                int hashcode = Int32.MinValue;
                foreach( Guid guid in obj )
                {
                    if( hashcode == Int32.MinValue )
                        hashcode = guid.GetHashCode();
                    else
                        hashcode ^= guid.GetHashCode();
                }

                return hashcode;
            }

            #endregion
        }

        #endregion
    }
    #endregion
}

using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ALRS;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NLog;
using ESRI.ArcGIS.Framework;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI;
using ESRI.Solutions.AdvancedLRS.UI.Forms;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using ESRI.Solutions.RoadsAndHighways.UI.Forms;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;
using LrsCoreResources = ESRI.Solutions.AdvancedLRS.Core.Properties.Resources;
using LrsUiResources = ESRI.Solutions.AdvancedLRS.UI.Properties.Resources;
using Redline = ESRI.Solutions.RoadsAndHighways.Core.Classes.Redline;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    /// <summary>
    /// Helper class to get features, overlaps and route locks for the activity forms.
    /// </summary>
    public static class UserInputForActivityFormHelper
    {


        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Verifies that source centerlines were selected for activities that need them - create, extend and realign
        /// </summary>
        /// <param name="ext"></param>
        /// <returns></returns>
        public static bool IsSourcGeoSet(IHighwaysToolsShared ext)
        {
            var sourceGeoSet = true;
            if (ext.ActivityType == ActivityTypes.CreateRoute || ext.ActivityType == ActivityTypes.ExtendRoute ||
                ext.ActivityType == ActivityTypes.RealignRoute)
            {
                if (ext.SelectedCenterlines == null || ext.SelectedCenterlines.Count == 0)
                {
                    sourceGeoSet = false;
                }


            }
            return sourceGeoSet;
        }



      



        /// <summary>
        /// Spatial query to find centerlines that touch a spatial point
        /// </summary>
        /// <param name="ext"></param>
        /// <param name="measurePt"></param>
        /// <returns></returns>
        private static List<Centerline>  SpatialQForRouteCenterlines(IHighwaysToolsShared ext, IPoint measurePt)
        {

            Lrs lrs = ext.Lrs;


            string routeId = ext.RedlineSelected.RouteId;

            int networkId = ext.Network.NetworkId;
            CenterlineRepository clRepos = ext.GetCenterlineRepository();
            CenterlineSequenceRepository clSeqRepos = ext.GetCenterlineSequenceRepository();
            
            // The search tolerance is ten times the XY tolerance, so a point that sits slightly
            // off a centerline's end vertex still intersects it. A tighter tolerance could find
            // nothing at a measure that falls on a junction.
            IQueryFilter selectFilter = ArcGISHelper.CreatePntSpQuery(lrs.CenterlineFeatureClass,
                measurePt, esriSpatialRelEnum.esriSpatialRelIntersects, null, ext.GetCpXyTolerance() * 10);

            // The spatial filter is limited to centerlines of this route. A point at a junction
            // can touch several centerlines, so the list can hold more than one.
            List<Centerline> listCls = clRepos.GetMultipleByRouteId(networkId, routeId, selectFilter);
            // The filter is a COM object and is released as soon as the query has run. It must not
            // be reused after this line.
            selectFilter.ReleaseComObject();

            // Returns null, not an empty list, when nothing touches the point. Callers must check
            // for both.
            if (listCls == null || listCls.Count == 0)
            {
                return null;
            }

            // Each sequence row links a roadway id to the route. A sequence row with a null
            // RoadwayId is skipped.
            List<CenterlineSequence> listClSeqs = clSeqRepos.GetMultipleByRouteId(networkId, routeId, true, null);

            var roadwayIdsForRoute = new List<System.Guid>();

            foreach (CenterlineSequence clSeq in listClSeqs)
            {
                if (clSeq.RoadwayId != null)
                {
                    roadwayIdsForRoute.Add(clSeq.RoadwayId.Value);
                }
            }
            // only centerlines for the correct roadwayIds
            var listRoutesCls = new List<Centerline>();

            foreach (Centerline cl in listCls)
            {
                if (cl.RoadwayId != null)
                {
                    // Drops centerlines that touch the point but whose roadway id has no sequence
                    // row on this route.
                    if (roadwayIdsForRoute.Contains(cl.RoadwayId.Value))
                    {
                        listRoutesCls.Add(cl);
                    }
                }
            }

            // sort them by order
            List<System.Guid> ordListClGuids = ClRepExtMethods.GetOrderClGuidList(clRepos, ext.PersistedNetworkFeatureClass, ext.Lrs, ext.Network,
                routeId, ext.RedlineSelected.EffectiveDate);
            var listClsOrd = new List<Centerline>();
            // The result follows the order of the ordered guid list, not the order the spatial
            // query returned. A guid with no matching centerline is skipped. Because Find returns
            // only the first match, each guid adds at most one centerline.
            foreach (var gd in ordListClGuids)
            {
                Centerline cl = listRoutesCls.Find(
                    delegate(Centerline cln) { return cln.RoadwayId == gd; });
                if (cl != null)
                {
                    listClsOrd.Add(cl);
                }
            }
            return listClsOrd;

        }

        /// <summary>
        /// Helper to find centerline(s) that touch points at Rl.RouteMeasure and Rl.RouteMeasure
        /// </summary>
        /// <param name="dataObject"></param>
        /// <param name="ext"></param>
        /// <returns>true if the qFirst success.</returns>

        public static bool PreProcHelperFindCenterlinesAtXy(ActivityDataObject dataObject, IHighwaysToolsShared ext)
        {
            

            Redline rl = ext.RedlineSelected;
            // get the centerline at each pt. measure

            List<Centerline> listClFirst = SpatialQForRouteCenterlines(ext, dataObject.PntOfFromM);
            // The message is shown before the to point is checked. When both ends fail, the user
            // sees two messages and then gets false.
            if (listClFirst == null || listClFirst.Count == 0)
            {
                MsgHelper.ShowProblemMesssage(string.Format(Resources.NoCenterlineFoundAtMValue, rl.FromMeasure),
                    "RoadsAndHighways");
            }


            List<Centerline> listClSecond = SpatialQForRouteCenterlines(ext, dataObject.PntOfToM);
            if (listClSecond == null || listClSecond.Count == 0)
            {
                MsgHelper.ShowProblemMesssage(string.Format(Resources.NoCenterlineFoundAtMValue, rl.ToMeasure),
                    "RoadsAndHighways");
            }
            if (listClFirst == null || listClFirst.Count == 0 || listClSecond == null || listClSecond.Count == 0)
            {
                return false;
            }


            // The lists are assigned only when both ends found centerlines. On failure the data
            // object keeps its earlier values.
            dataObject.CenterlinesAtFromPnt = listClFirst;
            dataObject.CenterlinesAtToPnt = listClSecond;

            // Lollipop - exclude redundant centerline at junction point for lollipop route
            ExcludeCenterlinesAtJunctionPointForLollipop(dataObject, ext);

            return true;
        }



        /// <summary>
        /// Helper method to get XYs at the RouteMeasure and error trap XY pt = .0.0
        /// </summary>
        /// <param name="name"></param>
        /// <param name="ext"></param>
        /// <param name="dataObject"></param>
        /// <returns></returns>
        public static bool PreProcHelperGetXyAtMValsX(ActivityDataObject dataObject, String name, IHighwaysToolsShared ext)
        {
            Redline rl = ext.RedlineSelected;
            
            // The final argument differs between the two calls: false for the from measure and
            // true for the to measure. Swapping them could pick the wrong side where two route
            // parts meet at the same measure.
            dataObject.PntOfFromM = CpQueryHelper.GetPointAtM(ext.Lrs, ext.PersistedNetworkFeatureClass, ext.Network, rl.RouteId,
                rl.FromMeasure, false, ext.TemporalDate);
            dataObject.PntOfToM = CpQueryHelper.GetPointAtM(ext.Lrs, ext.PersistedNetworkFeatureClass, ext.Network, rl.RouteId, rl.ToMeasure,
                true, ext.TemporalDate);

            // Each missing point gets its own message and return. If both are missing, only the
            // from-measure message is shown.
            if (dataObject.PntOfFromM == null)
            {
                MsgHelper.ShowInfoMesssage(string.Format(Resources.MeasureNotFoundOnRouteForFromMeasureValue, rl.RouteId, rl.FromMeasure), name);
                return false;
            }
            if (dataObject.PntOfToM == null)
            {
                MsgHelper.ShowInfoMesssage(string.Format(Resources.MeasureNotFoundOnRouteForToMeasureValue, rl.RouteId, rl.ToMeasure), name);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Helper method to get XYs at the RouteMeasure and error trap XY pt = .0.0
        /// </summary>
        /// <param name="dataObject"></param>
        /// <param name="name"></param>
        /// <param name="ext"></param>
        /// <param name="lrs"></param>
        /// <param name="network"></param>
        /// <param name="rl"></param>
        /// <param name="mRouteEventSource"></param>
        /// <returns></returns>
        public static bool PreProcHelperGetXyAtMVals(ActivityDataObject dataObject, String name, IHighwaysToolsShared ext,
            IFeatureClass  mRouteEventSource, Lrs lrs, Network network, Redline rl)
        {
            // Unlike the method above, this one uses the caller's event source and the redline's
            // effective date instead of the extension's temporal date.
            dataObject.PntOfFromM = CpQueryHelper.GetPointAtM(lrs, mRouteEventSource, network, rl.RouteId,
                rl.FromMeasure, false, rl.EffectiveDate);
            
            dataObject.PntOfToM = CpQueryHelper.GetPointAtM(lrs, mRouteEventSource, network, rl.RouteId, rl.ToMeasure,
                true, rl.EffectiveDate);

            // The swap runs before the null checks. After a swap, a null from point is reported
            // with the from-measure message, even though the null came from the to-measure query.
            if (CpQueryHelper.FlipGapEndpoints(ext, dataObject.PntOfFromM, dataObject.PntOfToM))
            {
                var pt = dataObject.PntOfToM;
                dataObject.PntOfToM = dataObject.PntOfFromM;
                dataObject.PntOfFromM = pt;
            }

            if (dataObject.PntOfFromM == null)
            {
                MsgHelper.ShowInfoMesssage(string.Format(Resources.MeasureNotFoundOnRouteForFromMeasureValue, rl.RouteId, rl.FromMeasure), name);
                return false;
            }
            if (dataObject.PntOfToM == null)
            {
                MsgHelper.ShowInfoMesssage(string.Format(Resources.MeasureNotFoundOnRouteForToMeasureValue, rl.RouteId, rl.ToMeasure), name);
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Check if an input will overlap along itself or another route
        /// </summary>
        /// <param name="ownerWindow">The owner window to be used with form.ShowDialog(owner)</param>
        /// <param name="ext">the application extension</param>
        /// <returns></returns>
        public static bool GetOverlapsForRetire(IWin32Window ownerWindow, IHighwaysToolsShared ext, IApplication application, ActivityDataObject dataObject)
        {
            PrioritizeRoutesModel model = new PrioritizeRoutesModel();
            model.RouteId = ext.RedlineSelected.RouteId;
            model.Network = ext.Network;
            model.FromMeasure = ext.RedlineSelected.FromMeasure;
            model.ToMeasure = ext.RedlineSelected.ToMeasure;
            model.LRS = ext.Lrs;
            model.TemporalViewDate = ext.TemporalDate;

            PrioritizeRoutesController controller = new PrioritizeRoutesController(model);
            controller.GetOverlaps();

            // Takes the route being edited out of its own overlap list, so only other routes, or
            // other stretches of the same route, are prioritised. The list this returns is not
            // used here, unlike in the realign method.
            controller.RemoveOriginalRoute();
            dataObject.Overlaps = model.Overlaps;
            //Any priorities that are not already set by rules must be provided by the user
            if (model.Overlaps != null && model.Overlaps.Count > 0)
            {
                // Rules run before the prompt decision, so only overlaps the rules leave without a
                // priority route can force the form to appear.
                controller.ApplyPriorityRules();

                bool showForm = model.Network.PromptPriorityWhenEditing;
                if (!showForm)
                {
                    //if edit prompt is off, still prompt if any priorities are not set
                    foreach (var overlap in model.Overlaps)
                    {
                        // A single overlap with no priority route is enough to show the form, even
                        // when prompting is turned off for the network.
                        if (overlap != null && string.IsNullOrEmpty(overlap.PriorityRouteId))
                        {
                            showForm = true;
                            break;
                        }
                    }
                }

                if (showForm)
                {
                    // If the Prioritization Form is shown, all routes must be locked.
                    PrioritizeRoutesForm frm = new PrioritizeRoutesForm(application);
                    frm.Model = model;
                    // Any result other than OK, including closing the window, cancels the
                    // activity.
                    DialogResult dialogResult = frm.ShowDialog();
                    if (dialogResult != DialogResult.OK)
                    {
                        return false;
                    }
                }
                else
                {
                    //The routes must be locked before continuing
                    if (!AcquireLocksForConcurrentRoutes(ownerWindow, model))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Check if an input will overlap along itself or another route for a Realingn activity
        /// </summary>
        /// <param name="ownerWindow">The owner window to be used with form.ShowDialog(owner)</param>
        /// <param name="ext">the application extension</param>
        /// <returns></returns>
        public static bool GetOverlapsForRealign(IWin32Window ownerWindow, IHighwaysToolsShared ext, IApplication application, ActivityDataObject dataObject)
        {
            PrioritizeRoutesModel model = new PrioritizeRoutesModel();
            model.RouteId = ext.RedlineSelected.RouteId;
            model.Network = ext.Network;
            // Realign checks overlaps over the split measures rather than the redline's from and
            // to measures used by retire.
            model.FromMeasure = ext.RedlineSelected.SplitFromMeasure;
            model.ToMeasure = ext.RedlineSelected.SplitToMeasure;
            model.LRS = ext.Lrs;
            model.TemporalViewDate = ext.TemporalDate;
            PrioritizeRoutesController controller = new PrioritizeRoutesController(model);
            controller.GetOverlaps();
            List<OverlappingRoutes> extraOverlaps = controller.RemoveOriginalRoute();
            dataObject.Overlaps = model.Overlaps;
            //Any priorities that are not already set by rules must be provided by the user
            if (model.Overlaps != null && model.Overlaps.Count > 0)
            {
                controller.ApplyPriorityRules();

                bool showForm = model.Network.PromptPriorityWhenEditing;
                if (!showForm)
                {
                    //if edit prompt is off, still prompt if any priorities are not set
                    foreach (var overlap in model.Overlaps)
                    {
                        if (overlap != null && string.IsNullOrEmpty(overlap.PriorityRouteId))
                        {
                            showForm = true;
                            break;
                        }
                    }
                }

                // The removed original-route entries are added back after the prompt decision.
                // They do not count toward forcing the form, but they are still in the model the
                // form or the lock step sees.
                if (extraOverlaps != null && extraOverlaps.Count > 0)
                {
                    controller.AddOriginalRoute(extraOverlaps);
                }

                if (showForm)
                {
                    // If the Prioritization Form is shown, all routes must be locked.
                    PrioritizeRoutesForm frm = new PrioritizeRoutesForm(application);
                    frm.Model = model;
                    DialogResult dialogResult = frm.ShowDialog();
                    if (dialogResult != DialogResult.OK)
                    {
                        return false;
                    }
                }
                else
                {
                    //The routes must be locked before continuing
                    if (!AcquireLocksForConcurrentRoutes(ownerWindow, model))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
 
        /// <summary>
        /// Attempt to lock a route for editing
        /// </summary>
        /// <param name="ownerWindow">The owner window to be used with form.ShowDialog(owner)</param>
        /// <param name="lockedRoutes">Set of routes that are locked by current user/version</param>
        /// <param name="lrs"></param>
        /// <param name="network"></param>
        /// <param name="routeId"></param>
        /// <param name="reconcileRequired"></param>
        /// <returns></returns>
        public static bool LockRoute(IWin32Window ownerWindow, HashSet<string> lockedRoutes, Lrs lrs, Network network, string routeId, out bool reconcileRequired)
        {
            reconcileRequired = false;
            try
            {
                // When conflict prevention is off, the route is still added to the set, so later
                // calls find it and return true at once.
                if (!lrs.ConflictPreventionEnabled)
                {
                    // Act as if route is locked
                    lockedRoutes.Add(routeId);
                    return true;
                }

                if (string.IsNullOrEmpty(routeId))
                {
                    return false;
                }

                // A route already in the set returns true without checking the database again. The
                // set has to be cleared if the version or user changes.
                if (lockedRoutes.Contains(routeId))
                {
                    // Route is already locked by current user/version
                    return true;
                }

                // Assume that we can't lock the route
                bool lockRoute = false;

                // See if the route can be locked by current user/version
                string blockingLockInfo;
                if (LrsRouteUtils.CanAcquireRouteLock(lrs, network, routeId, out blockingLockInfo, out reconcileRequired))
                {
                    // Can-acquire with no blocking info means no lock exists yet. In that case the
                    // route is only added to the set here; no lock is written.
                    if (string.IsNullOrEmpty(blockingLockInfo))
                    {
                        // Route can be locked by current user/version and no lock exists, so lock it
                        lockRoute = true;
                        lockedRoutes.Add(routeId);
                    }
                    else
                    {
                        // See if the Acquire Lock Prompt has been disabled
                        int? pvDoNotPrompt = RegistryHelper.GetRegistryKey("SOFTWARE\\EsriLocationReferencing", "DoNotPromptToAcquireLocks", 0);
                        // The prompt is skipped when the registry value exists and is non-zero. A
                        // missing key reads as prompting.
                        bool disablePrompt = pvDoNotPrompt.HasValue && pvDoNotPrompt.Value != 0;

                        if (!disablePrompt)
                        {
                            // Prompt user to see if they want to acquire the lock
                            AcquireLockPromptForm acquireLockpromptForm = new AcquireLockPromptForm(blockingLockInfo);
                            // The same flag is reused: a Yes answer is treated like a disabled
                            // prompt, so the acquire attempt below runs either way.
                            disablePrompt = acquireLockpromptForm.ShowDialog(ownerWindow) == DialogResult.Yes;
                        }

                        if (disablePrompt)
                        {
                            // User wants to attempt to acquire the lock, so see if it can be acquired by current user/version
                            string acquireLockError;
                            // This call can set reconcileRequired again, replacing the value from
                            // the check above.
                            if (LrsRouteUtils.TryAcquireRouteLock(lrs, network, routeId, out acquireLockError, out reconcileRequired))
                            {
                                // Acquire lock succeeded
                                lockRoute = true;
                                lockedRoutes.Add(routeId);
                            }
                            else
                            {
                                // Acquire lock failed, so display why and let user try again
                                MessageBox.Show(ownerWindow,
                                                acquireLockError,
                                                LrsUiResources.Info,
                                                MessageBoxButtons.OK,
                                                MessageBoxIcon.Asterisk);
                            }
                        }
                    }
                }
                else
                {
                    MessageBox.Show(ownerWindow,
                                    blockingLockInfo,
                                    LrsUiResources.Info,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Asterisk);
                }

                // If new lock has been acquired, refresh the table to display it
                if (lockRoute)
                {
                    // The locks table name is the schema prefix followed by Lrs_Locks. Example: a
                    // prefix of "gis." gives "gis.Lrs_Locks".
                    HelperMethods.RefreshAttributeTableView(lrs.UserSchemaPrefix + "Lrs_Locks");
                }

                return lockRoute;
            }
            catch (Exception ex)
            {
                // Redundant errors can be displayed for both reconcileRequired and LrsRouteUtils.CanAcquireRouteLock
                // so display message here instead for better error handling
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex, string.Format(Resources.AcquireLockErrorTitle, "Roads and Highways"));
                return false;
            }
        }

        /// <summary>
        /// Check if current user/version has a lock on a route, and display a message box if not
        /// </summary>
        /// <param name="ownerWindow">The owner window to be used with form.ShowDialog(owner)</param>
        /// <param name="lrs"></param>
        /// <param name="network"></param>
        /// <param name="routeId"></param>
        /// <returns></returns>
        public static bool UserHasRouteLock(IWin32Window ownerWindow, Lrs lrs, Network network, string routeId)
        {
            if (!lrs.ConflictPreventionEnabled)
            {
                // Act as if route is locked
                return true;
            }

            string blockingLockInfo;
            bool reconcileRequired;
            // Checks the lock state against the database every time; the local set of locked
            // routes is not consulted.
            if (LrsRouteUtils.CanAcquireRouteLock(lrs, network, routeId, out blockingLockInfo, out reconcileRequired) && 
                string.IsNullOrEmpty(blockingLockInfo))
            {
                return true;
            }

            // Display appropriate error message (should be reachable in rare cases because LockRoute should
            // have been previously called which would have displayed a similar error message but might not
            // have stopped the form from closing via OK button if messageboxIcon.Warning was specified)
            string message = Resources.CannotModifyRouteNoLock;

            // Display messages
            MessageBox.Show(ownerWindow,
                            message,
                            LrsUiResources.Info,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Asterisk);

            return false;
        }

        public static bool AcquireLocksForConcurrentRoutes(IWin32Window ownerWindow, PrioritizeRoutesModel model)
        {
            //Routes that have conflicts with other routes have already been locked, so only need to acquire additional routes when promoting a route
            if (model == null || model.LRS == null || model.Overlaps.IsEmpty())
            {
                return false;
            }
            if (!model.LRS.ConflictPreventionEnabled)
            {
                return true;
            }

            HashSet<RouteIdentity> lockRoutes = new HashSet<RouteIdentity>();
            foreach (var overlap in model.Overlaps)
            {
                // Only overlaps that name a priority route are locked. Duplicate route ids
                // collapse because a HashSet is used.
                if (!string.IsNullOrEmpty(overlap.PriorityRouteId))
                {   //promote specified
                    lockRoutes.Add(new RouteIdentity(model.Network.NetworkId, overlap.PriorityRouteId));
                }
            }

            IEnumerable<RouteLockState> allRouteLockStates;
            // Passing false defers a reconcile error until after the conflict-lock check, so a
            // blocking lock is reported first.
            if (CanAcquireRouteLocks(ownerWindow, model.LRS, lockRoutes, out allRouteLockStates, false))
            {
                if (TryAcquireRouteLocks(ownerWindow, model.LRS, lockRoutes, allRouteLockStates))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool CanAcquireRouteLocks(IWin32Window ownerWindow, Lrs lrs, HashSet<RouteIdentity> routesToLock, out IEnumerable<RouteLockState> allRouteLockStates, bool displayReconcileErrorFirst = true)
        {
            allRouteLockStates = null;
            try
            {
                // We really only care if user has a lock on the route we are trying to move since we update its events only.  
                //Any events referencing the route will continue to see route under any version because we expand to display 
                //routes we do not have lock on a concurrent routes in our version.

                // Locks are not currently used unless data is in SDE workspace, so don't need to retain locks for file geodatabases
                if (((IWorkspace)lrs.FeatureWorkspace).Type != esriWorkspaceType.esriRemoteDatabaseWorkspace)
                {
                    // Act as if routes are locked
                    return true;
                }

                // Make sure featureclasses are registered and versioned correctly
                string currentVersion;
                string errorMessage = string.Empty; 
                bool reconcileRequired;
                // Assignment inside the condition: the result is kept for the deferred message
                // below.
                if (reconcileRequired = LrsRouteUtils.ReconcileRequired(lrs, out currentVersion))
                {
                    // Try access the routes with our version anyway
                    errorMessage = string.Format(Resources.VersionValueReconcileRequiredBeforeAcquiringLockOnRoutesValue,
                                                 currentVersion, LockChecker.FormatRouteIds(routesToLock));
                    if (displayReconcileErrorFirst)
                    {
                        MessageBox.Show(ownerWindow,
                                        errorMessage,
                                        LrsUiResources.Info,
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Asterisk);
                        return false;
                    }
                }

                // Get lock state information (route locks and existing event locks) for all versions
                RouteLockRepository lockRepo = new RouteLockRepository(lrs.FeatureWorkspace, lrs.UserSchemaPrefix);
                allRouteLockStates = lockRepo.GetMultipleRouteLockStates(routesToLock);

                string sdeVersionName = ((IVersion2)lrs.FeatureWorkspace).VersionName;

                string blockingMessage;
                // When another user or version holds a conflicting lock, the user is asked whether
                // to view the details. Either answer returns false.
                if (allRouteLockStates.ConflictLockExists(lrs, sdeVersionName, out blockingMessage))
                {
                    errorMessage = String.Format(Resources.RouteDominanceRoutesValueLocksRequiredToUpdateEvents, LockChecker.FormatRouteIds(routesToLock), Environment.NewLine);
                    if (MessageBox.Show(ownerWindow, errorMessage, LrsUiResources.Info, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == System.Windows.Forms.DialogResult.Yes)
                    {
                        blockingMessage.ShowInNotepad();
                    }
                    return false;
                }

                // Only reached when the reconcile message was deferred and no conflicting lock was
                // found.
                if (reconcileRequired && !displayReconcileErrorFirst)
                {
                    MessageBox.Show(ownerWindow,
                                    errorMessage,
                                    LrsUiResources.Info,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Asterisk);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Errors are only logged here. The caller sees false with no message shown.
                Logger.ErrorException(ex.Message, ex);
                return false;
            }
        }

        private static bool TryAcquireRouteLocks(IWin32Window ownerWindow, Lrs lrs, HashSet<RouteIdentity> routesToLock, IEnumerable<RouteLockState> allRouteLockStates)
        {
            try
            {
                // Locks are not currently used unless data is in SDE workspace, so don't need to retain locks for file geodatabases
                if (((IWorkspace) lrs.FeatureWorkspace).Type != esriWorkspaceType.esriRemoteDatabaseWorkspace)
                {
                    // Act as if routes are locked
                    return true;
                }

                string windowsUserName = RouteLockState.GetWindowsUser();
                string version = ((IVersion2)lrs.FeatureWorkspace).VersionName;

                //Routes that still need a route lock for the current user/version
                IList<RouteIdentity> currentLocks = allRouteLockStates.GetRoutesWithoutExistingRouteLockForCurrentUser(routesToLock, version);
                // Nothing to acquire when the current user and version already hold every needed
                // lock. No prompt is shown in that case.
                if (currentLocks.IsEmpty())
                {
                    return true;
                }

                int? pvDoNotPrompt = RegistryHelper.GetRegistryKey("SOFTWARE\\EsriLocationReferencing", "DoNotPromptToAcquireLocks", 0);
                bool disablePrompt = pvDoNotPrompt.HasValue && pvDoNotPrompt.Value != 0;
                // Prompt user to see if they want to acquire route lock
                if (!disablePrompt)
                {
                    string message = String.Format(Resources.RouteDominanceLocksRequiredToUpdateEventsRoutesValueYesNo, LockChecker.FormatRouteIds(routesToLock));
                    AcquireLockPromptForm acquireLockpromptForm = new AcquireLockPromptForm(message);
                    if (acquireLockpromptForm.ShowDialog(ownerWindow) != DialogResult.Yes)
                    {
                        return false;
                    }
                }

                string errorMessage;
                string currentVersion;
                // Reconcile is checked again here because the version state can change while the
                // prompt is open.
                if (LrsRouteUtils.ReconcileRequired(lrs, out currentVersion))
                {
                    errorMessage = string.Format(Resources.VersionValueReconcileRequiredBeforeAcquiringLockOnRoutesValue, currentVersion, LockChecker.FormatRouteIds(routesToLock));
                    MessageBox.Show(ownerWindow,
                                    errorMessage,
                                    LrsUiResources.Info,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Asterisk);
                    return false;
                }

                List<RouteLock> routesToTryAcquire = new List<RouteLock>(currentLocks.Count);
                routesToTryAcquire.AddRange(currentLocks.Select(routeId => new RouteLock
                    {
                        NetworkId = routeId.NetworkId, RouteId = routeId.RouteId, EventFeatureClass = null, LockUser = windowsUserName, LockVersion = version, LockDateTime = DateTime.Now
                    }));

                RouteLockRepository lockRepo = new RouteLockRepository(lrs.FeatureWorkspace, lrs.UserSchemaPrefix);

                if (lockRepo.TryAcquireRouteLocks(routesToTryAcquire))
                {
                    // After route locks are acquired, the event locks they make redundant are
                    // removed. This happens only on success.
                    lockRepo.DeleteExtraEventLocks(allRouteLockStates, routesToTryAcquire);
                }
                else
                {
                    errorMessage = LrsCoreResources.OneOrMoreRoutesLocked;
                    MessageBox.Show(ownerWindow,
                                    errorMessage,
                                    LrsUiResources.Info,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Asterisk);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// very important!  Save the input T boxes into the Redline.
        /// </summary>
        /// <param name="application"></param>
        /// <param name="sourceRouteParametersModel"></param>
        /// <param name="targetRouteParametersModel"></param>
        /// <param name="routeIds"></param>
        /// <param name="activityType"></param>
        internal static void SaveInputValuesInTheRedline(IApplication application, RouteParametersModel sourceRouteParametersModel, RouteParametersModel targetRouteParametersModel, List<string> routeIds, ActivityTypes activityType)
        {
            // Does nothing when the shared extension is not the data-management extension.
            HighwayDataManagementExtension hwDataManagmentExt = application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;
            if (hwDataManagmentExt == null)
            {
                return;
            }
            Network network = hwDataManagmentExt.Network;
            Lrs lrs = hwDataManagmentExt.Lrs;

            Redline selectedRedline = null;
            if (hwDataManagmentExt.RedlineSelected == null)
            {
                // With no selected redline, a new one is built from the current LRS and network
                // and stored below as RedlineSelected2. RedlineSelected is left unchanged.
                selectedRedline = new Redline(null, lrs, network.FieldSeparator);
            }
            else
            {
                selectedRedline = hwDataManagmentExt.RedlineSelected;
            }

            // Recalibrate stores the lower and higher measures, so From is never greater than To
            // regardless of how the user typed them.
            if(activityType == ActivityTypes.CalibrateRoute)
            {
                
                selectedRedline.FromMeasure = sourceRouteParametersModel.LowerMeasure;
                selectedRedline.ToMeasure = sourceRouteParametersModel.HigherMeasure;

            }
            else
            {
                //below only for input T boxes that can be edited.
                selectedRedline.FromMeasure = sourceRouteParametersModel.FromMeasure;
                selectedRedline.ToMeasure = sourceRouteParametersModel.ToMeasure;

            }
            if (targetRouteParametersModel == null)
            {
                // Empty strings clear intersection measures left over from an earlier edit.
                selectedRedline.SetIntersectionFromM("");
                selectedRedline.SetIntersectionToM("");
            }
            else
            {
                selectedRedline.SetIntersectionFromM(targetRouteParametersModel.FromMeasure.ToString());
                selectedRedline.SetIntersectionToM(targetRouteParametersModel.ToMeasure.ToString());

            }

            selectedRedline.EffectiveDate = sourceRouteParametersModel.EffectiveDate;


            selectedRedline.RouteId = sourceRouteParametersModel.RouteId; 

            ICollection<IField> routeIdFields = hwDataManagmentExt.GetRouteIdFields();
            // Route ids are looked up in the network only when the route id is made of more than
            // one field and the caller supplied none. Otherwise the id is split by the network's
            // field rules.
            if (routeIds == null && network.GetRouteFieldNames(null).Count > 1)
            {
                routeIds = RouteUtils.GetRouteIds(lrs, network, hwDataManagmentExt.PersistedNetworkFeatureClass, hwDataManagmentExt.TemporalDate, sourceRouteParametersModel.RouteId);
            }
            if(routeIds == null)
            {
                routeIds = network.ParseRouteId(sourceRouteParametersModel.RouteId, routeIdFields);
            }
            selectedRedline.SetRouteIdAsList(routeIds);

            if (activityType == ActivityTypes.ReassignRoute)
            {
                // Reassign dereferences the target model without a null check, so a target model
                // is required for this activity type.
                selectedRedline.ReassignToRouteId = targetRouteParametersModel.RouteId;
                selectedRedline.SetFromReassignMeasure(targetRouteParametersModel.FromMeasure.ToString());
                selectedRedline.SetToReassignMeasure(targetRouteParametersModel.ToMeasure.ToString());
                selectedRedline.UpdateDownstreamRealign = targetRouteParametersModel.IsRecalibrateRouteDownstream;
            }
            else
            {
                //clear for non reassigns otherwise the history of this was showing on the process form...
                selectedRedline.ReassignToRouteId = "";
                selectedRedline.SetFromReassignMeasure("");
                selectedRedline.SetToReassignMeasure("");
            }

            // This flag always comes from the source model. Reassign also sets a separate
            // downstream flag from the target model.
            selectedRedline.UpdateDownstream = sourceRouteParametersModel.IsRecalibrateRouteDownstream;


            hwDataManagmentExt.RedlineSelected2 = selectedRedline;
        }

        /// <summary>
        /// Lollipop - handle special case of route with lollipop geometry. Split routes cases don't need this code.
        /// </summary>
        /// <param name="dataObject"></param>
        /// <param name="ext"></param>
        public static void ExcludeCenterlinesAtJunctionPointForLollipop(ActivityDataObject dataObject, IHighwaysToolsShared ext)
        {
            try
            {
                // Nothing to remove unless one end has several centerlines. Empty lists also
                // return here.
                if (dataObject.CenterlinesAtFromPnt.IsEmpty() || dataObject.CenterlinesAtToPnt.IsEmpty() ||
                    (dataObject.CenterlinesAtFromPnt.Count == 1 && dataObject.CenterlinesAtToPnt.Count == 1))
                {   // no centerlines to remove
                    return;
                }

                var repo = new NetworkRouteRepository(ext.Lrs, ext.Network.NetworkId) { TemporalViewDate = ext.TemporalDate };
                IPolyline polyline = repo.GetSingleByRouteId(ext.RouteId).Shape as IPolyline;
                IPolyline startPath, endPath;
                bool isCcw;

                if (!LollipopUtils.IsLollipop(polyline, out startPath, out endPath, out isCcw))
                {   // not a lollipop
                    return;
                }

                IPolyline lollipopPath;
                List<Centerline> lollipopCenterlines;
                // The junction end depends on the loop direction: the to point for
                // counter-clockwise, the from point for clockwise.
                if (isCcw && LollipopUtils.IsLollipopSharedPoint(polyline, dataObject.PntOfToM))
                {
                    lollipopPath = endPath;
                    lollipopCenterlines = dataObject.CenterlinesAtToPnt;
                }
                else if (!isCcw && LollipopUtils.IsLollipopSharedPoint(polyline, dataObject.PntOfFromM))
                {
                    lollipopPath = startPath;
                    lollipopCenterlines = dataObject.CenterlinesAtFromPnt;
                }
                else
                {   // Not a lollipop shared point
                    return;
                }

                IPoint testPoint = new PointClass();
                // Iterates backward so RemoveAt does not shift entries that have not been checked
                // yet.
                for (int i = lollipopCenterlines.Count - 1; i >= 0; i--)
                {
                    if (lollipopCenterlines[i].Shape is IPolyline centerlinePath)
                    {
                        testPoint.SetEmpty();
                        // Tests the midpoint, as a ratio of 0.5 along the centerline, so a
                        // centerline that only meets the loop path at its end is kept.
                        centerlinePath.QueryPoint(esriSegmentExtension.esriNoExtension, 0.5, true, testPoint);
                        if (testPoint.TouchesPolyline(lollipopPath, 0))
                        {   // Remove centerline
                            lollipopCenterlines.RemoveAt(i);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are logged at info level and swallowed. The lists then keep whatever
                // was removed before the error.
                Logger.InfoException("ExcludeCenterlinesAtJunctionPointForLollipop() failed: " + e.Message, e);
            }
        }
    }
}

/*
 * Holds the editing state that the roads-and-highways tools share: the chosen network feature
 * class, the LRS and network resolved from it, the selected redline and centerlines, a temporal
 * view date, measure bounds and calibration point tolerances. Setting PersistedNetworkFeatureClass
 * drives most of it, because it resolves Lrs and Network and then rebuilds the repositories and
 * tolerances. So the repository getters, the domain-info helpers and ConvertSelectedCenterlines
 * need that property set to a resolvable network first. The selection setters raise change events
 * that other components subscribe to. A selected redline's effective date overrides the stored
 * temporal date, and that date is stamped on each repository when it is handed out.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.SystemUI;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using Redline = ESRI.Solutions.RoadsAndHighways.Core.Classes.Redline;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ArcGIS;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods.ArcGIS;
using ESRI.Solutions.RoadsAndHighways.UI.Listeners;
using ESRI.Solutions.RoadsAndHighways.Core.Editors;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;
using IFeature = ESRI.ArcGIS.Geodatabase.IFeature;
using IFeatureLayer = ESRI.ArcGIS.Carto.IFeatureLayer;
using Network = ESRI.Solutions.AdvancedLRS.Core.Network;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
using NLog;

namespace ESRI.Solutions.RoadsAndHighways.UI.Extension
{
    public sealed partial class HighwayDataManagementExtension : IDisposable, IHighwaysToolsShared
    {
        #region "Fields"

        /// <summary>
        /// Host application; supplies the document, the window handle that parents progress
        /// dialogs, and access to the roads and highways extension.
        /// </summary>
        private IApplication _application;
        private IActiveViewEvents_Event _avEvent;
        private IDocumentEvents_Event _documentEvents;
        /// <summary>
        /// Backing field of PersistedNetworkFeatureClass; its M tolerance feeds _cpMTol.
        /// </summary>
        private IFeatureClass _selectedNetworkFeatureClass;
        private IEditEvents_Event _editEvents;
        private readonly IEditor _editor;
        /// <summary>
        /// Written by both RedlineSelected (raises an event) and RedlineSelected2 (silent); RouteId
        /// and TemporalDate read it.
        /// </summary>
        private Redline _redlineSelected;
        /// <summary>
        /// Built by SetRepositories and null whenever no LRS or network is resolved; GetRepository
        /// casts its values back to their concrete types.
        /// </summary>
        private Dictionary<RepositoryType, object> _repositoryDic;
        /// <summary>
        /// Both measure bounds start as NaN and stay NaN until assigned through FirstM and LastM.
        /// </summary>
        private double _firstM = double.NaN;
        private double _lastM = double.NaN;
        /// <summary>
        /// Tolerances recomputed on each network change; both fall back to 0.0000001 when the
        /// spatial reference gives no valid value.
        /// </summary>
        private double _cpMTol;
        private double _cpXyTol;
        /// <summary>
        /// Used by TemporalDate only while no redline is selected.
        /// </summary>
        private DateTime? _temporalDate;
        private List<Centerline> _centerlinesSelected;

        internal int ApplyEditOperationIx;
        #endregion "Fields"

        #region "Events"

        public event MeasureIdentifiedEventHandler MeasureIdentified;

        /// <summary>
        /// Checks for null so that raising the event with no subscribers does not throw; the other
        /// On* raisers below follow the same pattern.
        /// </summary>
        public void OnMeasureIdentified(MeasureIdentifiedEventArgs e)
        {
            if (MeasureIdentified != null)
                MeasureIdentified(this, e);
        }

        public string RouteIdForIdentify { get; set; }

        public event EventHandler IdentifyMToolDeactivated;

        /// <summary>
        /// Handlers receive null rather than EventArgs.Empty as their event arguments.
        /// </summary>
        public void OnIdentifyMToolDeactivated()
        {
            if (IdentifyMToolDeactivated != null)
                IdentifyMToolDeactivated(this, null);
        }

        public delegate void RouteSelectionChangedEventHandler(object sender, RouteSelectionChangedEventArgs e);
        public event RouteSelectionChangedEventHandler RouteSelectionChanged;

        public void OnRouteSelectionChanged(RouteSelectionChangedEventArgs e)
        {
            if (RouteSelectionChanged != null)
                RouteSelectionChanged(this, e);
        }


        public event EventHandler SelectRouteToolDeactivated;

        public void OnSelectRouteToolDeactivated()
        {
            if (SelectRouteToolDeactivated != null)
                SelectRouteToolDeactivated(this, null);
        }

        public delegate void RouteLockSelectionChangedEventHandler(object sender, RouteLockSelectionChangedEventArgs e);
        public event RouteLockSelectionChangedEventHandler RouteLockSelectionChanged;

        public void OnRouteLockSelectionChanged(RouteLockSelectionChangedEventArgs e)
        {
            if (RouteLockSelectionChanged != null)
                RouteLockSelectionChanged(this, e);
        }


        public delegate void CenterlineSelectionChangedEventHandler(object sender, CenterlineSelectionChangedEventArgs e);
        public event CenterlineSelectionChangedEventHandler CenterlineSelectionChanged;

        private void OnCenterlineSelectionChanged(CenterlineSelectionChangedEventArgs e)
        {
            if (CenterlineSelectionChanged != null)
                CenterlineSelectionChanged(this, e);
        }

        /// <summary>
        /// Re-raises the selection event with the current list, for when the list was changed in
        /// place, since the SelectedCenterlines setter fires only on assignment.
        /// </summary>
        public void UpdatedCenterlineList()
        {
            OnCenterlineSelectionChanged(new CenterlineSelectionChangedEventArgs(_centerlinesSelected));
        }

        public List<Centerline> SelectedCenterlines
        {
            get { return _centerlinesSelected; }
            // Raises the event on every assignment, even when the same list or null is assigned
            // again.
            set
            {
                _centerlinesSelected = value;
                OnCenterlineSelectionChanged(new CenterlineSelectionChangedEventArgs(value));
            }
        }

        public bool KeepCenterlinesSelected { get; set; }

        public bool WarnAboutGaps { get; set; }

        public bool DoNotApplyEventBehaviorsForManualCPChanges { get; set; }

        public bool DoNotUpdateCPsInCartoRealign { get; set; }

        public delegate void NetworkSelectionChangedEventHandler(object sender, NetworkSelectionChangedEventArgs e);
        public event NetworkSelectionChangedEventHandler NetworkSelectionChanged;

        internal void OnNetworkSelectionChanged(NetworkSelectionChangedEventArgs e)
        {
            if (NetworkSelectionChanged != null)
                NetworkSelectionChanged(this, e);
        }

        public delegate void ActivityFormVisibilityChangedEventHandler(object sender, ActivityFormVisibilityChangedEventArgs e);
        public event ActivityFormVisibilityChangedEventHandler ActivityFormVisibilityChanged;

        /// <summary>
        /// Updates ActivityFormIsVisible before raising the event, so handlers that read the
        /// property see the new value.
        /// </summary>
        internal void ActivityFormShow(bool isFormVisible)
        {
            ActivityFormIsVisible = isFormVisible;
            if (ActivityFormVisibilityChanged != null)
                ActivityFormVisibilityChanged(this, new ActivityFormVisibilityChangedEventArgs(isFormVisible));
        }

        public bool ActivityFormIsVisible { get; set; }

        public delegate void RedlineSelectionChangedEventHandler(object sender, RedlineSelectionChangedEventArgs e);
        public event RedlineSelectionChangedEventHandler RedlineSelectionChanged;

        private void OnRedlineSelectionChanged(RedlineSelectionChangedEventArgs e)
        {
            if (RedlineSelectionChanged != null)
                RedlineSelectionChanged(this, e);
        }

        /// <summary>
        /// Turns each selected centerline into one SourceGeometry per part of its polyline. For
        /// example, a centerline with three parts yields three entries. Returns an empty list when
        /// no centerlines are selected, and needs Lrs to be set because the domain info and spatial
        /// references are read from its feature classes.
        /// </summary>
        public List<SourceGeometry> ConvertSelectedCenterlines()
        {
            var returnValue = new List<SourceGeometry>();
            if (SelectedCenterlines != null)
            {
                foreach (var cl in SelectedCenterlines)
                {
                    IGeometryDef calPntGeoDef;
                    double calPntMinM;
                    double calPntMaxM;
                    double calPntMinZ;
                    double calPntMaxZ;
                    // The domain lookups do not depend on cl, so each centerline gets the same
                    // values.
                    GetDomainInfoCalPoints(out calPntGeoDef, out calPntMinM, out calPntMaxM, out calPntMinZ, out calPntMaxZ);

                    IGeometryDef centerlineGeoDef;
                    double centerlineMinM;
                    double centerlineMaxM;
                    double centerlineMinZ;
                    double centerlineMaxZ;
                    GetDomainInfoCenterline(out centerlineGeoDef, out centerlineMinM, out centerlineMaxM, out centerlineMinZ, out centerlineMaxZ);

                    IGeometryDef redlineGeoDef;
                    double redlineMinZ;
                    double redlineMaxZ;
                    GetZDomainInfoRedline(out redlineGeoDef, out redlineMinZ, out redlineMaxZ);

                    var redlineSpatialReference = Lrs.RedlineFeatureClass.GetSpatialReference();
                    var centerSpatialReference = Lrs.CenterlineFeatureClass.GetSpatialReference();

                    // Multipart shapes are split so that each SourceGeometry wraps a single
                    // connected part.
                    var splitCenterlines = CenterlineSplitter.SplitMultipartPolyline(cl.Shape as IPolyline);
                    foreach (var centerGeom in splitCenterlines)
                    {
                        // Only the HasM and HasZ flags and the Z ranges of the three classes are
                        // passed on, together with both spatial references; the M ranges read
                        // above are not used here.
                        var sg = new SourceGeometry(centerGeom, centerlineGeoDef.HasM, centerlineGeoDef.HasZ, centerlineMinZ, centerlineMaxZ,
                            calPntGeoDef.HasM, calPntGeoDef.HasZ, calPntMinZ, calPntMaxZ, redlineGeoDef.HasM, redlineGeoDef.HasZ,
                            redlineMinZ, redlineMaxZ,
                            redlineSpatialReference, centerSpatialReference);
                        returnValue.Add(sg);
                    }
                }
            }
            return returnValue;
        }

        #endregion "Events"

        #region "Extension Methods Properties"

        /// <summary>
        /// Assigned by the PersistedNetworkFeatureClass setter and by RefreshLrs; null when the
        /// chosen feature class matches no network layer.
        /// </summary>
        public Lrs Lrs { get; private set; }
        #endregion "Extension Methods Properties"

        #region "Constructors"

        /// <summary>
        /// Private, so no instance can be created with new from outside this class.
        /// </summary>
        private HighwayDataManagementExtension()
        {
        }

        ~HighwayDataManagementExtension()
        {
            // Passes false to mark that the call comes from the finalizer rather than from
            // Dispose.
            Dispose(false);
        }
        #endregion "Constructors"

        internal CalibrationPointEditListener CalibrationPointEditListener { get; private set; }

        internal CenterlineEditListener CenterlineEditListener { get; private set; }
        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from running a second cleanup after an explicit Dispose.
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Properties

        public string ActivityValue { get; set; }
        public int ActivityKey { get; set; }
        public ActivityTypes ActivityType { get; set; }
        public Redline RedlineSelected
        {
            get { return _redlineSelected; }
            set
            {
                _redlineSelected = value;
                // Raises RedlineSelectionChanged on every assignment, including null.
                OnRedlineSelectionChanged(new RedlineSelectionChangedEventArgs(value));
                Logger.Debug("RedlineSelected done");
            }
        }

        /// <summary>
        /// Write-only; replaces the selected redline without raising RedlineSelectionChanged, yet
        /// RouteId and TemporalDate follow the new value at once.
        /// </summary>
        public Redline RedlineSelected2
        {
            set
            {
                _redlineSelected = value;
            }
        }

        public string RouteId
        {
            get
            {
                // Reads from the selected redline, so a redline must be selected.
                return _redlineSelected.RouteId;
            }
        }

        public DateTime? TemporalDate
        {
            // The redline's date wins: with a stored date A and a selected redline dated B this
            // returns B, and A is returned only when no redline is selected.
            get
            {
                if (_redlineSelected != null)
                    return _redlineSelected.EffectiveDate;

                return _temporalDate;
            }
            // Writes both the stored date and the selected redline's effective date, so the getter
            // returns the new value either way.
            set
            {
                _temporalDate = value;
                if (_redlineSelected != null)
                    _redlineSelected.EffectiveDate = value;
            }
        }

        public List<RouteEditActivityInfo> EditOperations { get; set; }

        public List<EditLog> EditLogs { get; set; }

        public Dictionary<int, List<RouteEditActivityInfo>> ProcessedEditOperations { get; set; }


        public Dictionary<int, List<EditLog>> ProcessedEditLogs { get; set; }

        static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        #endregion

        #region Extension Methods

        /// <summary>
        /// Builds a progress dialog parented to the application window, with a step range of 0 to
        /// stepCount in steps of 1. For example, stepCount 5 means five steps fill the bar. If the
        /// factory result is not an IProgressDialog2, both ProgDialog and StepProg come back null,
        /// so callers must check them. The returned cancel tracker is the one the dialog was
        /// created with.
        /// </summary>
        public ProgDialogObjects CreateProg(string activityName, int stepCount, bool cancelEnabled)
        {
            ITrackCancel trkCancel = new CancelTracker();
            var progFactory = new ProgressDialogFactory();
            var pDialog = progFactory.Create(trkCancel, _application.hWnd) as IProgressDialog2;
            if (pDialog != null)
            {
                pDialog.CancelEnabled = cancelEnabled;
                pDialog.Title = activityName;
                pDialog.Animation = esriProgressAnimationTypes.esriProgressSpiral;
            }
            var stepProg = pDialog as IStepProgressor;
            if (stepProg != null)
            {
                stepProg.MinRange = 0;
                stepProg.MaxRange = stepCount;
                stepProg.StepValue = 1;
                stepProg.Message = string.Format(Properties.Resources.WorkingOnValue, activityName);
            }
            return new ProgDialogObjects { ProgDialog = pDialog, StepProg = stepProg, TrkCancel = trkCancel };
        }

        public double MxdSearchTolerance { get; set; }

        public double MaxSymWidth { get; set; }

        public int SgSelectContextMenuX { get; set; }

        public int SgSelectContextMenuY { get; set; }

        public CenterlineRepository GetCenterlineRepository()
        {
            return (CenterlineRepository)GetRepository(RepositoryType.CenterlineRoute);
        }

        public CenterlineSequenceRepository GetCenterlineSequenceRepository()
        {
            return (CenterlineSequenceRepository)GetRepository(RepositoryType.CenterlineSegment);
        }

        public CalibrationPointRepository GetCalibrationPointRepository()
        {
            return (CalibrationPointRepository)GetRepository(RepositoryType.CalibrationPoint);
        }

        /// <summary>
        /// Returns the cached repository for repType after stamping the current TemporalDate on it,
        /// so its queries use the selected redline's date. The same instance is returned on each
        /// call, so a later call also changes the date seen by earlier holders. Throws when
        /// _repositoryDic is null (no network resolved), and returns null for any other
        /// RepositoryType.
        /// </summary>
        private object GetRepository(RepositoryType repType)
        {
            object returnValue = null;
            var temporalDate = TemporalDate;
            switch (repType)
            {
                case RepositoryType.CenterlineRoute:
                    var repository = _repositoryDic[RepositoryType.CenterlineRoute] as CenterlineRepository;
                    repository.TemporalViewDate = temporalDate;
                    returnValue = repository;
                    break;
                case RepositoryType.CenterlineSegment:
                    var repository1 = _repositoryDic[RepositoryType.CenterlineSegment] as CenterlineSequenceRepository;
                    repository1.TemporalViewDate = temporalDate;
                    returnValue = repository1;
                    break;
                case RepositoryType.CalibrationPoint:
                    var repository2 = _repositoryDic[RepositoryType.CalibrationPoint] as CalibrationPointRepository;
                    repository2.TemporalViewDate = temporalDate;
                    returnValue = repository2;
                    break;
            }
            return returnValue;
        }


        public IFeatureLayer FeatureLayer { get; set; }

        public IFeatureClass PersistedNetworkFeatureClass
        {
            get { return _selectedNetworkFeatureClass; }
            // Resolves the LRS and network from the document's LRS layers, then rebuilds the state
            // that depends on them. SetRepositories and SetCpXyTolerance read the Lrs and Network
            // just assigned, so they must run after the lookup.
            set
            {
                _selectedNetworkFeatureClass = value;

                var roadwayAndHighwayExtension = _application.GetRoadsAndHighwaysExtension();
                // Matches the first network-type layer whose feature class is the new value.
                var lrsIndex = roadwayAndHighwayExtension.MxDocumentEventsHandler.LrsLayers.FindIndex(obj => obj.FeatureLayer != null && obj.FeatureLayer.FeatureClass == value && obj.EntityType == LrsEntityType.Network);

                if (lrsIndex >= 0)
                {
                    Lrs = roadwayAndHighwayExtension.MxDocumentEventsHandler.LrsLayers[lrsIndex].Lrs;
                    Network = roadwayAndHighwayExtension.MxDocumentEventsHandler.LrsLayers[lrsIndex].Network;

                    // The precision and the route field length come from the network feature class
                    // itself and are applied to the resolved Network object.
                    if (_selectedNetworkFeatureClass != null)
                    {
                        Network.MeasuresDisplayPrecision = _selectedNetworkFeatureClass.GetMeasuresDisplayPrecision();
                        Network.SetRouteFieldFixedLength(_selectedNetworkFeatureClass.Fields);
                    }
                }
                else
                {
                    // No matching layer clears both, which in turn makes SetRepositories drop
                    // every repository.
                    Lrs = null;
                    Network = null;
                }

                SetRepositories();
                SetCalPntMTolerance(value);
                SetCpXyTolerance();
            }
        }

        public Network Network { get; private set; }

        public int NetworkId
        {
            get
            {
                // Returns -1 when no network is resolved.
                if (Network == null)
                    return -1;

                return Network.NetworkId;
            }
        }
        /// <summary>
        /// Each of these domain-info helpers needs Lrs to be set and forwards to the matching LRS
        /// feature class.
        /// </summary>
        public void GetZDomainInfoRedline(out IGeometryDef geoDef, out double minZ, out double maxZ)
        {
            Lrs.RedlineFeatureClass.GetZDomainInfo(out geoDef, out minZ, out maxZ);
        }
        public void GetDomainInfoCenterline(out IGeometryDef geoDef, out double minM, out double maxM, out double minZ, out double maxZ)
        {
            Lrs.CenterlineFeatureClass.GetDomainInfo(out geoDef, out minM, out maxM, out minZ, out maxZ);
        }

        public void GetDomainInfoCalPoints(out IGeometryDef geoDef, out double minM, out double maxM, out double minZ, out double maxZ)
        {
            Lrs.CalibrationPointFeatureClass.GetDomainInfo(out geoDef, out minM, out maxM, out minZ, out maxZ);
        }

        public ICollection<IField> GetRouteIdFields()
        {
            return LrsRouteUtils.GetRouteIdFields(Lrs, Network);
        }
        #endregion "Extension Methods"

        #region "Event Handlers"

        /// <summary>
        /// Redraws the text graphics for the selected centerlines on each refresh of the active
        /// view.
        /// </summary>
        private void AvEvents_ViewRefreshed(IActiveView view, esriViewDrawPhase phase, object data, IEnvelope envelope)
        {
            view.ExtMethodDrawTextGraphics(SelectedCenterlines);
        }

        private void DocumentChanged()
        {
            // Rewires the view events only when the document is a map document with a focus map.
            IMxDocument mxDocument = _application.Document as IMxDocument;
            if (mxDocument != null && mxDocument.FocusMap != null)
                WireUpAvEvents(mxDocument);
        }

        private void Events_OnUndoRedo()
        {
            // Refreshes the open attribute tables after undo or redo so that they show the
            // restored values.
            HelperMethods.RefreshAttributeTableViews();
        }
        #endregion

        #region Support Methods

        /// <summary>
        /// Creates new repository instances on each call, discarding the old ones and any temporal
        /// date set on them.
        /// </summary>
        private void SetRepositories()
        {
            if (Lrs != null && Network != null)
            {
                _repositoryDic = new Dictionary<RepositoryType, object>
                {
                    {RepositoryType.CalibrationPoint, new CalibrationPointRepository(Lrs, false)},
                    {RepositoryType.CenterlineRoute, new CenterlineRepository(Lrs, false)},
                    {RepositoryType.CenterlineSegment, new CenterlineSequenceRepository(Lrs, false)}
                };
            }
            else
                _repositoryDic = null;
        }

        /// <summary>
        /// Takes the XY tolerance from the calibration point feature class's spatial reference, not
        /// from the network class.
        /// </summary>
        private void SetCpXyTolerance()
        {
            var xyTolerance = Lrs?.CalibrationPointFeatureClass?.GetSpatialReference() as ISpatialReferenceTolerance;
            if (xyTolerance != null && xyTolerance.XYToleranceValid == esriSRToleranceEnum.esriSRToleranceOK)
                _cpXyTol = xyTolerance.XYTolerance;
            else
                _cpXyTol = 0.0000001;
        }

        /// <summary>
        /// Takes the M tolerance from the network feature class passed in; a null class or an
        /// invalid M tolerance gives 0.0000001.
        /// </summary>
        private void SetCalPntMTolerance(IFeatureClass value)
        {
            if (value == null)
                _cpMTol = 0.0000001;
            else
            {
                var mTolerance = value.GetSpatialReference() as ISpatialReferenceTolerance;
                if (mTolerance != null && mTolerance.MToleranceValid == esriSRToleranceEnum.esriSRToleranceOK)
                    _cpMTol = mTolerance.MTolerance;
                else
                    _cpMTol = 0.0000001;
            }
        }

        public double GetCpXyTolerance()
        {
            return _cpXyTol;
        }

        public double GetCalPntMTolerance()
        {
            return _cpMTol;
        }

        /// <summary>
        /// Adds the geometry to the focus map using the same color for both color arguments; does
        /// nothing unless the document is a map document.
        /// </summary>
        public void DrawShape(IGeometry g, System.Drawing.Color gcolor)
        {
            var mxDocument = _application.Document as IMxDocument;
            if (mxDocument == null) return;
            mxDocument.FocusMap.AddGraphic(g, gcolor.CreateArcObjectsColor(), gcolor.CreateArcObjectsColor(), "xxx", false);
        }

        /// <summary>
        /// Stores nothing here; reads and writes PauseListening on MxEditorEventsHandler, so that
        /// handler shares the flag.
        /// </summary>
        public bool MxEditorEventsPauseListening { get { return MxEditorEventsHandler.PauseListening; } set { MxEditorEventsHandler.PauseListening = value; } }

        #endregion "Support Methods"

        #region Begin New Extension Methods
        /// <summary>
        /// Replaces Lrs with its refreshed copy and re-finds the network by id, so that Network
        /// points to an object from the new LRS. For example, a network with id 3 found at index 1
        /// becomes Lrs.Networks[1], and an id that is no longer present leaves Network null. The
        /// display precision and route field length are applied again because the network object is
        /// new.
        /// </summary>
        public void RefreshLrs()
        {
            Lrs = Lrs.RefreshLrs();
            if (Lrs == null)
            {
                Network = null;
                return;
            }

            if (Network != null)
            {
                var index = Lrs.Networks.FindIndex(net => net.NetworkId == Network.NetworkId);
                Network = index >= 0 ? Lrs.Networks[index] : null;

                if (Network != null && PersistedNetworkFeatureClass != null)
                {
                    Network.MeasuresDisplayPrecision = PersistedNetworkFeatureClass.GetMeasuresDisplayPrecision();
                    Network.SetRouteFieldFixedLength(PersistedNetworkFeatureClass.Fields);
                }
            }
        }

        public double FirstM
        {
            get { return _firstM; }
            set { _firstM = value; }
        }
        public double LastM
        {
            get { return _lastM; }
            set { _lastM = value; }
        }
        #endregion End New Extension Methods
    }
}

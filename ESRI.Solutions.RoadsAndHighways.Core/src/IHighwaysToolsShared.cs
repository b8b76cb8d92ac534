using System;
using System.Collections.Generic;
using System.Drawing;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using Redline = ESRI.Solutions.RoadsAndHighways.Core.Classes.Redline;

namespace ESRI.Solutions.RoadsAndHighways.Core
{
    public delegate void MeasureIdentifiedEventHandler(object sender, MeasureIdentifiedEventArgs e);

    public interface IHighwaysToolsShared
    {
        #region events
        //add MeasureIdentified event to enable linear referencing events on routes
        event MeasureIdentifiedEventHandler MeasureIdentified;
        /// <summary>
        /// Raises MeasureIdentified for the subscribers.
        /// </summary>
        void OnMeasureIdentified(MeasureIdentifiedEventArgs e);

        event EventHandler IdentifyMToolDeactivated;
        void OnIdentifyMToolDeactivated();
        #endregion

        #region properties

        /// <summary>
        /// This is the key used to select a strategy in ApplyStrategies.DoAlgorithm.
        /// </summary>
        int ActivityKey { get; set; }

        ActivityTypes ActivityType { get; set; }
        string ActivityValue { get; set; }

        /// <summary>
        /// Route Edit Operations (save to the database)
        /// </summary>
        List<RouteEditActivityInfo> EditOperations { get; set; }

        /// <summary>
        /// Editing logs (display info in the grid)
        /// </summary>
        List<EditLog> EditLogs { get; set; }

        /// <summary>
        /// Centerline feature layer (for adhoc graphics highlighting)
        /// </summary>
        IFeatureLayer FeatureLayer { get; set; }
        
        /// <summary>
        /// LRS (from datamanagement pkg) 
        /// </summary>
        Lrs Lrs { get; }

        /// <summary>
        /// Network (from datamanagement pkg) 
        /// </summary>
        Network Network { get; }

        /// <summary>
        /// NetworkID (from datamanagement pkg) 
        /// </summary>
        int NetworkId { get; }

        /// <summary>
        /// This is the stored route feature class that network updates write to.
        /// </summary>
        IFeatureClass PersistedNetworkFeatureClass { get; set; }

        /// <summary>
        /// RouteId to identify, when using the Identify Measure tool
        /// </summary>
        string RouteIdForIdentify { get; set; }

        #endregion

        #region methods

        List<SourceGeometry> ConvertSelectedCenterlines();

        List<Centerline> SelectedCenterlines { get; set; }
        
        /// <summary>
        /// Whether or not known selected centerlines from the centerline field are to be kept or discarded during the activity
        /// </summary>
        bool KeepCenterlinesSelected { get; set; }

        /// <summary>
        /// The value of the overlay checkbox
        /// </summary>
        bool WarnAboutGaps { get; set; }

        bool DoNotApplyEventBehaviorsForManualCPChanges { get; set; }

        /// <summary>
        /// For Realign - this is the result of the if identify editing line checkbox control
        /// </summary>
        bool DoNotUpdateCPsInCartoRealign { get; set; }

        /// <summary>
        /// Call after any activity that can change selected centerlines, 
        /// thus triggering the control to update itself by other means
        /// </summary>
        void UpdatedCenterlineList();

        /// <summary>
        /// RouteId, which to route events on
        /// </summary>        
        Redline RedlineSelected { get; set; }
        /// <summary>
        /// Set the second route event
        /// </summary>        
        Redline RedlineSelected2 { set; }

        /// <summary>
        /// Get the route Id from the task pane routeId combo
        /// </summary>
        string RouteId { get; }

        /// <summary>
        /// The date to use for viewing temporal versions of routes
        /// </summary>
        DateTime? TemporalDate { get; set; }

        /// <summary>
        /// Cursor search tolerance (from the Advanced LRS Editing ArcMap UI)
        /// </summary>
        Double MxdSearchTolerance { get; set; }

        /// <summary>
        /// Get the Centerline repository from Advanced LRS Core
        /// </summary>
        /// <returns></returns>
        CenterlineRepository GetCenterlineRepository();

        /// <summary>
        /// Get the Centerline Sequence repository from Advanced LRS Core
        /// </summary>
        /// <returns></returns>
        CenterlineSequenceRepository GetCenterlineSequenceRepository();

        /// <summary>
        /// Get the Transform Calibration Point repository
        /// </summary>
        /// <returns></returns>
        CalibrationPointRepository GetCalibrationPointRepository();

        #region ui
        /// <summary>
        /// Generate a progress dialog instance
        /// </summary>
        /// <param name="activityName">The name of the revrec activity to show in the progress dialog title</param>
        /// <param name="stepCount"> </param>
        /// <param name="cancelEnabled"> </param>
        /// <returns></returns>
        ProgDialogObjects CreateProg(string activityName, int stepCount, bool cancelEnabled = false);

        /// <summary>
        /// Get the Z domain for the redline layer
        /// </summary>
        /// <param name="geoDef"></param>
        /// <param name="minZ"></param>
        /// <param name="maxZ"></param>
        void GetZDomainInfoRedline(out IGeometryDef geoDef, out double minZ, out double maxZ);

        /// <summary>
        /// Get the domain for the centerline from the Advanced LRS Core adapter
        /// </summary>
        /// <param name="geoDef"></param>
        /// <param name="minM"></param>
        /// <param name="maxM"></param>
        /// <param name="minZ"></param>
        /// <param name="maxZ"></param>
        void GetDomainInfoCenterline(out IGeometryDef geoDef, out double minM, out double maxM, out double minZ, out double maxZ);

        /// <summary>
        /// Get the domain for the calibration point layer via the Advanced LRS Core adapter
        /// </summary>
        /// <param name="geoDef"></param>
        /// <param name="minM"></param>
        /// <param name="maxM"></param>
        /// <param name="minZ"></param>
        /// <param name="maxZ"></param>
        void GetDomainInfoCalPoints(out IGeometryDef geoDef, out double minM, out double maxM, out double minZ, out double maxZ);

        /// <summary>
        /// Get the collection of fields for the RouteId
        /// </summary>
        /// <returns></returns>
        ICollection<IField> GetRouteIdFields();

        /// <summary>
        /// Graphic routine drawing an element.
        /// </summary>
        /// <param name="g">IGeometry</param>
        /// <param name="gColor">draw color</param>
        void DrawShape(IGeometry g, Color gColor);

        /// <summary>
        /// Get the XY tolerance from the Calibration point layer
        /// </summary>
        /// <returns></returns>
        double GetCpXyTolerance();

        /// <summary>
        /// Get the calpoint M tolerance from calpoint domain properties
        /// </summary>
        /// <returns></returns>
        double GetCalPntMTolerance();

        // default for form
        double MaxSymWidth { get; set; }

        // default for im left
        int SgSelectContextMenuX { get; set; }

        // default for im bottom
        int SgSelectContextMenuY { get; set; }

        /// <summary>
        /// When true, editor event handling is suspended.
        /// </summary>
        bool MxEditorEventsPauseListening { get; set; }
        #endregion //ui

        void RefreshLrs();

        double FirstM { get; set; }
        double LastM { get; set; }

        #endregion
    }
}

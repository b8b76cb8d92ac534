/*
 * Keeps LRS event data in step with edits made in the ArcMap editor. When editing starts, a
 * version listener and a feature edit listener are built from the editor and started; when editing
 * stops, both are stopped and released. FeatureChanged finds the event layer owning a changed
 * feature and passes it to a handler chosen by the event table's reference offset type. If no
 * event layer owns it, the feature is treated as a possible parent point of offset-from-point
 * events. A static pause flag, shared with FeatureEditListener, turns this off for every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using comUtils = ESRI.ArcGIS.ADF.ComUtils;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Controls;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.UI.Extension
{
    /// <summary>
    /// support monitoring of edit events that could affect LRS data
    /// </summary>
    public sealed partial class MxEditorEventsHandler : IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IApplication _application;
        private readonly IAdvancedLrsExtension _advancedLrsExtension;
        private IEditEvents_Event _editEvents;
        private VersionListener _versionListener;
        private FeatureEditListener _calibrationPointListener;      
        /// <summary>
        /// Static, so pausing affects every handler instance, not just this one.
        /// </summary>
        private static bool _pauseListening;

        #region Edit events

        /// <summary>
        /// Stops and nulls both listeners so the next OnStartEditing builds fresh ones for the new
        /// edit workspace; the save flag is not used.
        /// </summary>
        private void OnStopEditing(bool save)
        {
            if (_versionListener != null)
            {
                _versionListener.Stop();
                _versionListener = null;
            }

            if (_calibrationPointListener != null)
            {
                _calibrationPointListener.Stop();
                _calibrationPointListener = null;
            }
        }

        private void OnStartEditing()
        {
            // Without an IEditor there is no edit workspace to watch, so both listeners are
            // cleared and nothing is started.
            if (!(_editEvents is IEditor))
            {
                _versionListener = null;
                _calibrationPointListener = null;
                return;
            }
            _versionListener = new VersionListener(((IEditor)_editEvents).EditWorkspace as IVersion);
            _versionListener.Start();

            _calibrationPointListener = new FeatureEditListener((IEditor)_editEvents, _advancedLrsExtension);
            _calibrationPointListener.Start();  
        }

        #endregion

        public static bool PauseListening
        {
            get { return _pauseListening; }
            set 
            { 
                _pauseListening = value;
                // Keeps FeatureEditListener's flag equal to this one; the getter reads only this
                // class's flag.
                FeatureEditListener.PauseListening = value;
            }
        }

        /// <summary>
        /// handle changes to a feature
        /// if we are editing existing data then updated the associated event geometry
        /// </summary>
        private void FeatureChanged(IObject obj)
        {
            try
            {
                // Nothing is done while paused or with no extension attached, and rows that are
                // not features are ignored.
                if (PauseListening || _advancedLrsExtension == null)
                    return;

                if (!(obj is IFeature))
                    return;

                var lrsLayers = _advancedLrsExtension.MxDocumentEventsHandler.LrsLayers;
                var featureClass = obj.Class as IFeatureClass;
                if (featureClass == null)
                    return;
                var feature = (IRow)obj;

                // Only event layers count, matched by feature class identity.
                var foundLayer = lrsLayers.Find(lrsLayer => lrsLayer.EntityType == LrsEntityType.Event &&
                    lrsLayer.FeatureLayer != null && lrsLayer.FeatureLayer.FeatureClass == featureClass);
                // No event layer owns this class, so the feature may be a parent point of
                // offset-from-point events; this path returns before the view refresh below.
                if (foundLayer == null)
                {
                    CheckChangesPointFC(feature);
                    return;
                }

                var referenceOffsetType = foundLayer.EventTable.ReferenceOffsetType;
                FeatureChangedHandlers.AbstractFeatureChanged featureChangedHandler = null;
                // None and SourceFeature share one handler; any other offset type leaves the
                // handler null, so only the refresh runs.
                switch (referenceOffsetType)
                {
                    case EventReferenceOffsetType.None:                        
                    case EventReferenceOffsetType.SourceFeature: //source feature                      
                        featureChangedHandler = new FeatureChangedHandlers.NoOffsetFeatureChanged(
                            _advancedLrsExtension, foundLayer, feature);
                        break;
                    case EventReferenceOffsetType.GpsMeasure:                        
                        featureChangedHandler = new FeatureChangedHandlers.GPSOffsetFeatureChanged(
                            _advancedLrsExtension, foundLayer, feature);
                        break;
                    case EventReferenceOffsetType.OffsetFromEvent:                                           
                        featureChangedHandler = new FeatureChangedHandlers.OffsetFromEventFeatureChanged(
                            _advancedLrsExtension, foundLayer, feature);
                        break;
                    case EventReferenceOffsetType.OffsetFromPoint:                       
                        featureChangedHandler = new FeatureChangedHandlers.OffsetFromPointFCFeatureChanged(_application,
                            _advancedLrsExtension, foundLayer, feature);
                        break;
                }

                if (featureChangedHandler != null)
                {
                    featureChangedHandler.HandleFeatureChanged();
                }               
                var activeView = _application.GetActiveView();
                activeView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, null);
            }
            catch (Exception ex)
            {
                // Errors from any handler, including those from CheckChangesPointFC, are logged
                // here and not rethrown.
                Logger.ErrorException("Error updating event shape",ex);
            }
        }

        /// <summary>
        /// Passes a changed point row to the handler of each offset-from-point event table whose
        /// parent is this row's class. Only rows whose shape changed in a point or multipoint class
        /// go further.
        /// </summary>
        private void CheckChangesPointFC(IRow row)
        {
            var featureClass = ((IFeature)row).Class as IFeatureClass;
            if (!((IFeatureChanges) row).ShapeChanged)
                return;

            if (featureClass.ShapeType != esriGeometryType.esriGeometryPoint &&
                featureClass.ShapeType != esriGeometryType.esriGeometryMultipoint)
                return;
            // The parent class is compared by local table name, case-insensitively, with each
            // event table's parent class string name, both reduced by the same GetLocalTableName
            // call.
            var pointFCName = Core.Utils.ExtensionMethods.GetLocalTableName(((IDataset)featureClass).Name, true);
            var featureWorkspace = ((IDataset) featureClass).Workspace as IFeatureWorkspace;
            var lrsLayers = _advancedLrsExtension.MxDocumentEventsHandler.LrsLayers;
            var lrsInstances = lrsLayers.Where(lrsLayer => lrsLayer.Lrs != null &&
                lrsLayer.Lrs.FeatureWorkspace == featureWorkspace).Select(lrsLayer => lrsLayer.Lrs);

            // LRS instances come from loaded layers in the same workspace first; only when none
            // are loaded is the repository asked for every LRS in that workspace.
            if (!lrsInstances.Any())
            {
                lrsInstances = LrsRepository.GetMultipleAsList(featureWorkspace);
            }
            if (lrsInstances == null)
                return; // something is wrong

            // Several layers can share one LRS; for example, three layers with LrsIds 1, 1 and 2
            // give two entries, so each LRS's event tables are scanned once.
            var uniqueLrs = lrsInstances.GroupBy(lrs => lrs.LrsId).Select(grp => grp.First()).ToList();
            var eventLayers = new List<LrsFeatureLayer>();
            foreach (var lrs in uniqueLrs)
            {
                lrs.Networks.ForEach(net => net.EventTables.ForEach(evt =>
                    {
                        // Only local, featurized event tables using OffsetFromPoint qualify.
                        if (evt.ReferenceOffsetType == EventReferenceOffsetType.OffsetFromPoint &&
                            evt.IsLocal && evt.IsFeaturized && Core.Utils.ExtensionMethods.GetLocalTableName(
                                evt.ReferenceOffsetParentFeatureClassStringName, true).IsEqual(
                                pointFCName, StringComparison.OrdinalIgnoreCase))
                        {
                            var eventLayer = new LrsFeatureLayer {EntityType = LrsEntityType.Event, EventTable = evt, Lrs = lrs, Network = net};
                            eventLayers.Add(eventLayer);
                        }
                    }));
            }
            foreach (var eventLayer in eventLayers)
            {
                // A loaded event layer with the same EventId is reused; otherwise a temporary
                // layer is built below.
                var lrsLayer = lrsLayers.Find(layer => layer.EntityType == LrsEntityType.Event && 
                    layer.EventTable.ReferenceOffsetType == EventReferenceOffsetType.OffsetFromPoint &&
                    layer.EventTable.EventId == eventLayer.EventTable.EventId);
                if (lrsLayer == null)
                {
                    // The temporary layer wraps the event's external table, opened in the point
                    // class's workspace with the LRS's user schema prefix, and is attached to the
                    // collected LrsFeatureLayer so the handler has a feature class to update.
                    var layer = new FeatureLayer();
                    var table = eventLayer.EventTable.GetExternalTable(featureWorkspace, eventLayer.Lrs.UserSchemaPrefix) as IFeatureClass;
                    layer.FeatureClass = table;
                    layer.Name = eventLayer.EventTable.Name;
                    //create temp layer for use in changed handler
                    lrsLayer = eventLayer;
                    lrsLayer.FeatureLayer = layer;
               }
                // Built with no feature and the point feature class as the parent table;
                // PropogateParentEventChanges then works from the changed point row.
                var featureChangedHandler = new FeatureChangedHandlers.OffsetFromPointFCFeatureChanged(_application, 
                    _advancedLrsExtension, lrsLayer, null, featureClass as ITable);
                featureChangedHandler.PropogateParentEventChanges(row);
            }
        }

        ~MxEditorEventsHandler()
        {
            // Runs during finalization and passes false to mark that path.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // After an explicit dispose, finalization is suppressed so cleanup does not run again
            // from the finalizer.
            GC.SuppressFinalize(this);
        }
    }
}

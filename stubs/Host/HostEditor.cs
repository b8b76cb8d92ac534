// Stand-in for the host application (not the real program): the host's editor extension, found
// under its ProgID "esriEditor.Editor". It runs the edit session of one workspace of the
// stand-in's in-memory geodatabase and raises the editor events for the features created, changed
// and deleted in it (the workspace tells it, during Store and Delete, once the change is written)
// and for the selection of the map's layers changing (the map tells it). No snapping, no sketch.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace Host
{
    [ProgId("esriEditor.Editor")]
    public class HostEditor : IExtension, IEditor2, IEditProperties, ISnapEnvironment, IEditEvents_Event, IEditEvents2_Event
    {
        private IApplication _application;
        private IWorkspaceEdit _workspace;

        public event IEditEvents_OnStartEditingEventHandler OnStartEditing;
        public event IEditEvents_OnStopEditingEventHandler OnStopEditing;
        public event IEditEvents_OnChangeFeatureEventHandler OnChangeFeature;
        public event IEditEvents_OnCreateFeatureEventHandler OnCreateFeature;
        public event IEditEvents_OnDeleteFeatureEventHandler OnDeleteFeature;
        public event IEditEvents_OnUndoEventHandler OnUndo;
        public event IEditEvents_OnRedoEventHandler OnRedo;
        public event IEditEvents_OnSelectionChangedEventHandler OnSelectionChanged;
        public event IEditEvents2_BeforeStopOperationEventHandler BeforeStopOperation;
        public event IEditEvents2_OnStartOperationEventHandler OnStartOperation;
        public event IEditEvents2_OnStopOperationEventHandler OnStopOperation;
        public event IEditEvents2_OnSaveEditsEventHandler OnSaveEdits;
        public event IEditEvents2_BeforeStopEditingEventHandler BeforeStopEditing;
        public event IEditEvents2_OnVertexMovedEventHandler OnVertexMoved;

        public string Name { get { return "Editor"; } }
        public void Startup(ref object initializationData) { _application = initializationData as IApplication; }
        public void Shutdown() { }

        public IWorkspace EditWorkspace { get { return _workspace as IWorkspace; } }
        public esriEditState EditState { get { return _workspace != null ? esriEditState.esriStateEditing : esriEditState.esriStateNotEditing; } }
        public IScreenDisplay Display { get { return (_application as IMxApplication)?.Display; } }
        public int ReportPrecision { get; set; } = 3;

        /// <summary>Starts an edit session on the workspace (an in-memory one tells of its row edits).</summary>
        public void StartEditing(IWorkspace workspace)
        {
            if (_workspace != null) throw new COMException("The editor is already editing.");
            var edit = (IWorkspaceEdit)workspace;
            edit.StartEditing(true);
            _workspace = edit;
            var memory = workspace as InMemoryWorkspace;
            if (memory != null) memory.RowEdited += RowEdited;
            var view = MapEvents;
            if (view != null) view.SelectionChanged += MapSelectionChanged;
            OnStartEditing?.Invoke();
        }

        public void StopEditing(bool saveChanges)
        {
            if (_workspace == null) return;
            BeforeStopEditing?.Invoke(saveChanges);
            _workspace.StopEditing(saveChanges);
            var memory = _workspace as InMemoryWorkspace;
            if (memory != null) memory.RowEdited -= RowEdited;
            var view = MapEvents;
            if (view != null) view.SelectionChanged -= MapSelectionChanged;
            _workspace = null;
            if (saveChanges) OnSaveEdits?.Invoke();
            OnStopEditing?.Invoke(saveChanges);
        }

        public void StartOperation()
        {
            _workspace.StartEditOperation();
            OnStartOperation?.Invoke();
        }

        public void StopOperation(string menuText)
        {
            BeforeStopOperation?.Invoke();
            if (!((IWorkspaceEdit2)_workspace).IsInEditOperation) return;
            _workspace.StopEditOperation();
            OnStopOperation?.Invoke();
        }

        public void AbortOperation()
        {
            _workspace?.AbortEditOperation();
        }

        private void RowEdited(IRow row, esriDifferenceType change)
        {
            var obj = row as IObject;
            if (obj == null) return;
            if (change == esriDifferenceType.esriDifferenceTypeInsert) OnCreateFeature?.Invoke(obj);
            else if (change == esriDifferenceType.esriDifferenceTypeDeleteNoChange) OnDeleteFeature?.Invoke(obj);
            else OnChangeFeature?.Invoke(obj);
        }

        /// <summary>The view events of the document's map.</summary>
        private IActiveViewEvents_Event MapEvents { get { return (_application?.Document as IMxDocument)?.FocusMap as IActiveViewEvents_Event; } }

        /// <summary>While editing, the selection of the map's layers changing changes the edit selection.</summary>
        private void MapSelectionChanged()
        {
            OnSelectionChanged?.Invoke();
        }

        /// <summary>The selected features of the map's layers over the edit workspace.</summary>
        private List<IFeature> Selected()
        {
            var result = new List<IFeature>();
            var map = (_application?.Document as IMxDocument)?.FocusMap;
            if (map == null || _workspace == null) return result;
            for (int i = 0; i < map.LayerCount; i++)
            {
                var layer = map.get_Layer(i);
                var featureClass = (layer as IFeatureLayer)?.FeatureClass;
                var selection = (layer as IFeatureSelection)?.SelectionSet;
                if (featureClass == null || selection == null || ((IDataset)featureClass).Workspace != _workspace) continue;
                ICursor cursor;
                selection.Search(null, false, out cursor);
                for (var row = cursor.NextRow(); row != null; row = cursor.NextRow())
                    result.Add((IFeature)row);
            }
            return result;
        }

        public int SelectionCount { get { return Selected().Count; } }
        public IEnumFeature EditSelection { get { return new FeatureEnum(Selected()); } }

        /// <summary>The agent is drawn on the display, which draws nothing.</summary>
        public void InvertAgent(IPoint location, int hdc) { }

        /// <summary>No snapping: the point stays where it is.</summary>
        public bool SnapPoint(IPoint point) { return false; }

        private class FeatureEnum : IEnumFeature
        {
            private readonly List<IFeature> _features;
            private int _next;
            public FeatureEnum(List<IFeature> features) { _features = features; }
            public IFeature Next() { return _next < _features.Count ? _features[_next++] : null; }
            public void Reset() { _next = 0; }
        }
    }
}

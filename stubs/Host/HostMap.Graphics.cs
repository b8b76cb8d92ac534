// Stand-in for the host application (not the real program): the map's graphics (elements kept,
// added and deleted; drawn nowhere) and the view events raised when layers are added or deleted
// and when a layer's selection changes.
using System.Collections.Generic;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geometry;

namespace Host
{
    public partial class HostMap : IGraphicsContainer, IActiveViewEvents_Event
    {
        private readonly List<IElement> _elements = new List<IElement>();
        private int _nextElement;

        public event IActiveViewEvents_ItemAddedEventHandler ItemAdded;
        public event IActiveViewEvents_ItemDeletedEventHandler ItemDeleted;
        public event IActiveViewEvents_ContentsChangedEventHandler ContentsChanged;
        public event IActiveViewEvents_SelectionChangedEventHandler SelectionChanged;
        public event IActiveViewEvents_ViewRefreshedEventHandler ViewRefreshed;

        private void OnItemAdded(ILayer layer)
        {
            var featureLayer = layer as FeatureLayerClass;
            if (featureLayer != null) featureLayer.FeatureLayerSelectionChanged += OnSelectionChanged;
            ItemAdded?.Invoke(layer);
            ContentsChanged?.Invoke();
        }

        private void OnItemDeleted(ILayer layer)
        {
            var featureLayer = layer as FeatureLayerClass;
            if (featureLayer != null) featureLayer.FeatureLayerSelectionChanged -= OnSelectionChanged;
            ItemDeleted?.Invoke(layer);
            ContentsChanged?.Invoke();
        }

        /// <summary>A layer of the map told that its selection changed.</summary>
        private void OnSelectionChanged()
        {
            SelectionChanged?.Invoke();
        }

        public void AddElement(IElement element, int zorder) { _elements.Add(element); }
        public void DeleteElement(IElement element) { _elements.Remove(element); }
        public void DeleteAllElements() { _elements.Clear(); }

        /// <summary>The elements whose geometry lies within the tolerance of the point (null when none, as the host does).</summary>
        public IEnumElement LocateElements(IPoint point, double tolerance)
        {
            var found = _elements.FindAll(e => e.Geometry != null && ((IProximityOperator)point).ReturnDistance(e.Geometry) <= tolerance);
            return found.Count == 0 ? null : new ElementEnum(found);
        }

        public void Reset() { _nextElement = 0; }
        public IElement Next() { return _nextElement < _elements.Count ? _elements[_nextElement++] : null; }

        private class ElementEnum : IEnumElement
        {
            private readonly List<IElement> _list;
            private int _next;
            public ElementEnum(List<IElement> list) { _list = list; }
            public IElement Next() { return _next < _list.Count ? _list[_next++] : null; }
            public void Reset() { _next = 0; }
        }
    }
}

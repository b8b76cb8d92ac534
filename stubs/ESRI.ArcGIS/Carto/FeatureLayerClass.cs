// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
namespace ESRI.ArcGIS.Carto
{

    /// <summary>
    /// A map layer drawing a feature class: keeps its feature class, name, visibility, definition
    /// query, selection and layer extensions; SelectionChanged tells that its selection changed.
    /// </summary>
    public class FeatureLayerClass : IGeoFeatureLayer, IFeatureLayerDefinition2, IFeatureSelection, IDataLayer2, ILayerExtensions, ITableDefinition, IDisplayString
    {
        private readonly List<object> _extensions = new List<object>();
        private ISelectionSet _selectionSet;

        public FeatureLayerClass()
        {
            Visible = true;
        }

        public IFeatureClass FeatureClass { get; set; }
        public string Name { get; set; }
        public bool Valid { get { return FeatureClass != null; } }
        public bool Visible { get; set; }
        public string DefinitionExpression { get; set; } = "";
        public bool Selectable { get; set; } = true;

        /// <summary>The selection set on the layer; empty until one is set (or after Clear).</summary>
        public ISelectionSet SelectionSet
        {
            get
            {
                if (_selectionSet == null && FeatureClass is ITable table)
                    _selectionSet = table.Select(null, esriSelectionType.esriSelectionTypeIDSet, esriSelectionOption.esriSelectionOptionEmpty, null);
                return _selectionSet;
            }
            set { _selectionSet = value; }
        }
        public void Clear() { SelectionSet = null; }
        /// <summary>Raised by SelectionChanged; the map the layer is in listens to it.</summary>
        public event System.Action FeatureLayerSelectionChanged;
        public void SelectionChanged() { FeatureLayerSelectionChanged?.Invoke(); }
        public ESRI.ArcGIS.esriSystem.IName DataSourceName { get; set; }
        public int ExtensionCount { get { return _extensions.Count; } }
        public object get_Extension(int index) { return _extensions[index]; }
        public void AddExtension(object extension) { _extensions.Add(extension); }
        public string DisplayField { get; set; }

        /// <summary>
        /// The value of the layer's display field for the object, as text; empty when the object
        /// has no such field or the value is null.
        /// </summary>
        public string FindDisplayString(ESRI.ArcGIS.Geodatabase.IObject pObject)
        {
            if (pObject == null || string.IsNullOrEmpty(DisplayField))
                return string.Empty;
            int index = pObject.Fields.FindField(DisplayField);
            object value = index < 0 ? null : pObject.get_Value(index);
            return value == null || value is System.DBNull ? string.Empty : value.ToString();
        }
        public double MinimumScale { get; set; }
        public double MaximumScale { get; set; }
        public bool Connect(ESRI.ArcGIS.esriSystem.IName pOptRepairName) { if (pOptRepairName != null) { DataSourceName = pOptRepairName; FeatureClass = pOptRepairName.Open() as IFeatureClass; } return FeatureClass != null; }
        public void Disconnect() { FeatureClass = null; }

        /// <summary>
        /// The features the layer shows that meet the filter: the filter's where clause is joined
        /// with the layer's definition query (on a copy, so the caller's filter stays as it is).
        /// </summary>
        public IFeatureCursor SearchDisplayFeatures(IQueryFilter queryFilter, bool recycling)
        {
            if (string.IsNullOrEmpty(DefinitionExpression))
                return FeatureClass.Search(queryFilter, recycling);
            IQueryFilter filter = queryFilter is ESRI.ArcGIS.esriSystem.IClone clone ? (IQueryFilter)clone.Clone() : new QueryFilterClass();
            filter.WhereClause = string.IsNullOrEmpty(filter.WhereClause)
                ? DefinitionExpression
                : "(" + filter.WhereClause + ") AND (" + DefinitionExpression + ")";
            return FeatureClass.Search(filter, recycling);
        }
    }
}

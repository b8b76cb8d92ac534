// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
namespace ESRI.ArcGIS.Carto
{

    /// <summary>
    /// A map layer drawing a feature class: keeps its feature class, name, visibility, definition
    /// query, selection and layer extensions.
    /// </summary>
    public class FeatureLayerClass : IGeoFeatureLayer, IFeatureLayerDefinition, IFeatureSelection, IDataLayer2, ILayerExtensions, ITableDefinition
    {
        private readonly List<object> _extensions = new List<object>();

        public FeatureLayerClass()
        {
            Visible = true;
        }

        public IFeatureClass FeatureClass { get; set; }
        public string Name { get; set; }
        public bool Valid { get { return FeatureClass != null; } }
        public bool Visible { get; set; }
        public string DefinitionExpression { get; set; }
        public ISelectionSet SelectionSet { get; set; }
        public void Clear() { SelectionSet = null; }
        public void SelectionChanged() { }
        public ESRI.ArcGIS.esriSystem.IName DataSourceName { get; set; }
        public int ExtensionCount { get { return _extensions.Count; } }
        public object get_Extension(int index) { return _extensions[index]; }
        public void AddExtension(object extension) { _extensions.Add(extension); }
        public string DisplayField { get; set; }
        public double MinimumScale { get; set; }
        public double MaximumScale { get; set; }
        public bool Connect(ESRI.ArcGIS.esriSystem.IName pOptRepairName) { if (pOptRepairName != null) { DataSourceName = pOptRepairName; FeatureClass = pOptRepairName.Open() as IFeatureClass; } return FeatureClass != null; }
        public void Disconnect() { FeatureClass = null; }
    }
}

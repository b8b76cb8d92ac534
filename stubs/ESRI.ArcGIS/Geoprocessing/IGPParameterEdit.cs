// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    public interface IGPParameterEdit
    {
        string Name { get; set; }
        string DisplayName { get; set; }
        IGPDataType DataType { get; set; }
        IGPValue Value { get; set; }
        esriGPParameterDirection Direction { get; set; }
        esriGPParameterType ParameterType { get; set; }
        IGPDomain Domain { get; set; }
        bool Enabled { get; set; }
        bool Altered { get; set; }
        bool HasBeenValidated { get; set; }
        string Category { get; set; }
        IEnumBSTR ParameterDependencies { get; set; }
        void AddDependency(string dependency);
    }
}

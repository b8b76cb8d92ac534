// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    public interface IGPParameter
    {
        string Name { get; }
        string DisplayName { get; }
        IGPDataType DataType { get; }
        IGPValue Value { get; }
        esriGPParameterDirection Direction { get; }
        esriGPParameterType ParameterType { get; }
        IGPDomain Domain { get; }
        bool Enabled { get; }
        bool Altered { get; }
        bool HasBeenValidated { get; }
        string Category { get; }
        IEnumBSTR ParameterDependencies { get; }
    }
}

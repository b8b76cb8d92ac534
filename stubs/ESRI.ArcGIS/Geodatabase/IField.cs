// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IField
    {
        string Name { get; }
        string AliasName { get; }
        esriFieldType Type { get; }
        int Length { get; }
        int Precision { get; }
        int Scale { get; }
        bool IsNullable { get; }
        bool Editable { get; }
        bool Required { get; }
        bool DomainFixed { get; }
        IDomain Domain { get; }
        object DefaultValue { get; }
        IGeometryDef GeometryDef { get; }
        bool CheckValue(object value);
    }
}

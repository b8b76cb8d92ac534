// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IFieldEdit : IField
    {
        string Name_2 { set; }
        string AliasName_2 { set; }
        esriFieldType Type_2 { set; }
        int Length_2 { set; }
        int Precision_2 { set; }
        int Scale_2 { set; }
        bool IsNullable_2 { set; }
        bool Editable_2 { set; }
        bool Required_2 { set; }
        bool DomainFixed_2 { set; }
        IDomain Domain_2 { set; }
        object DefaultValue_2 { set; }
        IGeometryDef GeometryDef_2 { set; }

        // The parts also set these through IFieldEdit directly (fieldEdit.Name = ...).
        new string Name { get; set; }
        new esriFieldType Type { get; set; }
        new int Length { get; set; }
        new IGeometryDef GeometryDef { get; set; }
        new IDomain Domain { get; set; }
        new string AliasName { get; set; }
        new int Precision { get; set; }
        new int Scale { get; set; }
        new bool IsNullable { get; set; }
        new bool Editable { get; set; }
    }
}

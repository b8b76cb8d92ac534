// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IClassSchemaEdit4 : IClassSchemaEdit3
    {
        string CreatorFieldName { get; set; }
        string CreatedAtFieldName { get; set; }
        string EditorFieldName { get; set; }
        string EditedAtFieldName { get; set; }
        bool IsTimeInUTC { get; set; }
    }
}

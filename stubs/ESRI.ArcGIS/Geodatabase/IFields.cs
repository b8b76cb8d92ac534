// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IFields
    {
        int FieldCount { get; }
        IndexedProperty<int, IField> Field { get; }
        IField get_Field(int index);
        int FindField(string name);
        int FindFieldByAliasName(string name);
    }
}

// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IFieldsEdit : IFields
    {
        int FieldCount_2 { set; }
        void AddField(IField field);
        void set_Field(int index, IField field);
        void DeleteField(IField field);
        void DeleteAllFields();
    }
}

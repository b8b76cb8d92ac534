// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface ISubtypes
    {
        bool HasSubtype { get; }
        string SubtypeFieldName { get; set; }
        int SubtypeFieldIndex { get; }
        int DefaultSubtypeCode { get; set; }
        IEnumSubtype Subtypes { get; }
        void AddSubtype(int SubtypeCode, string SubtypeName);
        void DeleteSubtype(int SubtypeCode);
        string get_SubtypeName(int SubtypeCode);
        IDomain get_Domain(int SubtypeCode, string FieldName);
        IndexedProperty<int, string, IDomain> Domain { get; }
        void set_Domain(int SubtypeCode, string FieldName, IDomain Domain);
        object get_DefaultValue(int SubtypeCode, string FieldName);
        void set_DefaultValue(int SubtypeCode, string FieldName, object Value);
    }
}

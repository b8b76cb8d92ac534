// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IFieldChecker
    {
        IWorkspace ValidateWorkspace { get; set; }
        IWorkspace InputWorkspace { get; set; }
        void Validate(IFields Fields, out IEnumFieldError Error, out IFields FixedFields);
        int ValidateTableName(string TableName, out string FixedName);
    }
}

// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IDataChangesEx
    {
        ESRI.ArcGIS.esriSystem.IEnumBSTR ModifiedClasses { get; }
        IDifferenceCursorEx ExtractEx(string className, esriDifferenceType diffType);
    }
}

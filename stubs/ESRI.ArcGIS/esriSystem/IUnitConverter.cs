// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.esriSystem
{
    public interface IUnitConverter
    {
        double ConvertUnits(double dValue, esriUnits inUnits, esriUnits outUnits);
        string EsriUnitsAsString(esriUnits units, esriCaseAppearance appearance, bool pluralForm);
    }
}

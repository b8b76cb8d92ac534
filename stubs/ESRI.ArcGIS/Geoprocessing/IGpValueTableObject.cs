// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geoprocessing
{
    /// <summary>
    /// A table of values (rows of columns) passed as one tool parameter.
    /// </summary>
    public interface IGpValueTableObject
    {
        void SetColumns(int numColumns);
        void SetRow(int row, ref object value);
        void SetValue(int row, int column, ref object value);
    }
}

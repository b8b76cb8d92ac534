// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;
namespace ESRI.ArcGIS.Geoprocessing
{
    /// <summary>
    /// A value table kept in memory: SetRow puts a value in the first column of a row,
    /// SetValue puts one in a given column; rows are added as needed.
    /// </summary>
    public class GpValueTableObjectClass : IGpValueTableObject
    {
        private int _columns = 1;
        private readonly List<object[]> _rows = new List<object[]>();

        public void SetColumns(int numColumns)
        {
            if (numColumns < 1)
                throw new System.ArgumentOutOfRangeException("numColumns");
            _columns = numColumns;
            for (int i = 0; i < _rows.Count; i++)
            {
                var row = _rows[i];
                System.Array.Resize(ref row, _columns);
                _rows[i] = row;
            }
        }

        public void SetRow(int row, ref object value)
        {
            SetValue(row, 0, ref value);
        }

        public void SetValue(int row, int column, ref object value)
        {
            if (row < 0)
                throw new System.ArgumentOutOfRangeException("row");
            if (column < 0 || column >= _columns)
                throw new System.ArgumentOutOfRangeException("column");
            while (_rows.Count <= row)
                _rows.Add(new object[_columns]);
            _rows[row][column] = value;
        }
    }
}

/*
 * Walks a list of strings one at a time through the IEnumBSTR COM interface, so the list can be
 * passed where ArcObjects expects that enumerator. The list is stored as the reference given, so
 * changes made to it later show up during enumeration.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    [GuidAttribute("8733115E-46A9-49B1-B683-70A0CF204F8E")]
    [ComVisibleAttribute(true)]
    public class EnumBSTR: IEnumBSTR
    {
        private List<string> _strings;
        private int _currentIndex;

        internal EnumBSTR(List<string> strings)
        {
            // Starting at -1 makes the first Next call return element 0.
            _currentIndex = -1;
            _strings = strings;
        }

        #region IEnumBSTR Members

        public string Next()
        {
            _currentIndex++;
            // Next increments before the bounds check, so each call past the end moves the index
            // further and throws COMException with error code 1 until Reset is called.
            if (_strings.Count > _currentIndex)
                return _strings[_currentIndex];
            else
                throw new COMException ("No more strings.",1);
        }

        public void Reset()
        {
            // Reset puts the index back before the first element, so enumeration can start over.
            _currentIndex = -1;
        }

        #endregion
    }
}

/*
 * Declares a COM-visible interface whose single method takes an original and a target geodatabase
 * version.
 */
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geodatabase;


namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// COM identifies it by this fixed GUID, without IDispatch.
    /// </summary>
    [ComVisible(true)]
    [Guid("14AEEE58-CC64-4605-9155-9D4ED00A3321")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface INameChangeVersionImpl
    {
        void ChangeVersion([In] IVersion originalVersion,
                           [In] IVersion targetVersion);
    }
}

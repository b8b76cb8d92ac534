/*
 * COM-visible IUnknown interface exposing one read-only integer, StateID, which has no setter, so
 * callers can only read it.
 */
using System.Runtime.InteropServices;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    [ComVisible(true),
    Guid("2E31D995-E9D4-11D1-AA82-00C04FA37585"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVersionImpl
    {
        #region Public Members
        #region Properties
        int StateID { get; }
        #endregion Properties
        #endregion Public Members 
    }
}

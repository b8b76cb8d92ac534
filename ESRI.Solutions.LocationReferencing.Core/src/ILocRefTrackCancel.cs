namespace ESRI.Solutions.LocationReferencing.Core {
    using System.Runtime.InteropServices;
    using ESRI.ArcGIS.Geodatabase;
    using ESRI.ArcGIS.esriSystem;

    /// <summary>
    /// Sets up LocRefTrackCancelClass with the tracker and messages it forwards to.
    /// </summary>
    public interface ILocRefTrackCancel {

        void Init([In] [MarshalAs(UnmanagedType.Interface)] ITrackCancel pTrackCancel, [In] [MarshalAs(UnmanagedType.Interface)] IGPMessages pMessages, [In] [MarshalAs(UnmanagedType.Bool)] bool isAsync);
    }
}

namespace ESRI.Solutions.LocationReferencing.Core {
    using System.Runtime.InteropServices;

    /// <summary>
    /// Raises ILocRefEvents.OnEditListenerFlagChanged to the listeners of LocRefEventsHelperClass.
    /// </summary>
    public interface ILocRefEventsHelper {

        /// <summary>
        /// Pass true when edit listeners are being suspended and false when they resume.
        /// </summary>
        void FireOnEditListenerFlagChanged([In] bool isSuspendEditListeners);
    }
}

/*
 * Declares a creatable COM class whose members all lack a managed body. Each is extern with
 * runtime InternalCall, so the interop runtime forwards every call to the native object's matching
 * interface method. The object raises an edit-listener flag event and exposes the connection-point
 * interfaces that event sinks use to subscribe to it.
 */
namespace ESRI.Solutions.LocationReferencing.Core {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using ESRI.ArcGIS.Geodatabase;
    using ESRI.ArcGIS.esriSystem;

    /// <summary>
    /// With ComImport and this Guid, new LocRefEventsHelperClass() creates the native object by
    /// class ID. ComSourceInterfaces names ILocRefEvents as the outgoing interface that the runtime
    /// surfaces as the OnEditListenerFlagChanged .NET event.
    /// </summary>
    [Guid("0E160C64-4769-4230-919D-C1BA89F15ED6")]
    [ComSourceInterfaces(typeof(ILocRefEvents))]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComImport()]
    public class LocRefEventsHelperClass : LocRefEventsHelper, ISupportErrorInfo, ILocRefEvents_Event, IConnectionPointContainer, ILocRefEventsHelper {
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void InterfaceSupportsErrorInfo([In] ref Guid riid);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void EnumConnectionPoints([MarshalAs(UnmanagedType.Interface)] out IEnumConnectionPoints ppEnum);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void FindConnectionPoint([In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out IConnectionPoint ppCP);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void FireOnEditListenerFlagChanged([In] bool isSuspendEditListeners);

        /// <summary>
        /// The ILocRefEvents_Event event; the runtime routes subscriptions to the connection point
        /// through ILocRefEvents_EventProvider.
        /// </summary>
        public virtual extern event ILocRefEvents_OnEditListenerFlagChangedEventHandler OnEditListenerFlagChanged;
    }
}

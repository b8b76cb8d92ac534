/*
 * Wraps a native object that is both a cancel tracker and a step progressor, so the same instance
 * tells long-running work whether to stop and reports how far it has got. Every member is an
 * extern runtime call that COM interop forwards to the native object's interface of the same name.
 * Since no member uses PreserveSig, a failing HRESULT surfaces as a .NET exception rather than a
 * returned code. The cancel members (Continue, Cancel, Reset, CancelOnClick, CancelOnKeyPress) and
 * the progress members (MinRange, MaxRange, StepValue, Position, Step, Message) all act on that
 * one native object.
 */
namespace ESRI.Solutions.LocationReferencing.Core {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using ESRI.ArcGIS.Geodatabase;
    using ESRI.ArcGIS.esriSystem;

    /// <summary>
    /// ComImport with this Guid makes construction create the native object by class ID, and
    /// TypeLibType FCanCreate marks the class as creatable in the type library.
    /// </summary>
    [Guid("299382E6-D224-4898-AF38-2376F932F18D")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComImport()]
    public class LocRefTrackCancelClass : LocRefTrackCancel, ISupportErrorInfo, ITrackCancel, IProgressor, IStepProgressor, ILocRefTrackCancel {
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void InterfaceSupportsErrorInfo([In] ref Guid riid);
        
        /// <summary>
        /// Continue receives a 4-byte Win32 BOOL converted to bool. Under the ITrackCancel contract
        /// it turns false once Cancel has been called or a cancelling click or key press was seen,
        /// and Reset clears that state.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public virtual extern bool Continue();
        
        public virtual extern bool ProcessMessages {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Bool)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In, MarshalAs(UnmanagedType.Bool)]
            set;
        }
        
        /// <summary>
        /// CheckTime is an interval in milliseconds that the tracker uses to space its checks for
        /// cancel input.
        /// </summary>
        public virtual extern int CheckTime {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.I4)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In, MarshalAs(UnmanagedType.I4)]
            set;
        }
        
        /// <summary>
        /// StartTimer takes the window handle and the interval as 32-bit integers; call it before
        /// reading TimerFired, which reports whether the interval has elapsed, and end the timing
        /// with StopTimer.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void StartTimer([In] [MarshalAs(UnmanagedType.I4)] int hWnd, [In] [MarshalAs(UnmanagedType.I4)] int Milliseconds);
        
        public virtual extern bool TimerFired {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Bool)]
            get;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void StopTimer();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Cancel();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Reset();
        
        /// <summary>
        /// CancelOnClick and CancelOnKeyPress choose which kinds of user input count as a cancel
        /// request that Continue reports.
        /// </summary>
        public virtual extern bool CancelOnClick {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Bool)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In, MarshalAs(UnmanagedType.Bool)]
            set;
        }
        
        public virtual extern bool CancelOnKeyPress {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Bool)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In, MarshalAs(UnmanagedType.Bool)]
            set;
        }
        
        /// <summary>
        /// Progressor gets or replaces an attached IProgressor, which is passed as a COM interface
        /// pointer.
        /// </summary>
        public virtual extern IProgressor Progressor {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In, MarshalAs(UnmanagedType.Interface)]
            set;
        }

        /// <summary>
        /// Explicit IStepProgressor.Message, so it is reachable only through that interface. The
        /// public Message property reaches the same COM property through the class.
        /// </summary>
        extern string ESRI.ArcGIS.esriSystem.IStepProgressor.Message {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Message crosses the COM boundary as a BSTR in both directions.
        /// </summary>
        public virtual extern string Message {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// The public Show, Step and Hide answer calls made through the class itself; Step advances
        /// Position by StepValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Show();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Step();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Hide();

        /// <summary>
        /// These explicit versions are reached only through an IStepProgressor reference, and like
        /// the public ones they forward to the same native object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        extern void IStepProgressor.Show();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        extern void IStepProgressor.Step();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        extern void IStepProgressor.Hide();

        /// <summary>
        /// MinRange, MaxRange and StepValue set the progress scale. For example, with MinRange 0,
        /// MaxRange 100 and StepValue 10, each Step adds 10 to Position, so ten steps move it from
        /// 0 to 100.
        /// </summary>
        public virtual extern int MinRange {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.I4)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In, MarshalAs(UnmanagedType.I4)]
            set;
        }
        
        public virtual extern int MaxRange {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.I4)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In, MarshalAs(UnmanagedType.I4)]
            set;
        }
        
        public virtual extern int StepValue {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.I4)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In, MarshalAs(UnmanagedType.I4)]
            set;
        }
        
        /// <summary>
        /// Position can also be set directly, which moves the progressor without going through
        /// Step.
        /// </summary>
        public virtual extern int Position {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.I4)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In, MarshalAs(UnmanagedType.I4)]
            set;
        }
        
        /// <summary>
        /// OffsetPosition moves Position by offsetValue rather than by StepValue; a position of 30
        /// with an offset of -10 gives 20.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.I4)]
        public virtual extern int OffsetPosition([In] [MarshalAs(UnmanagedType.I4)] int offsetValue);
        
        /// <summary>
        /// Init passes in an existing ITrackCancel and an IGPMessages collection as COM interface
        /// pointers, plus isAsync as a 4-byte Win32 BOOL.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Init([In] [MarshalAs(UnmanagedType.Interface)] ITrackCancel pTrackCancel, [In] [MarshalAs(UnmanagedType.Interface)] IGPMessages pMessages, [In] [MarshalAs(UnmanagedType.Bool)] bool isAsync);
    }
}

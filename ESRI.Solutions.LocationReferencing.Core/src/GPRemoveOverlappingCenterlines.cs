/*
 * Exposes two COM-registered geoprocessing function classes to .NET, so managed code can create
 * them with new and drive them through the IGPFunction, IGPFunction2, IGPToolBackground and
 * ISupportErrorInfo interfaces. Every member is extern, so no logic runs in managed code. The
 * interop runtime activates the COM object registered under each class's Guid and forwards each
 * call to it, marshaling strings, interfaces and variants on the way. From the signatures,
 * parameter descriptions come from ParameterInfo, and Validate, UpdateParameters and
 * UpdateMessages work on an array of parameter values. Execute receives such an array together
 * with a cancel tracker, an environment manager and a message sink. The two classes declare the
 * same member set and differ only in their CLSID and the coclass interface they implement.
 */
namespace ESRI.Solutions.LocationReferencing.Core
{
	using ESRI.ArcGIS.Geodatabase;
	using ESRI.ArcGIS.Geoprocessing;
	using ESRI.ArcGIS.esriSystem;
	using System;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;

	#region Class Definition
	/// <summary>
	/// ComImport together with Guid makes new on this class create the COM object registered under
	/// that CLSID. ClassInterfaceType.None means no class interface is generated, so the object is
	/// reached through the interfaces listed on the declaration. FCanCreate marks the coclass as
	/// creatable.
	/// </summary>
	[ComImport]
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	[Guid("FC097C43-E3B0-4C3B-9F6A-2A5CC0DDAC1D")]
	public class GPRemoveOverlappingCenterlinesAsyncClass : GPRemoveOverlappingCenterlinesAsync, ISupportErrorInfo, IGPFunction, IGPFunction2, IGPToolBackground
	{
		/// <summary>
		/// Reports whether the interface named by riid supplies rich error information; interop can
		/// use this to fill exception details when a call fails. riid is passed by reference but
		/// marked In, so nothing is copied back.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void InterfaceSupportsErrorInfo([In] ref Guid riid);

		/// <summary>
		/// The public virtual members serve as the implicit interface implementations, including
		/// those of IGPFunction. BStr marshaling converts the COM BSTR result into a managed
		/// string.
		/// </summary>
		public virtual extern string Name
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
		public virtual extern string DisplayName
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
		/// <summary>
		/// The array comes back as an interface pointer wrapped in a runtime callable wrapper, so
		/// elements must be read through IArray rather than as a managed collection.
		/// </summary>
		public virtual extern IArray ParameterInfo
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		/// <summary>
		/// The UID identifies a COM class rather than an instance, so callers must activate it
		/// themselves.
		/// </summary>
		public virtual extern UID DialogCLSID
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		public virtual extern IName FullName
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		public virtual extern string HelpFile
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
		/// <summary>
		/// An int needs no MarshalAs, since it crosses the COM boundary unchanged.
		/// </summary>
		public virtual extern int HelpContext
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}
		public virtual extern string MetadataFile
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern bool IsLicensed();

		/// <summary>
		/// UnmanagedType.Struct maps the returned VARIANT to a managed object, so callers must
		/// check its runtime type before casting.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Struct)]
		public virtual extern object GetRenderer([In] [MarshalAs(UnmanagedType.Interface)] IGPParameter pParam);

		/// <summary>
		/// The updateValues flag and the environment manager are passed straight to the COM object,
		/// and the messages it builds are returned as an IGPMessages wrapper.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern IGPMessages Validate([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] bool updateValues, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr);

		/// <summary>
		/// Returns nothing; results and problems reach the caller only through the message
		/// argument, or as a COMException when the call returns a failing HRESULT.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Execute([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] [MarshalAs(UnmanagedType.Interface)] ITrackCancel TrackCancel, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr, [In] [MarshalAs(UnmanagedType.Interface)] IGPMessages message);

		/// <summary>
		/// These explicit IGPFunction2 implementations are the ones C# binds when the object is
		/// called through an IGPFunction2 reference, while the public members above serve other
		/// references. Any change to a member signature must therefore be made in both places.
		/// </summary>
		extern string IGPFunction2.Name
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
		extern string IGPFunction2.DisplayName
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
		extern IArray IGPFunction2.ParameterInfo
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		extern UID IGPFunction2.DialogCLSID
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		extern IName IGPFunction2.FullName
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		extern string IGPFunction2.HelpFile
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
		extern int IGPFunction2.HelpContext
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}
		extern string IGPFunction2.MetadataFile
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
		/// <summary>
		/// Invoked through IGPFunction2 references; the public IsLicensed above answers calls made
		/// through the class or other interfaces.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern bool IGPFunction2.IsLicensed();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Struct)]
		extern object IGPFunction2.GetRenderer([In] [MarshalAs(UnmanagedType.Interface)] IGPParameter pParam);

		/// <summary>
		/// Same contract as the public Validate, reached only when the caller holds an IGPFunction2
		/// reference.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		extern IGPMessages IGPFunction2.Validate([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] bool updateValues, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr);

		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IGPFunction2.Execute([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] [MarshalAs(UnmanagedType.Interface)] ITrackCancel TrackCancel, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr, [In] [MarshalAs(UnmanagedType.Interface)] IGPMessages message);

		/// <summary>
		/// Receives the current parameter values and environment manager and returns nothing, so
		/// any effect must appear in the objects passed in.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void UpdateParameters([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr);

		/// <summary>
		/// Like UpdateParameters, but also takes a message collection, which gives the COM object a
		/// place to attach messages about the current values.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void UpdateMessages([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr, [In] [MarshalAs(UnmanagedType.Interface)] IGPMessages Messages);

		/// <summary>
		/// This is the only read-write property; the setter's value is marked In and is sent to the
		/// COM object, where the getter reads it back.
		/// </summary>
		public virtual extern bool CanRunInBackground
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			set;
		}
	}
	#endregion

	#region Class Definition
	/// <summary>
	/// Same interop arrangement as the class above, but under a different CLSID and coclass
	/// interface. The different order of the attributes has no effect.
	/// </summary>
	[ComImport]
	[Guid("4FFBBCE1-7371-48D3-BDA8-C04F3D732306")]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	[ClassInterface(ClassInterfaceType.None)]
	public class GPRemoveOverlappingCenterlinesClass : GPRemoveOverlappingCenterlines, ISupportErrorInfo, IGPFunction, IGPFunction2, IGPToolBackground
	{
		/// <summary>
		/// Same error-information query as in the first class, answered by the COM object behind
		/// this CLSID.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void InterfaceSupportsErrorInfo([In] ref Guid riid);

		public virtual extern string Name
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
		public virtual extern string DisplayName
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
		public virtual extern IArray ParameterInfo
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		public virtual extern UID DialogCLSID
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		public virtual extern IName FullName
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		public virtual extern string HelpFile
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
		public virtual extern int HelpContext
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}
		public virtual extern string MetadataFile
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern bool IsLicensed();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Struct)]
		public virtual extern object GetRenderer([In] [MarshalAs(UnmanagedType.Interface)] IGPParameter pParam);

		/// <summary>
		/// The updateValues flag is forwarded unchanged, and the returned messages describe the
		/// given parameter values as judged by this COM object.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern IGPMessages Validate([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] bool updateValues, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr);

		/// <summary>
		/// Failures surface as a COMException built from the returned HRESULT, with details filled
		/// in through the error-information support above.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Execute([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] [MarshalAs(UnmanagedType.Interface)] ITrackCancel TrackCancel, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr, [In] [MarshalAs(UnmanagedType.Interface)] IGPMessages message);

		/// <summary>
		/// Explicit IGPFunction2 members for this class, bound only when callers use an
		/// IGPFunction2 reference. They must stay in step with the public members above.
		/// </summary>
		extern string IGPFunction2.Name
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
		extern string IGPFunction2.DisplayName
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
		extern IArray IGPFunction2.ParameterInfo
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		extern UID IGPFunction2.DialogCLSID
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		extern IName IGPFunction2.FullName
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		extern string IGPFunction2.HelpFile
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
		extern int IGPFunction2.HelpContext
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}
		extern string IGPFunction2.MetadataFile
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern bool IGPFunction2.IsLicensed();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Struct)]
		extern object IGPFunction2.GetRenderer([In] [MarshalAs(UnmanagedType.Interface)] IGPParameter pParam);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		extern IGPMessages IGPFunction2.Validate([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] bool updateValues, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr);

		/// <summary>
		/// Reached only through an IGPFunction2 reference, with the same four arguments as the
		/// public Execute.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IGPFunction2.Execute([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] [MarshalAs(UnmanagedType.Interface)] ITrackCancel TrackCancel, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr, [In] [MarshalAs(UnmanagedType.Interface)] IGPMessages message);

		/// <summary>
		/// Takes the same value array and environment manager as in the first class and forwards
		/// them unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void UpdateParameters([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr);

		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void UpdateMessages([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr, [In] [MarshalAs(UnmanagedType.Interface)] IGPMessages Messages);

		/// <summary>
		/// The value assigned here is stored by the COM object behind this CLSID, separately from
		/// any instance of the first class.
		/// </summary>
		public virtual extern bool CanRunInBackground
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			set;
		}
	}
	#endregion
}

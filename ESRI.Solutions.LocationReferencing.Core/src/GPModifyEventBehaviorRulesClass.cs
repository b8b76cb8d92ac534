/*
 * Exposes a native COM geoprocessing tool to managed callers. The class has no managed bodies: the
 * runtime forwards every extern member marked InternalCall to the native object whose class id is
 * the Guid below. The members cover descriptive getters, validation and execution calls, and a
 * background-run flag, and all of them act on the state of that one native instance. No member
 * sets PreserveSig, so a failing HRESULT from native code reaches the caller as an exception
 * rather than as a return value.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ESRI.Solutions.LocationReferencing.Core
{
	/// <summary>
	/// ClassInterfaceType.None generates no class interface, so the object is reached only through
	/// the interfaces listed. FCanCreate marks the coclass as creatable, which lets new construct
	/// the native object from the Guid.
	/// </summary>
	[ComImport]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("385BC171-5D0B-4C39-BE5F-DA7CD63B61C8")]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	public class GPModifyEventBehaviorRulesClass : GPModifyEventBehaviorRules, ESRI.ArcGIS.esriSystem.ISupportErrorInfo, ESRI.ArcGIS.Geoprocessing.IGPFunction, ESRI.ArcGIS.Geoprocessing.IGPFunction2, ESRI.ArcGIS.Geoprocessing.IGPToolBackground
	{
		/// <summary>
		/// The interface id is passed by reference with In, so native code receives the Guid, but
		/// any change it makes is not copied back.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void InterfaceSupportsErrorInfo([In] ref Guid riid);

		/// <summary>
		/// The marshaler converts the BSTR from the native getter into a managed string and frees
		/// the native buffer.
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
		/// The array comes back as a COM interface pointer, so the caller holds a runtime callable
		/// wrapper over the native array rather than a managed copy.
		/// </summary>
		public virtual extern ESRI.ArcGIS.esriSystem.IArray ParameterInfo
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		public virtual extern ESRI.ArcGIS.esriSystem.UID DialogCLSID
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		public virtual extern ESRI.ArcGIS.esriSystem.IName FullName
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
		/// An int is blittable, so it needs no MarshalAs and passes through unchanged.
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
		/// UnmanagedType.Struct on an object return means a VARIANT. The result can be any boxed
		/// type the VARIANT carries, or null when the VARIANT is empty.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Struct)]
		public virtual extern object GetRenderer([In][MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPParameter pParam);

		/// <summary>
		/// updateValues uses the default COM marshaling for bool, which is a VARIANT_BOOL. The
		/// returned messages object is a wrapper over the native instance.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern ESRI.ArcGIS.Geodatabase.IGPMessages Validate([In][MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IArray paramvalues, [In] bool updateValues, [In][MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr);

		/// <summary>
		/// The method returns nothing, so any output has to come back through the objects passed
		/// in, such as the messages argument.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Execute([In][MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IArray paramvalues, [In][MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.ITrackCancel TrackCancel, [In][MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr, [In][MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geodatabase.IGPMessages message);

		/// <summary>
		/// These explicit IGPFunction2 members repeat the public signatures. Calls made through an
		/// IGPFunction2 reference are routed here, while calls through the class type reach the
		/// public versions.
		/// </summary>
		extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.Name
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.DisplayName
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		extern ESRI.ArcGIS.esriSystem.IArray ESRI.ArcGIS.Geoprocessing.IGPFunction2.ParameterInfo
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		extern ESRI.ArcGIS.esriSystem.UID ESRI.ArcGIS.Geoprocessing.IGPFunction2.DialogCLSID
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		extern ESRI.ArcGIS.esriSystem.IName ESRI.ArcGIS.Geoprocessing.IGPFunction2.FullName
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.HelpFile
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		extern int ESRI.ArcGIS.Geoprocessing.IGPFunction2.HelpContext
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}

		extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.MetadataFile
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		extern bool ESRI.ArcGIS.Geoprocessing.IGPFunction2.IsLicensed();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Struct)]
		extern object ESRI.ArcGIS.Geoprocessing.IGPFunction2.GetRenderer([In][MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPParameter pParam);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		extern ESRI.ArcGIS.Geodatabase.IGPMessages ESRI.ArcGIS.Geoprocessing.IGPFunction2.Validate([In][MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IArray paramvalues, [In] bool updateValues, [In][MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr);

		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void ESRI.ArcGIS.Geoprocessing.IGPFunction2.Execute([In][MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IArray paramvalues, [In][MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.ITrackCancel TrackCancel, [In][MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr, [In][MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geodatabase.IGPMessages message);

		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void UpdateParameters([In][MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IArray paramvalues, [In][MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager pEnvMgr);

		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void UpdateMessages([In][MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IArray paramvalues, [In][MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager pEnvMgr, [In][MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geodatabase.IGPMessages Messages);

		/// <summary>
		/// The setter's value is marked In, so it only flows into native code. The getter returns
		/// whatever the native object holds.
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
}

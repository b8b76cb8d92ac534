/*
 * Wraps a COM geoprocessing function for .NET callers, so it can be created with `new` and driven
 * through IGPFunction, IGPFunction2, ISupportErrorInfo and IGPToolBackground. Each member is an
 * extern declaration that the runtime dispatches to the COM object, and no managed logic or state
 * lives here. The IGPFunction and IGPFunction2 members share the same names and signatures. The
 * public virtual members serve the non-explicit interfaces, and the explicit `IGPFunction2.`
 * members bind calls made through an IGPFunction2 reference. The background-execution flag is the
 * only member that can be both read and written.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.Solutions.LocationReferencing.Core
{
	/// <summary>
	/// The Guid is the CLSID that the runtime activates when this class is constructed. Because
	/// ClassInterfaceType.None generates no class interface, callers must cast to one of the listed
	/// interfaces to reach any member.
	/// </summary>
	[ComImport]
	[Guid("36671276-190B-495B-A665-ED011C85D5E6")]
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	public class GPAppendEventsAsyncClass : GPAppendEventsAsync, ISupportErrorInfo, IGPFunction, IGPFunction2, IGPToolBackground
	{
		/// <summary>
		/// The Guid is passed by reference and marked In, so the COM side receives a pointer to the
		/// caller's value but does not return changes to it.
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

		/// <summary>
		/// The parameter definitions come back as an IArray interface pointer produced by the COM
		/// object, and nothing is cached on the managed side.
		/// </summary>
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

		/// <summary>
		/// The answer is computed by the COM object each time the method is called.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern bool IsLicensed();

		/// <summary>
		/// The result is marshalled as a VARIANT and arrives as a managed object. Callers must
		/// check its runtime type, because the signature fixes no particular type.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Struct)]
		public virtual extern object GetRenderer([In][MarshalAs(UnmanagedType.Interface)] IGPParameter pParam);

		/// <summary>
		/// The updateValues flag goes in as a plain bool, while the parameter array and environment
		/// manager pass in as interface pointers. The COM object creates and returns the resulting
		/// messages.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern IGPMessages Validate([In][MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] bool updateValues, [In][MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr);

		/// <summary>
		/// All four arguments are interface pointers marked In. Any results reach the caller
		/// through the state of the passed IGPMessages and parameter objects, because the method
		/// returns nothing.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Execute([In][MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In][MarshalAs(UnmanagedType.Interface)] ITrackCancel TrackCancel, [In][MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr, [In][MarshalAs(UnmanagedType.Interface)] IGPMessages message);

		/// <summary>
		/// These explicit implementations are separate slots from the public members above. Editing
		/// the attributes on one set leaves the other set unchanged.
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
		/// This is reached only through an IGPFunction2 reference and cannot be called on the class
		/// type directly.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern bool IGPFunction2.IsLicensed();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Struct)]
		extern object IGPFunction2.GetRenderer([In][MarshalAs(UnmanagedType.Interface)] IGPParameter pParam);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		extern IGPMessages IGPFunction2.Validate([In][MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] bool updateValues, [In][MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr);

		/// <summary>
		/// Its signature matches the public Execute exactly, so callers of either interface pass
		/// the same argument shapes.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IGPFunction2.Execute([In][MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In][MarshalAs(UnmanagedType.Interface)] ITrackCancel TrackCancel, [In][MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr, [In][MarshalAs(UnmanagedType.Interface)] IGPMessages message);

		/// <summary>
		/// The parameter array and environment manager are passed in as interface pointers, and any
		/// updates happen on those COM objects, because the method returns nothing.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void UpdateParameters([In][MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In][MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr);

		/// <summary>
		/// Messages are supplied by the caller, and the COM object writes into that collection
		/// instead of returning a new one.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void UpdateMessages([In][MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In][MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr, [In][MarshalAs(UnmanagedType.Interface)] IGPMessages Messages);

		/// <summary>
		/// This is the only member with a setter. Reads and writes both go straight to the COM
		/// object, so the value seen is whatever that object currently holds.
		/// </summary>
		public virtual extern bool CanRunInBackground
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
			// The In attribute on the setter's value means the bool is passed only into the COM
			// call.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			set;
		}
	}
}

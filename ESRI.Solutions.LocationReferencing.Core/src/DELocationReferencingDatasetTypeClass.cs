/*
 * Exposes a COM class to .NET code as a runtime-callable wrapper, so managed callers can create it
 * and use it through its interfaces: the GP data type, data element type, dataset and geodataset
 * type, Gx filter info and cloning. No member has a managed body. Each property getter and method
 * is an extern declaration, and the runtime forwards every call to the COM object's own
 * implementation. The code therefore holds no managed state and requires no call order. The
 * attributes on each member only fix how arguments and results cross the managed/unmanaged
 * boundary.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.Solutions.LocationReferencing.Core
{
	/// <summary>
	/// ComImport together with the Guid means that `new DELocationReferencingDatasetTypeClass()`
	/// makes the runtime create the COM object registered under that CLSID, and changing the Guid
	/// points the wrapper at a different class. With ClassInterfaceType.None no class interface is
	/// generated, so callers reach the object only through the interfaces listed on the class.
	/// </summary>
	[ComImport]
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	[Guid("84C54155-9A81-4251-BAC1-B49A488A5E0B")]
	public class DELocationReferencingDatasetTypeClass : DELocationReferencingDatasetType, IGPDataType, IDataElementType, IDEDatasetType, IDEGeoDatasetType, IGxFilterInfo, IClone
	{
		/// <summary>
		/// The result comes back from COM as a BSTR, and the runtime copies it into a managed
		/// string and frees the native buffer.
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
		/// Returns a COM interface pointer that the runtime wraps as a UID object.
		/// </summary>
		public virtual extern UID ControlCLSID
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
		/// The text argument is marked In and marshalled as a BSTR, so it travels only into the COM
		/// call and no change made to it comes back.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern IGPValue CreateValue([In][MarshalAs(UnmanagedType.BStr)] string text);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern IGPMessage ValidateDataType([In][MarshalAs(UnmanagedType.Interface)] IGPDataType Type);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern IGPMessage ValidateValue([In][MarshalAs(UnmanagedType.Interface)] IGPValue Value, [In][MarshalAs(UnmanagedType.Interface)] IGPDomain Domain);

		/// <summary>
		/// Both paths are passed in as separate BSTRs, and the COM side builds the IDataElement it
		/// returns from them.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern IDataElement CreateOutputDataElement([In][MarshalAs(UnmanagedType.BStr)] string CatalogPath, [In][MarshalAs(UnmanagedType.BStr)] string optionalWorkspace);

		public virtual extern IArray OpenGxObjectFilters
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		public virtual extern IArray SaveGxObjectFilters
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// The copy is made by the COM object and arrives as a new IClone interface pointer, not as
		/// an instance of this wrapper type.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern IClone Clone();

		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Assign([In][MarshalAs(UnmanagedType.Interface)] IClone src);

		/// <summary>
		/// With no MarshalAs attribute, a bool in a COM interop signature is marshalled by default
		/// as a VARIANT_BOOL, so the COM result is converted to a managed true or false.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern bool IsEqual([In][MarshalAs(UnmanagedType.Interface)] IClone other);

		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern bool IsIdentical([In][MarshalAs(UnmanagedType.Interface)] IClone other);
	}
}

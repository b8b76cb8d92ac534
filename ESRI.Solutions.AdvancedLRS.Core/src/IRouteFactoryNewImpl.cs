/*
 * COM-visible IUnknown interface whose single method hands back a newly created object through an
 * out parameter marshaled as a COM interface.
 */
using System.Runtime.InteropServices;

namespace ESRI.Solutions.AdvancedLRS.Core
{
	[ComVisible(true), 
	Guid("09F0AC74-6F9B-11D4-9FE3-00C04F6BDF06"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)] 
	public interface IRouteFactoryNewImpl
	{
		#region Methods
		/// <summary>
		/// Creates an object.
		/// </summary>
		/// <param name="instance">The instance.</param>
		void CreateObject([MarshalAs(UnmanagedType.Interface)]out object instance);
		#endregion Methods
	}
}

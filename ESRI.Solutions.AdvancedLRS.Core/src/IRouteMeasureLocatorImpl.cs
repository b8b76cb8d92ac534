using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.Solutions.AdvancedLRS.Core
{
	/// <summary>
	/// Initialize has to run before the locator is used; the factory passed in caches the route
	/// locator it creates.
	/// </summary>
	[ComVisible(true), 
	Guid("DC06369C-0A47-11d4-9FAD-00C04F6BDF06"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IRouteMeasureLocatorImpl
	{
		#region Methods
		/// <summary>
		/// Initializes the specified LRS geodatabase using the given parameters.
		/// NOTE: the IRouteLocatorFactory object is used in caching the route locator object of this IRouteMeasureLocator object.
		/// </summary>
		/// <param name="routeFClass">The LRS network feature class.</param>
		/// <param name="routeIDFieldName">Name of the route ID field.</param>
		/// <param name="measureUnits">The route measurement unit.</param>
		/// <param name="routeWhereClause">A SQL expresssion to refine the LRS route features. Pass NULL or String.Empty if all the features of the network feature class shall be used.</param>
		/// <param name="factory">The route locator factory we will be using to cache route locators.</param>
		void Initialize([In] IFeatureClass routeFClass,
			[In, MarshalAs(UnmanagedType.BStr)] string routeIDFieldName,
			[In] esriUnits measureUnits, [In, MarshalAs(UnmanagedType.BStr)]
			string routeWhereClause, [In] IRouteLocatorFactory factory);
        #endregion Methods
    }

}

using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Location;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Route locators are cached by name; RemoveFromCache lets one be released.
    /// </summary>
    [ComVisible(true),
    Guid("09F0AC72-6F9B-11D4-9FE3-00C04F6BDF06"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IRouteLocatorFactory
    {
        #region Methods
        /// <summary>
        /// Opens the specified route locator.
        /// </summary>
        /// <param name="name">The route locator name.</param>
        /// <param name="aRouteLocator">A route locator.</param>
        void Open([In] IRouteLocatorName name, [MarshalAs(UnmanagedType.Interface)]out object aRouteLocator);

        /// <summary>
        /// Removes from cache.
        /// </summary>
        /// <param name="aRouteLocator">A route locator.</param>
        void RemoveFromCache([In, MarshalAs(UnmanagedType.Interface)] object aRouteLocator);

        /// <summary>
        /// Creates the route locator name from the given feature class.
        /// </summary>
        /// <param name="routeFeatureClass">The route feature class.</param>
        /// <returns>The route locator name.</returns>
        IRouteLocatorName CreateRouteLocatorName([In] IFeatureClass routeFeatureClass);

        /// <summary>
        /// Determines whether the given route locator names are equal.
        /// </summary>
        /// <param name="routeLocatorName">Name of the route locator.</param>
        /// <param name="otherRouteLocatorName">Other name of the route locator.</param>
        /// <returns>
        /// 	<c>true</c> if route locator names are same; otherwise, <c>false</c>.
        /// </returns>
        bool AreEqual([In] IRouteLocatorName routeLocatorName, [In] IRouteLocatorName otherRouteLocatorName);
        #endregion
    }
}

#region "Using References"
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Location;
#endregion

namespace ESRI.Solutions.AdvancedLRS.Core
{
	/// <summary>
	/// COM interface with a fixed IID and IUnknown-only dispatch; member order is the vtable
	/// layout.
	/// </summary>
	[ComVisible(true),
	Guid("CDF0439C-229B-11d4-9FC2-00C04F6BDF06"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IRouteEventLocatorImpl
	{
		#region Methods
		/// <summary>
		/// Builds the route filter from the given input event source and the expanded search distance to make use of the RouteLocator's QueryLocations.
		/// </summary>
		/// <param name="eventSourceFilter">The input event source.</param>
		/// <param name="expandSpatialEnvelope">The expanded search distance.</param>
		/// <param name="routeFilter">Output route filter</param>
		void BuildRouteFilter([In] IQueryFilter eventSourceFilter,
			[In] double expandSpatialEnvelope, out IQueryFilter routeFilter);
        /// <summary>
        /// Extracts and saves the rid and shape associated with a route feature to be used in the process of shape retrieval.
        /// </summary>
        /// <param name="routeFeature">The input route feature.</param>
        /// <param name="rid">Output rid.</param>
        /// <param name="routeShape">Output shape.</param>
        void ExtractRoute([In] IFeature routeFeature, out object rid,
			out IGeometry routeShape);
		/// <summary>
		/// Creates initial shape for event.
		/// </summary>
        /// <param name="eventProperties">The input event properties object.</param>
		/// <param name="result">Output shape.</param>
        void CreateEventShape([In] IRouteEventProperties eventProperties, out IGeometry result);

		/// <summary>
		/// Calculates final shape from initial shape, and location information.
		/// </summary>
		/// <param name="enumRtes">The enum geoemtry associated with this event.</param>
		/// <param name="location">The location of this event.</param>
		/// <param name="eventShp">The shape initially created for this event.</param>
		/// <param name="locatingError">Any locating error, if occured, while calculating the shape.</param>
		void QueryEventShape([In] IEnumGeometry enumRtes,
			[In] IRouteLocation location, IGeometry eventShp,
			out esriLocatingError locatingError);
        /// <summary>
        /// Retrieves all route features with specified rid. 
        /// </summary>
        /// <param name="rid">Input rid.</param>
        /// <returns>An ISet of all route features with specified rid.</returns>
        ISet GetRouteFeatures([In] object rid);
		/// <summary>
        /// Constructs fields for the event. These fields include required and mandatory fields. If event has source, fields from source is copied for both required, mandatory and display fields.
		/// </summary>
        /// <param name="eventProperties">The input event properties object.</param>
		/// <param name="shapeFieldName">Name of the shape field.</param>
		/// <param name="sourceFields">The source fields.</param>
		/// <returns>output event fields.</returns>
        IFields ConstructEventRowFields([In] IRouteEventProperties eventProperties,
			[In, MarshalAs(UnmanagedType.BStr)] string shapeFieldName, [In] IFields sourceFields);
        /// <summary>
        /// Retrieves all anomaly reasons from the event shape featurecursor.
        /// 0 - LRS is not maware.
        /// 1 - LRS is maware but no anomaly found.
        /// 2 - Anomaly found/reported.
        /// In case of anomaly, the anomaly status is available from BSTR.Value at index 1.
        /// </summary>
        /// <param name="pFeatCursor">The input feature cursor.</param>
        /// <returns>The output anomaly reasons.</returns>
        IEnumBSTR GetRouteAnomaliesFromCursor([In] IFeatureCursor pFeatCursor);
		#endregion


	}
}

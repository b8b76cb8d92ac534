using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.Properties;

namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
	/// <summary>
	/// This class is used for accessing and changing the centerline feature class.
	/// </summary>
	[ComVisible(false)]
	public class CenterlineRepository : GdbBasedRepository<Centerline>
	{
		#region Constructors

		/// <summary>
		/// Constructor of the CenterlineRepository.
		/// </summary>
		/// <param name="lrs">LRS</param>
		/// <param name="useAllAttributes">Indicates whether repository should retrieve all attributes</param>
		public CenterlineRepository(Lrs lrs, bool useAllAttributes = false)
		{
			if (lrs == null)
			{
				throw new ArgumentNullException("lrs");
			}

			// The feature class is passed as an ITable, and the data object does all row access
			// through it.
			var centerlineData = new CenterlineData(lrs)
			{
				DataObjectTable = lrs.CenterlineFeatureClass as ITable,
				UseAllAttributes = useAllAttributes
			};
			GdbDataObject = centerlineData;
		}

		#endregion

		private CenterlineRepository() { }

		/// <summary>
		/// Get multiple Centerline objects from feature class by Route ID (LrsKey) using RouteGeometry to get centerline objects
		/// </summary>
		/// <param name="networkId">Permanent route network identifier</param>
		/// <param name="routeId">LRS route ID (LrsKey)</param>
		/// <param name="queryOrSpatialFilter">IQueryFilter or ISpatialFilter for the current query</param>
		/// <param name="callback">Background thread callback function (without parameters and no return value)</param>
		/// <param name="minimumProcessingTime">Background thread process time</param>
		/// <returns>A List of Centerline objects</returns>
		public List<Centerline> GetMultipleByRouteId(int networkId, string routeId, IQueryFilter queryOrSpatialFilter = null, Action callback = null, int minimumProcessingTime = 100)
		{
			// Here an empty route id throws, while the lower level method accepts it. The result
			// can be null when the route has no centerlines.
			if (String.IsNullOrEmpty(routeId))
			{
				throw new ArgumentNullException("routeId");
			}
			if (GdbDataObject == null)
			{
				throw new LrsConfigurationException(Resources.GdbDataObjectIsNotSet);
			}
			return ((CenterlineData)GdbDataObject).SelectAllByRouteId(networkId, routeId, queryOrSpatialFilter, callback, minimumProcessingTime);
		}

		/// <summary>
		/// Get multiple Centerline objects from feature class by Route ID (LrsKey) using RouteGeometry to get centerline objects
		/// </summary>
		/// <param name="networkId">Permanent route network identifier</param>
		/// <param name="routeId">LRS route ID (LrsKey)</param>
		/// <param name="fromMeasure">Start measure on the route</param>
		/// <param name="toMeasure">End measure on the route</param>
		/// <param name="callback">Background thread callback function (without parameters and no return value)</param>
		/// <param name="minimumProcessingTime">Background thread process time</param>
		/// <returns>A List of Centerline objects</returns>
		public List<Centerline> GetMultipleByRouteId(int networkId, string routeId, double fromMeasure, double toMeasure, Action callback = null, int minimumProcessingTime = 100)
		{
			// Returns an empty list, never null, when nothing is found. Only a null or empty route
			// id throws.
			if (String.IsNullOrEmpty(routeId))
			{
				throw new ArgumentNullException("routeId");
			}
			if (GdbDataObject == null)
			{
				throw new LrsConfigurationException(Resources.GdbDataObjectIsNotSet);
			}
			return ((CenterlineData)GdbDataObject).SelectAllByRouteId(networkId, routeId, fromMeasure, toMeasure, callback, minimumProcessingTime);
		}

		/// <summary>
		/// Returns null for a null or empty list instead of throwing.
		/// </summary>
		public List<Centerline> GetMultipleByCenterlineSequencesAsList(List<CenterlineSequence> centerlineSequences, bool applyTemporalViewDate = true, Action callback = null, int minimumProcessingTime = 100)
		{
			if (GdbDataObject == null)
			{
				throw new LrsConfigurationException(Resources.GdbDataObjectIsNotSet);
			}
			return ((CenterlineData)GdbDataObject).SelectAllByCenterlineSequencesAsList(centerlineSequences, applyTemporalViewDate, callback, minimumProcessingTime);
		}

		public Centerline GetSingleByRoadwayId(Guid roadwayId)
		{

			// Guid.Empty is rejected as if it were null, so no row with an empty identifier is
			// ever queried.
			if (roadwayId == Guid.Empty)
			{
				throw new ArgumentNullException("roadwayId");
			}
			if (GdbDataObject == null)
			{
				throw new LrsConfigurationException(Resources.GdbDataObjectIsNotSet);
			}
			// Returns null when no row matches, and the first match when several rows share the
			// identifier.
			return ((CenterlineData)GdbDataObject).SelectSingleByRoadwayId(roadwayId);
		}
	}
}

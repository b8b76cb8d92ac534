/*
 * Public entry point to the routes of one LRS network. The constructor finds the network by id in
 * lrs.Networks and sets up a NetworkRouteData, with the attribute option, as the repository's data
 * object. A negative id is rejected, and an id with no matching network throws LrsException.
 * GetSingleByRouteId forwards to that data object's SelectByRouteId.
 */
using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.Properties;

namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
	[ComVisible(false)]
	public class NetworkRouteRepository : GdbBasedRepository<NetworkRoute>
	{
		public NetworkRouteRepository(Lrs lrs, int networkId, bool useAllAttributes = false, ITable alternateTable = null)
		{
			if (lrs == null) throw new ArgumentNullException("lrs");
			if (networkId < 0) throw new ArgumentOutOfRangeException("networkId");
			var network = lrs.Networks.Find(obj => obj.NetworkId == networkId);
			if (network == null)
			{
				throw new LrsException(string.Format(Resources.CannotFindALRSNetworkWithId, networkId));
			}

			GdbDataObject = new NetworkRouteData(lrs, network, alternateTable)
			{
				UseAllAttributes = useAllAttributes
			};
		}

		private NetworkRouteRepository() { }

		public NetworkRoute GetSingleByRouteId(string routeId, bool applyTemporalViewDate = true)
		{
			if (string.IsNullOrEmpty(routeId)) throw new ArgumentNullException("routeId");
			return ((NetworkRouteData)GdbDataObject).SelectByRouteId(routeId, applyTemporalViewDate);
		}
	}
}

/*
 * Describes a route within an LRS and network, together with the temporal ranges it covers. It
 * sorts by LRS and then by network ID.
 */
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
using System;
using System.Collections.Generic;

namespace ESRI.Solutions.RoadsAndHighways.UI.HelperClasses
{
    public class RouteInfo : IComparable
    {
        public Lrs Lrs { get; set; }
        public Network Network { get; set; }

        public string RouteId { get; set; }
        /// <summary>
        /// Starts with exactly one range, built from the constructor dates; either date may be
        /// null.
        /// </summary>
        public List<TemporalRange> TemporalRanges { get; set; }

        public RouteInfo(Lrs lrs, Network network, string routeId, DateTime? fromDate, DateTime? toDate)
        {
            Lrs = lrs;
            Network = network;
            RouteId = routeId;

            TemporalRanges = new List<TemporalRange>();
            TemporalRanges.Add(new TemporalRange(fromDate, toDate));
        }

        /// <summary>
        /// A null argument sorts before this instance, and a non-RouteInfo argument throws. RouteId
        /// and TemporalRanges are not compared, so two routes in the same LRS and network compare
        /// as equal.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }

            if (obj is RouteInfo == false)
            {
                throw new ArgumentException(Resources.ObjectNotRouteInfo);
            }

            RouteInfo other = obj as RouteInfo;

            int compareValue = Lrs.CompareTo(other.Lrs);
            if (compareValue == 0)
            {
                return Network.NetworkId.CompareTo(other.Network.NetworkId);
            }

            return compareValue;
        }
    }
}

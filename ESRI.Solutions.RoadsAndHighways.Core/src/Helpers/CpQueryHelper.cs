/*
 * Finds where calibration points sit along a route's polyline, puts them in route order, and
 * answers measure questions using that order. SortCpDistancesForList loads the route polyline for
 * a date. It wraps each calibration point in a CpDistance holding its rounded distance along the
 * polyline and the M at the centre of the path it lies on, then sorts by distance, MValue and that
 * centre M. OrderedCalPointsForRoute, GetFirstMeasure and GetLastMeasure read that sorted result.
 * GetOrderedCalPointsUsingPoint filters a sorted list that callers pass in, and GetPrevNextCp uses
 * it for the selected redline. The other helpers identify measures inside MeasureIdentifier
 * buffers, test points against route geometry and detect gaps between consecutive segments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using Redline = ESRI.Solutions.RoadsAndHighways.Core.Classes.Redline;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ArcGIS;

namespace ESRI.Solutions.RoadsAndHighways.Core.Helpers
{
	/// <summary>
	/// Holds no state other than the logger; methods take the extension context or geometries as
	/// arguments.
	/// </summary>
	public static class CpQueryHelper
	{
		#region Members

		/// <summary>
		/// Used only by LogList to dump sorted calibration point lists at debug level.
		/// </summary>
		private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

		#endregion

		#region Methods

		/// <summary>
		/// Takes the measure of the last calibration point in route order at the extension's
		/// temporal date. It returns 0.0 when the route has no points or that point has no measure,
		/// so the nullable result is never null.
		/// </summary>
		public static double? GetLastMeasure(IHighwaysToolsShared ext, string routeId, bool roundMeasuresToTolerance = true)
		{
			double? measure = default(double?);
			CalibrationPoint lastCp = OrderedCalPointsForRoute(ext, routeId, ext.TemporalDate, roundMeasuresToTolerance).LastOrDefault();
			if (lastCp != null)
				measure = lastCp.LRMMeasure;
			return measure ?? 0.0;
		}

		/// <summary>
		/// Mirror of GetLastMeasure using the first point in route order, with the same 0.0
		/// fallback.
		/// </summary>
		public static double? GetFirstMeasure(IHighwaysToolsShared ext, string routeId, bool roundMeasuresToTolerance = true)
		{
			double? measure = default(double?);
			CalibrationPoint firstCp = OrderedCalPointsForRoute(ext, routeId, ext.TemporalDate, roundMeasuresToTolerance).FirstOrDefault();
			if (firstCp != null)
				measure = firstCp.LRMMeasure;
			return measure ?? 0.0;
		}

		/// <summary>
		/// Finds the measure of the nearest calibration point upstream of fromPnt and downstream of
		/// toPnt within sortedList, on the selected redline's route. Each output stays null when
		/// its point is null or nothing lies on that side.
		/// </summary>
		public static void GetPrevNextCp(IHighwaysToolsShared ext,
			IPoint fromPnt, IOrderedEnumerable<CpDistance> sortedList,
			out double? upStreamM,
			IPoint toPnt, out double? downStreamM)
		{
			upStreamM = default(double?);
			downStreamM = default(double?);

			if (fromPnt != null)
			{
				// LastOrDefault, because the upstream list is in route order and its last entry is
				// the one closest to fromPnt.
				CpDistance prevCpDist = GetOrderedCalPointsUsingPoint(ext, ext.RedlineSelected, fromPnt, UpstreamOrDownstream.Upstream, sortedList).LastOrDefault();
				if ((prevCpDist != null) && (prevCpDist.Cp != null))
				{
					string routeId = ext.RedlineSelected.RouteId;
					DateTime? effDate = ext.RedlineSelected.EffectiveDate;
					int networkId = ext.Network.NetworkId;

					IPolyline polyline = CoreRouteUtils.GetRoutePolyline(ext.PersistedNetworkFeatureClass, ext.Lrs, ext.Network, routeId, effDate);
					IPoint cpPoint = prevCpDist.Cp.Shape as IPoint;
					// Make sure the point didn't disappear from the query
					if ((polyline != null) && (cpPoint != null))
					{
						// The upstream measure is accepted only when the calibration point is not
						// disjoint from the path of the route that holds fromPnt, located within
						// the network XY tolerance. On a multipart route this keeps a point on
						// another part from being used.
						if (!(RouteGeometry.GetPathByPoint(polyline, fromPnt, (ext.PersistedNetworkFeatureClass.GetSpatialReference() as ISpatialReferenceTolerance).XYTolerance) as IRelationalOperator).Disjoint(cpPoint))
						{
							upStreamM = prevCpDist.Cp.LRMMeasure;
						}
					}
				}
			}
			if (toPnt != null)
			{
				// FirstOrDefault, because downstream entries are in route order and the first
				// follows toPnt most closely; no same-path test is made on this side.
				CpDistance nextCpDist = GetOrderedCalPointsUsingPoint(ext, ext.RedlineSelected, toPnt, UpstreamOrDownstream.Downstream, sortedList).FirstOrDefault();
				if (nextCpDist != null)
				{
					downStreamM = nextCpDist.Cp.LRMMeasure;

					IPoint cpPoint = (IPoint)nextCpDist.Cp.Shape;
				}
			}
		}

		/// <summary>
		/// Builds CpDistance entries for the route's calibration points whose measure lies after
		/// (Downstream) or before (Upstream) startingMValue, sorted like SortCpDistancesForList.
		/// Passing negative infinity keeps every point that has a measure. Returns null rather than
		/// an empty sequence when the polyline is missing or no point qualifies.
		/// </summary>
		public static IOrderedEnumerable<CpDistance> GetOrderedCalPointsUsingMValue(IHighwaysToolsShared ext,
			string routeid, DateTime? effDate,
			double startingMValue, UpstreamOrDownstream enumUpOrDw,
			bool includeOrigPnt = false)
		{
			int networkid = ext.Network.NetworkId;
			IOrderedEnumerable<CpDistance> sortedCpDistList = null;
			IPolyline polyline = CoreRouteUtils.GetRoutePolyline(ext.PersistedNetworkFeatureClass, ext.Lrs, ext.Network, routeid, effDate);
			if (polyline != null)
			{
				// No spatial filter is passed, so every calibration point of the route in the
				// network is considered.
				List<CalibrationPoint> calList = ext.GetCalibrationPointRepository().GetMultipleByRouteId(networkid, routeid, null);
				List<CpDistance> cpDistanceList = new List<CpDistance>();
				for (int index = 0; index < calList.Count; index++)
				{
					CalibrationPoint cp = calList[index];
					double? originalMeasure = default(double?);
					if (cp != null)
					{
						if (cp.LRMMeasure != null)
						{
							originalMeasure = cp.LRMMeasure.Value;
							// Rounds the measure on the CalibrationPoint object itself to the
							// display precision; originalMeasure keeps the unrounded value for the
							// downstream tolerance test.
							cp.LRMMeasure = Math.Round(cp.LRMMeasure.Value, ext.Network.MeasuresDisplayPrecision);
						}
					}

					// Works on a clone, so filling a missing M from the measure leaves cp.Shape
					// unchanged; that M lets GetDistanceAlongRoute pick between the two ends of a
					// loop.
					IPoint pnt = (IPoint)cp.Shape.Clone();
					if (!pnt.IsNullOrEmpty())
					{
						if (pnt.M.IsNaNOrInfinity())
						{
							if (cp.LRMMeasure != null)
								pnt.M = cp.LRMMeasure.Value;
						}
					}
					double distanceAlongRoute = GetDistanceAlongRoute(pnt, polyline);
					distanceAlongRoute = Math.Round(distanceAlongRoute, ext.Network.MeasuresDisplayPrecision);
					double? originalMValue = cp.LRMMeasure;
					// Passes the original shape, not the clone, with the calibration XY tolerance.
					double calPntPolylineCenterM = GetCpsPolylineCenterM((IPoint)cp.Shape, polyline, ext, routeid, effDate, ext.GetCpXyTolerance());
					// Points without a measure are dropped entirely.
					if (originalMValue != null)
					{
						originalMValue = Math.Round(originalMValue.Value, ext.Network.MeasuresDisplayPrecision);
						if (!double.IsNegativeInfinity(startingMValue))
						{
							if (enumUpOrDw == UpstreamOrDownstream.Downstream)
							{
								if (!includeOrigPnt)
								{
									// Downstream without the start point, the unrounded measure
									// must exceed the start by more than the calibration M
									// tolerance. For example, start 10.0 with tolerance 0.001
									// keeps 10.002 but not 10.0005.
									if ((originalMeasure ?? double.NaN) > (startingMValue + ext.GetCalPntMTolerance()))
									{
										cpDistanceList.Add(new CpDistance { Cp = cp, Distance = distanceAlongRoute, PolylineCenterM = calPntPolylineCenterM });
									}
									else if (((originalMValue ?? double.NaN) == startingMValue) && (index > 0))
									{
										// A point at exactly the start measure is still kept when
										// the previous entry in repository order (not sorted
										// order) has the same rounded measure at a different
										// location.
										if (((originalMValue ?? double.NaN) == Math.Round(calList[index - 1].LRMMeasure.Value, ext.Network.MeasuresDisplayPrecision)) &&
											 !ArePointsEqual(cp.Shape as IPoint, calList[index - 1].Shape as IPoint))
										{
											cpDistanceList.Add(new CpDistance { Cp = cp, Distance = distanceAlongRoute, PolylineCenterM = calPntPolylineCenterM });
										}
									}
								}
								else if ((originalMValue ?? double.NaN) >= startingMValue)
								{
									// With includeOrigPnt, the rounded measure only has to reach
									// the start measure.
									cpDistanceList.Add(new CpDistance { Cp = cp, Distance = distanceAlongRoute, PolylineCenterM = calPntPolylineCenterM });
								}
							}

							if (enumUpOrDw == UpstreamOrDownstream.Upstream)
							{
								if (!includeOrigPnt)
								{
									// Upstream compares the rounded measure with no tolerance;
									// includeOrigPnt widens the test from < to <=.
									if ((originalMValue ?? double.NaN) < startingMValue)
									{
										cpDistanceList.Add(new CpDistance { Cp = cp, Distance = distanceAlongRoute, PolylineCenterM = calPntPolylineCenterM });
									}
								}
								else if ((originalMValue ?? double.NaN) <= startingMValue)
								{
									cpDistanceList.Add(new CpDistance { Cp = cp, Distance = distanceAlongRoute, PolylineCenterM = calPntPolylineCenterM });
								}
							}
						}
						else
						{
							// A startingMValue of negative infinity applies no filter.
							cpDistanceList.Add(new CpDistance { Cp = cp, Distance = distanceAlongRoute, PolylineCenterM = calPntPolylineCenterM });
						}
					}
				}

				// Left null when empty, so callers must check for null.
				if (cpDistanceList.Count > 0)
				{
					// order by distance first, then by mValue, then by cpm in case cp's are on top of each other.
					sortedCpDistList = from x in cpDistanceList
									   orderby x.Distance, x.MValue, x.PolylineCenterM
									   select x;
				}
			}
			return sortedCpDistList;
		}

		// the point could fall off the dataset so we can't use mvalue to return the list
		public static List<CpDistance> GetOrderedCalPointsUsingPoint(IHighwaysToolsShared ext,
			Redline rl, IPoint startPnt,
			UpstreamOrDownstream enumUpOrDw, IOrderedEnumerable<CpDistance> sortedList,
			bool includeOrigPnt = false)
		{
			// Walks sortedList, which must already be in route order as produced by
			// SortCpDistancesForList. It returns the entries after startPnt (Downstream) or before
			// it (Upstream), judged by startPnt's distance along the redline's route rather than
			// by measure. Returns an empty list when the route or startPnt is missing.
			string routeid = rl.RouteId;
			DateTime? effDate = rl.EffectiveDate;
			List<CpDistance> cpDistanceList = new List<CpDistance>();
			int networkid = ext.Network.NetworkId;
			IPolyline polyline = CoreRouteUtils.GetRoutePolyline(ext.PersistedNetworkFeatureClass, ext.Lrs, ext.Network, routeid, effDate);
			if ((polyline == null) || (startPnt == null))
			{
				return cpDistanceList;
			}

			//if we need to work on a closed route/lollipop we need to first reverse the orientation and do the query
			//so that we are filtering points properly.
			if (polyline.IsSelfclosingLoop() && (polyline.FromPoint.M > polyline.ToPoint.M))
				polyline.ReverseOrientation();

			// The possible reversal just above matches the one SortCpDistancesForList applies, so
			// this distance is on the same scale as the entries' distances.
			double distanceAlongRoute = GetDistanceAlongRoute(startPnt, polyline);
			double roundedDistanceAlongRoute = Math.Round(distanceAlongRoute, ext.Network.MeasuresDisplayPrecision);
			if (enumUpOrDw == UpstreamOrDownstream.Downstream)
			{
				// Once set, every later entry is taken without tests, so the downstream result is
				// a tail of sortedList.
				bool flag = false;
				foreach (CpDistance c in sortedList)
				{
					if (flag)
					{
						cpDistanceList.Add(c);
						continue;
					}
					IPoint pt = c.Cp.Shape as IPoint;
					// A calibration point at startPnt itself starts the tail and is included only
					// with includeOrigPnt.
					if (startPnt.IsEqualByLocation(pt) && (c.Distance >= roundedDistanceAlongRoute))
					{
						flag = true;
						if (includeOrigPnt)
							cpDistanceList.Add(c);
						continue;
					}

					// Compared against the rounded distance because entry distances were rounded
					// the same way. For example, a start at 12.3456 with precision 3 gives 12.346,
					// so an entry at 12.346 is not yet past it.
					if (c.Distance > roundedDistanceAlongRoute)
					{
						flag = true;
						cpDistanceList.Add(c);
					}

					// An entry within the XY tolerance of the start distance still counts as
					// downstream when its measure exceeds the redline's ToMeasure; this separates
					// points stacked at one location by measure.
					if (Math.Abs(c.Distance - distanceAlongRoute) < ext.GetCpXyTolerance())
					{
						double? calVal = c.Cp.LRMMeasure;
						double rlmeasurement = rl.ToMeasure;
						if (calVal > rlmeasurement)
						{
							flag = true;
							cpDistanceList.Add(c);
						}
					}
				}
			}

			if (enumUpOrDw == UpstreamOrDownstream.Upstream)
			{
				// Upstream takes the head of sortedList, stopping at the first entry at startPnt's
				// location or past its unrounded distance.
				foreach (CpDistance c in sortedList)
				{
					IPoint pt = c.Cp.Shape as IPoint;
					if (startPnt.IsEqualByLocation(pt))
					{
						if (includeOrigPnt)
							cpDistanceList.Add(c);
						break;
					}

					if (c.Distance > distanceAlongRoute)
						break;
					cpDistanceList.Add(c);
				}
			}
			return cpDistanceList;
		}

		/// <summary>
		/// Writes one line per entry with distance, measure and centre M. Enumerating here
		/// evaluates the deferred query, and callers evaluate it again when they enumerate.
		/// </summary>
		private static void LogList(IOrderedEnumerable<CpDistance> sortedList)
		{
			StringBuilder sb = new StringBuilder();
			foreach (CpDistance cp in sortedList)
			{
				sb.AppendLine($@"distance= {cp.Distance}, mv= {cp.Cp.LRMMeasure.ToString()}, cv= {cp.PolylineCenterM}");
			}
			_logger.Debug(sb.ToString() + Environment.NewLine);
		}

		/// <summary>
		/// Returns the route measure at the centre of the path that the point touches or lies
		/// within, or NaN when it is on no path. Each path is wrapped in its own polyline, built
		/// from an emptied clone, so the test and the centre use that path alone. If several paths
		/// match, the last one's value is kept. The result is the last sort key for stacked points.
		/// </summary>
		private static Double GetCpsPolylineCenterM(IPoint pnt, IPolyline polyline, IHighwaysToolsShared ext, string routeid, DateTime? effDate, double tolerance)
		{
			double val = Double.NaN;
			IPolyline emptyPolyline = polyline.Clone();
			emptyPolyline.SetEmpty();
			IGeometryCollection gc = (IGeometryCollection)polyline;
			for (int i = 0; i < gc.GeometryCount; i++)
			{
				IPolyline test = emptyPolyline.Clone();
				IPath path = gc.Geometry[i] as IPath;
				IGeometryCollection gc1 = (IGeometryCollection)test;
				gc1.AddGeometry(path);
				// skip out if the point isn't on the polyline
				IRelationalOperator ro = test as IRelationalOperator;
				if (ro != null)
				{
					if (ro.Touches(pnt) || ro.Contains(pnt))
					{
						IPoint ctr = test.GetPolylineCenter(0);
						if (ctr != null)
							val = GetMAtPoint(ctr, routeid, tolerance, ext, effDate);
					}
				}
			}

			return val;
		}

		/// <summary>
		/// Projects the point onto the polyline without segment extension and returns the distance
		/// along it. On routes that meet themselves, a distance of 0 or the full length is
		/// ambiguous, so the point's M decides which end is meant.
		/// </summary>
		public static double GetDistanceAlongRoute(this IPoint calibrationPoint, IPolyline polyline)
		{
			IPoint tempPoint = new PointClass();
			double distanceAlongCurve = 0.0;
			double distanceFromCurve = 0.0;
			bool rightSide = false;
			polyline.QueryPointAndDistance(
				esriSegmentExtension.esriNoExtension,
				calibrationPoint, false,
				tempPoint,
				ref distanceAlongCurve,
				ref distanceFromCurve,
				ref rightSide);

			// At distance 0 on a closed loop, a point whose M is nearer the last vertex's M is
			// placed at the end. For example, from M 0 and to M 5, a point with M 4.9 gets the
			// full length.
			if (distanceAlongCurve == 0.0)
			{
				if (polyline.IsSelfclosingLoop())
				{
					if (Math.Abs(calibrationPoint.M - polyline.ToPoint.M) < Math.Abs(calibrationPoint.M - polyline.FromPoint.M))
						distanceAlongCurve = polyline.Length;
				}
				else
				{
					IPolyline firstPart;
					IPolyline secondPart;
					bool lollipopFlag;
					// On a lollipop with lollipopFlag false, a point at the shared point whose M
					// is nearer the first part's end M than the start M is placed at the end of
					// the first part.
					if (LollipopUtils.IsLollipop(polyline, out firstPart, out secondPart, out lollipopFlag) && !lollipopFlag
						&& LollipopUtils.IsLollipopSharedPoint(polyline, calibrationPoint)
						&& (Math.Abs(calibrationPoint.M - firstPart.ToPoint.M) < Math.Abs(calibrationPoint.M - polyline.FromPoint.M)))
						distanceAlongCurve = firstPart.Length;
				}
			}
			else
			{
				IPolyline firstPart;
				IPolyline secondPart;
				bool lollipopFlag;
				// Mirror case: at the full length on a lollipop with lollipopFlag true, a shared
				// point whose M is closer to the first part's end M is moved back to the first
				// part's length.
				if ((distanceAlongCurve == polyline.Length)
					&& LollipopUtils.IsLollipop(polyline, out firstPart, out secondPart, out lollipopFlag) && lollipopFlag
					&& LollipopUtils.IsLollipopSharedPoint(polyline, calibrationPoint)
					&& (Math.Abs(calibrationPoint.M - firstPart.ToPoint.M) < Math.Abs(calibrationPoint.M - polyline.ToPoint.M)))
					distanceAlongCurve = firstPart.Length;
			}

			return distanceAlongCurve;
		}

		/// <summary>
		/// Moves a point found at distance 0, within XY tolerance, on a closed loop to the loop's
		/// end when its measure shows it lies past the start by more than the M tolerance. It acts
		/// only when the point equals the loop's FromPoint, and any exception leaves the distance
		/// unchanged.
		/// </summary>
		private static void FixDistanceAlongRoundabout(CalibrationPoint cp, IPolyline polyline, ref double distanceAlongCurve, double xyTolerance, double mTolerance)
		{
			try
			{
				if ((Math.Abs(distanceAlongCurve) > xyTolerance)
					|| !cp.LRMMeasure.HasValue || double.IsNaN(cp.LRMMeasure.Value)
					|| ((polyline.FromPoint == null) && double.IsNaN(polyline.FromPoint.M))
					|| ((polyline.ToPoint == null) && double.IsNaN(polyline.ToPoint.M))
					|| !polyline.IsSelfclosingLoop() || !ArePointsEqual(cp.Shape as IPoint, polyline.FromPoint))
					return;

				// Increasing loop example: start M 0, measure 5 and M tolerance 0.001 give 4.999 >
				// 0, so the distance becomes the loop length; a measure equal to the start M stays
				// at 0.
				if (polyline.FromPoint.M < polyline.ToPoint.M)
				{
					if (cp.LRMMeasure.Value - mTolerance > polyline.FromPoint.M)
						distanceAlongCurve = polyline.Length;
				}
				else
				{
					if (cp.LRMMeasure.Value + mTolerance > polyline.FromPoint.M)
						distanceAlongCurve = polyline.Length;
				}
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Buffers the point by 50 times the calibration XY tolerance and identifies the route
		/// measure inside the buffer's envelope at the extension's temporal date. Returns NaN for a
		/// null point or an unusable buffer.
		/// </summary>
		public static double GetMAtPoint(IPoint point, String routeId, IHighwaysToolsShared ext)
		{
			double tolerance = ext.GetCpXyTolerance();
			Lrs lrs = ext.Lrs;
			double val = double.NaN;
			if (point == null)
				return val;

			return MAtPointhHelper(ext.PersistedNetworkFeatureClass, lrs, ext.Network, point, routeId, val, tolerance, ext.TemporalDate);
		}

		/// <summary>
		/// Uses the same 50-times buffer as GetMAtPoint but keeps every measure MeasureIdentifier
		/// reports; returns an empty list for a null point.
		/// </summary>
		public static List<double> GetMsAtPoint(IPoint point, String routeId, IHighwaysToolsShared ext)
		{
			List<double> vals = new List<double>();
			double tolerance = ext.GetCpXyTolerance() ;
			Lrs lrs = ext.Lrs;
			if (point == null)
				return vals;

			IGeometry geom = ((ITopologicalOperator)point).Buffer(tolerance * 50);
			MeasureIdentifier ident = new MeasureIdentifier(lrs, 9, false);
			if ((geom != null) && !geom.IsEmpty && (geom.Envelope != null) && !geom.Envelope.IsEmpty)
				vals = ident.IdentifyMeasuresOnRoute(ext.Network, ext.PersistedNetworkFeatureClass, geom.Envelope, routeId, ext.TemporalDate);
			return vals;
		}

		/// <summary>
		/// Uses the envelope as given, with no buffering; returns NaN for a null or empty envelope.
		/// </summary>
		public static double GetMAtPoint(IEnvelope envelope, string routeId, IHighwaysToolsShared ext)
		{
			double val = double.NaN;
			if ((envelope != null) && !envelope.IsEmpty)
				val = new MeasureIdentifier(ext.Lrs, 9, false).IdentifyMeasureOnRoute(ext.Network, ext.PersistedNetworkFeatureClass, envelope, routeId, ext.TemporalDate);
			return val;
		}

		/// <summary>
		/// List form of the envelope overload; returns an empty list for a null or empty envelope.
		/// </summary>
		public static List<double> GetMsAtPoint(IEnvelope envelope, string routeId, IHighwaysToolsShared ext)
		{
			List<double> vals = new List<double>();
			if ((envelope != null) && !envelope.IsEmpty)
				vals = new MeasureIdentifier(ext.Lrs, 9, false).IdentifyMeasuresOnRoute(ext.Network, ext.PersistedNetworkFeatureClass, envelope, routeId, ext.TemporalDate);
			return vals;
		}

		/// <summary>
		/// Extension overload with an explicit tolerance and date. Its buffer is 10 times
		/// cpTolerance, narrower than the 50 times used elsewhere; for example, tolerance 0.001
		/// gives 0.01.
		/// </summary>
		public static double GetMAtPoint(this IPoint point, String routeId, double cpTolerance, IHighwaysToolsShared ext, DateTime? effDate)
		{
			double val = double.NaN;
			if (point == null)
				return val;

			IGeometry geom = ((ITopologicalOperator)point).Buffer(cpTolerance * 10);
			MeasureIdentifier ident = new MeasureIdentifier(ext.Lrs, 9, false);
			if ((geom != null) && !geom.IsEmpty && (geom.Envelope != null) && !geom.Envelope.IsEmpty)
				val = ident.IdentifyMeasureOnRoute(ext.Network, ext.PersistedNetworkFeatureClass, geom.Envelope, routeId, effDate);
			return val;
		}

		/// <summary>
		/// True when a buffer of the given tolerance around the point is not disjoint from the
		/// polyline. False for null or empty inputs, a NaN tolerance, or geometries that lack the
		/// needed interfaces.
		/// </summary>
		public static bool IsCalibrationPointOnRoute(IPolyline routePolyline, IPoint point, double tolerance)
		{
			if ((routePolyline == null) || routePolyline.IsEmpty || (point == null) || double.IsNaN(tolerance))
				return false;
			IRelationalOperator ro = routePolyline as IRelationalOperator;
			if (ro == null)
				return false;
			ITopologicalOperator to = point as ITopologicalOperator;
			if (to == null)
				return false;
			IGeometry buffer = to.Buffer(tolerance);
			if (buffer == null)
				return false;

			return !ro.Disjoint(buffer);
		}

		/// <summary>
		/// True as soon as any centerline comes within twice the calibration XY tolerance of the
		/// point; false for a null or empty list.
		/// </summary>
		public static bool IsCpOnRoute(IHighwaysToolsShared ext, List<Centerline> routeCenterlines, IPoint pnt)
		{
			if (routeCenterlines == null)
				return false;
			foreach (Centerline cl in routeCenterlines)
			{
				IRelationalOperator ro = cl.Shape as IRelationalOperator;
				IGeometry buffer = ((ITopologicalOperator)pnt).Buffer(ext.GetCpXyTolerance() * 2);
				if (!ro.Disjoint(buffer))
					return true;
			}
			return false;
		}

		/// <summary>
		/// This method returns only the first or the last point of an identified point on the route.  It will not return multipoints with more than one point.
		/// </summary>
		/// <param name="lrs">The LRS</param>
		/// <param name="mRouteEvent">mEvent or mEvent with rejected status</param>
		/// <param name="first">Whether to extract the first or last point in the points</param>
		public static IPoint GetPointAtM(Lrs lrs, IFeatureClass mRouteEvent, Network network, String routeId, double m, bool first, DateTime? tvd)
		{
			// Null when no point is found at m on the route.
			IPoint pnt = null;
			MeasureSegmentation ms = new MeasureSegmentation(lrs);
			IPointCollection pc = ms.QueryPointsAtRouteMeasure(network, mRouteEvent, routeId, m, tvd);
			if ((pc != null) && (pc.PointCount > 0))
			{
				if (first)
					pnt = pc.Point[0];
				else
					pnt = pc.Point[pc.PointCount - 1];
			}
			return pnt;
		}

		/// <summary>
		/// Passes 0.0 as percentAlong for the centerline's beginning; GetMValueAtXYEnd passes 1.0
		/// for its end.
		/// </summary>
		public static double? GetMValueAtXYBeginning(Lrs lrs, Network network, Centerline cl, string routeId, DateTime? effDate)
		{
			return GetMValueAtXY(lrs, network, cl, routeId, 0.0, effDate);
		}

		public static double? GetMValueAtXYEnd(Lrs lrs, Network network, Centerline cl, string routeId, DateTime? effDate)
		{
			return GetMValueAtXY(lrs, network, cl, routeId, 1.0, effDate);
		}

		/// <summary>
		/// Returns null without querying when the centerline has no RoadwayId.
		/// </summary>
		private static double? GetMValueAtXY(Lrs lrs, Network network, Centerline cl, string routeId, double percentAlong, DateTime? effDate)
		{
			double? val = default(double?);

			MeasureIdentifier ms = new MeasureIdentifier(lrs, 9, false);
			if (cl.RoadwayId != null)
			{
				val = ms.GetMsAtDistanceOnCenterline(network, routeId, cl.Shape as IPolyline,
					percentAlong, effDate);
			}
			return val;
		}

		/// <summary>
		/// m is the fallback returned when the buffer is unusable; GetMAtPoint passes NaN.
		/// </summary>
		private static double MAtPointhHelper(IFeatureClass mRes, Lrs lrs, Network network, IPoint point, String routeId, double m, double cpTolerance, DateTime? tvd)
		{
			IGeometry geom = ((ITopologicalOperator)point).Buffer(cpTolerance * 50);
			MeasureIdentifier ident = new MeasureIdentifier(lrs, 9, false);
			if ((geom != null) && !geom.IsEmpty && (geom.Envelope != null) && !geom.Envelope.IsEmpty)
				m = ident.IdentifyMeasureOnRoute(network, mRes, geom.Envelope, routeId, tvd);
			return m;
		}

		/// <summary>
		/// Strips the CpDistance wrappers from SortCpDistancesForRoute and keeps the same order;
		/// returns an empty list when nothing comes back.
		/// </summary>
		public static List<CalibrationPoint> OrderedCalPointsForRoute(IHighwaysToolsShared ext, string routeId, DateTime? effDate, bool roundMeasuresToTolerance = true)
		{
			List<CalibrationPoint> orderedCalibrationPoints = new List<CalibrationPoint>();
			IOrderedEnumerable<CpDistance> orderedCalPoints = SortCpDistancesForRoute(ext, routeId, effDate, roundMeasuresToTolerance);
			if (orderedCalPoints != null)
				orderedCalibrationPoints = orderedCalPoints.Select(cpDistance => cpDistance.Cp).ToList();
			return orderedCalibrationPoints;
		}

		/// <summary>
		/// Like OrderedCalPointsForRoute, but for a caller-supplied list at the extension's
		/// temporal date; it keeps distances and centre Ms and does not round measures.
		/// </summary>
		public static List<CpDistance> OrderedCalPointsInList2(IEnumerable<CalibrationPoint> cpList, IHighwaysToolsShared ext, string routeId)
		{
			// CalibrationPoints returned ordered by polyline distance
			List<CpDistance> orderedCalibrationPoints = new List<CpDistance>();
			IOrderedEnumerable<CpDistance> orderedCalPoints = SortCpDistancesForList(cpList, ext, routeId, ext.TemporalDate);
			if (orderedCalPoints != null)
				orderedCalibrationPoints = orderedCalPoints.ToList();
			return orderedCalibrationPoints;
		}

		/// <summary>
		/// Loads every calibration point of the route. With roundMeasuresToTolerance, RoundMeasures
		/// rounds them to the network display precision before sorting.
		/// </summary>
		public static IOrderedEnumerable<CpDistance> SortCpDistancesForRoute(IHighwaysToolsShared ext, string routeid, DateTime? effDate, bool roundMeasuresToTolerance = true)
		{
			// CalibrationPoints returned ordered by polyline distance
			List<CalibrationPoint> cpList = ext.GetCalibrationPointRepository().GetMultipleByRouteId(ext.Network.NetworkId, routeid, null);
			if (roundMeasuresToTolerance)
				cpList.RoundMeasures(ext.Network.MeasuresDisplayPrecision);
			return SortCpDistancesForList(cpList, ext, routeid, effDate);
		}

		/// <summary>
		/// Returns an empty sorted sequence when the route polyline is missing, unlike
		/// GetOrderedCalPointsUsingMValue, which returns null.
		/// </summary>
		private static IOrderedEnumerable<CpDistance> SortCpDistancesForList(IEnumerable<CalibrationPoint> cpList, IHighwaysToolsShared ext, string routeid, DateTime? effDate)
		{
			// CalibrationPoints returned ordered by polyline distance
			int networkid = ext.Network.NetworkId;
			IPolyline polyline = CoreRouteUtils.GetRoutePolyline(ext.PersistedNetworkFeatureClass, ext.Lrs, ext.Network, routeid, effDate);
			if (polyline == null)
				return new List<CpDistance>().OrderBy(x => x.Distance);

			//if we need to work on a closed route/lollipop we need to first reverse the orientation and do the query
			//so that we are filtering points properly.
			if (polyline.IsSelfclosingLoop() && (polyline.FromPoint.M > polyline.ToPoint.M))
				polyline.ReverseOrientation();

			// Tolerances of the network feature class's spatial reference, used only by
			// FixDistanceAlongRoundabout below.
			double xyTolerance = (ext.PersistedNetworkFeatureClass.GetSpatialReference() as ISpatialReferenceTolerance).XYTolerance;
			double mTolerance = (ext.PersistedNetworkFeatureClass.GetSpatialReference() as ISpatialReferenceTolerance).MTolerance;
			List<CpDistance> cpDistanceList = new List<CpDistance>();
			foreach (CalibrationPoint calPoint in cpList)
			{
				// As in GetOrderedCalPointsUsingMValue, the clone carries a filled-in M for
				// loop-end decisions without changing calPoint.Shape.
				IPoint pnt = (IPoint)calPoint.Shape.Clone();
				if (!pnt.IsNullOrEmpty())
				{
					if (pnt.M.IsNaNOrInfinity())
					{
						if (calPoint.LRMMeasure != null)
							pnt.M = calPoint.LRMMeasure.Value;
					}
				}
				double distanceAlongRoute = GetDistanceAlongRoute(pnt, polyline);
				distanceAlongRoute = Math.Round(distanceAlongRoute, ext.Network.MeasuresDisplayPrecision);
				// Runs after rounding, so its near-zero test sees the rounded distance.
				FixDistanceAlongRoundabout(calPoint, polyline, ref distanceAlongRoute, xyTolerance, mTolerance);
				double calPntPolylineCenterM = GetCpsPolylineCenterM((IPoint)calPoint.Shape, polyline, ext, routeid, effDate, ext.GetCpXyTolerance());
				cpDistanceList.Add(new CpDistance { Cp = calPoint, Distance = distanceAlongRoute, PolylineCenterM = calPntPolylineCenterM });
			}


			// order by distance first, then by mValue, then by cpm in case cp's are on top of each other.
			IOrderedEnumerable<CpDistance> cpList2 = from x in cpDistanceList
															  orderby x.Distance, x.MValue, x.PolylineCenterM
															  select x;
			// Debug output of the final order.
			LogList(cpList2);
			return cpList2;
		}

		/// <summary>
		/// True when the repository returns at least one calibration point of the route
		/// intersecting pnt on the shape field; true is passed as the last argument of
		/// GetMultipleByRouteId.
		/// </summary>
		public static bool ActiveCpAtPoint(CalibrationPointRepository cpRep, IFeatureClass mres, Network network, string routeId, IPoint pnt)
		{
			bool flag = false;
			SpatialFilter spatialFilter = new SpatialFilterClass
			{
				SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects,
				GeometryField = mres.ShapeFieldName,
				Geometry = pnt
			};

			if (cpRep.GetMultipleByRouteId(network.NetworkId, routeId, spatialFilter, true).Count > 0)
			{
				flag = true;
			}
			return flag;
		}

		/// <summary>
		/// Determines whether the given points lie on a gap of the selected redline's route in reverse order
		/// </summary>
		public static bool FlipGapEndpoints(IHighwaysToolsShared ext, IPoint fromPoint, IPoint toPoint)
		{
			// True only when the two points are the ends of a gap on the selected redline's route
			// given in to-then-from order. Any failure while reading the redline or route gives
			// false.
			try
			{
				string routeId = ext.RedlineSelected.RouteId;
				DateTime? effDate = ext.RedlineSelected.EffectiveDate;

				IPolyline polyline = CoreRouteUtils.GetRoutePolyline(ext.PersistedNetworkFeatureClass, ext.Lrs, ext.Network,
					routeId, effDate);

				if (PointsFallOnAGap(polyline, fromPoint, toPoint, out bool reverse) && reverse)
					return true;

				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// The method can be used to determine if two given points fall on a gap in a polyline
		/// </summary>
		/// <param name="reverse">true if the fromPoint is equal to the ToPoint of the segment</param>
		/// <returns>bool</returns>
		public static bool PointsFallOnAGap(IPolyline routePolyline, IPoint fromPoint, IPoint toPoint, out bool reverse)
		{
			// Scans consecutive segment pairs; a gap is where a segment's ToPoint differs from the
			// next segment's FromPoint. For example, a segment ending at (5,0) followed by one
			// starting at (7,0) with from (7,0) and to (5,0) returns true with reverse set.
			bool onGap = false;
			reverse = false;
			try
			{
				if (routePolyline == null)
					return onGap;

				// ignore if it's an M polyline with one segment
				// but, it could be a Z polyline with one segment so make sure it's not
				if ((routePolyline as ITopologicalOperator).IsSimple && (routePolyline as IGeometryCollection).GeometryCount == 1)
					return onGap;

				ISegmentCollection segmentCollection =
					routePolyline as ISegmentCollection;

				// The bound SegmentCount - 2 keeps Segment[segNum + 1] in range; fewer than two
				// segments skips the loop.
				for (int segNum = 0; segNum <= (segmentCollection.SegmentCount - 2); segNum++)
				{
					IPoint pt1 = segmentCollection.Segment[segNum].ToPoint;
					IPoint pt2 = segmentCollection.Segment[segNum + 1].FromPoint;

					if (!ArePointsEqual(pt1, pt2))
					{
						if (ArePointsEqual(fromPoint, pt1) && ArePointsEqual(toPoint, pt2))
						{
							return true;
						}

						if (ArePointsEqual(toPoint, pt1) && ArePointsEqual(fromPoint, pt2))
						{
							reverse = true;
							return true;
						}
					}
				}

				return onGap;
			}
			catch (Exception)
			{
				return onGap;
			}
		}

		/// <summary>
		/// Null equals only null. Otherwise clones are compared with IRelationalOperator.Equals,
		/// and any exception yields false.
		/// </summary>
		public static bool ArePointsEqual(this IPoint point1, IPoint point2)
		{
			bool areEqual = false;
			try
			{
				if (point1 == null)
					return (point2 == null);

				point1 = point1.Clone();
				point2 = point2.Clone();

				areEqual = (point1 as IRelationalOperator).Equals(point2);

				return areEqual;
			}
			catch (Exception)
			{
				return areEqual;
			}
		}

		#endregion
	}
}

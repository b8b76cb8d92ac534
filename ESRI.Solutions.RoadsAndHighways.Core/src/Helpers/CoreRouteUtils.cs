using System;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using Redline = ESRI.Solutions.RoadsAndHighways.Core.Classes.Redline;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ArcGIS;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using NLog;
using PointExtensionMethods = ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ArcGIS.PointExtensionMethods;

namespace ESRI.Solutions.RoadsAndHighways.Core.Helpers
{
	/// <summary>
	/// Custom methods related to LRS Network routes.
	/// </summary>
	public static class CoreRouteUtils
	{
		#region Public Methods
		/// <summary>
		/// Gets a Polyline (route) from the specified route event source.
		/// </summary>
		/// <param name="mRouteEventSource">The feature class used as the route event source.</param>
		/// <param name="lrs">The <see cref="Lrs"/> associated with the specified network.</param>
		/// <param name="network">The <see cref="Lrs"/> network in which the route is defined.</param>
		/// <param name="routeID">The ID of the route that will be created.</param>
		/// <param name="tvd">Temporal view date, if applicable. Can be null.</param>
		/// <returns>The Polyline geometry of the specified route.</returns>
		public static IPolyline GetRoutePolyline(IFeatureClass mRouteEventSource, Lrs lrs, Network network,
			string routeID, DateTime? tvd)
		{
			using (var comReleaser = new ComReleaser())
			{
				// Whether the route ID field holds text decides if Enquote puts quotes around the
				// value.
				bool isStringRouteID = mRouteEventSource.Fields.IsStringFieldType(network.PersistedFeatureClassRouteIdFieldName);

				//Create the query filter to filter on the selected Route ID:
				IQueryFilter qFilter = new QueryFilterClass();
				qFilter.WhereClause = network.PersistedFeatureClassRouteIdFieldName + " = " + global::ESRI.Solutions.AdvancedLRS.Core.Utils.ExtensionMethods.Enquote(routeID, isStringRouteID);
				comReleaser.ManageLifetime(qFilter);

				//Get the corresponding origin route using the selected route.
				TemporalViewDateImplementation tvdImplementation = new TemporalViewDateImplementation(network.FromDateFieldName, network.ToDateFieldName, tvd, (lrs.FeatureWorkspace as IWorkspace).GetDBMSType());
				// The temporal filter is added to the same filter object, so the route ID clause
				// and the date clause are applied together.
				tvdImplementation.AddTemporalFilter(qFilter, false);
				// The cursor is recycling, so ShapeCopy is taken rather than Shape, which the next
				// fetch would reuse.
				IFeatureCursor routeEventCursor = mRouteEventSource.Search(qFilter, true);
				comReleaser.ManageLifetime(routeEventCursor);
				IFeature routeEventFeature;
				while ((routeEventFeature = routeEventCursor.NextFeature()) != null)
				{
					// There could be multiple routes in the event source with the same routeid but with different date values - need shape to proceed.
					if (routeEventFeature.Shape == null || routeEventFeature.Shape.IsEmpty) continue;
					IPolyline routePoly = routeEventFeature.ShapeCopy as IPolyline;
					// Returns the first row with a non-empty shape; when several dated rows match,
					// which one comes first depends on the cursor order.
					return routePoly;
				}
			}

			// Null means no matching row had a usable shape; callers must handle it.
			return null;
		}

		/// <summary>
		/// Does the specified route exist as a row in the route feature class?
		/// </summary>
		/// <param name="ext">The extension, which includes the active route.</param>
		/// <param name="routeId">The route identifier.</param>
		public static bool DoesRouteExist(IHighwaysToolsShared ext, string routeId)
		{
			try
			{
				// A COMException raised during the lookup is treated the same as a missing route.
				var networkRouteRepository = new NetworkRouteRepository(ext.Lrs, ext.NetworkId, false);
				networkRouteRepository.TemporalViewDate = ext.TemporalDate;
				var networkRoute = networkRouteRepository.GetSingleByRouteId(routeId, true);
				return networkRoute != null;
			}
			catch (COMException)
			{
			}

			return false;
		}

		/// <summary>
		/// GetRouteStartEndMeasures.
		/// </summary>
		/// <param name="mres">IFeatureClass</param>
		/// <param name="lrs">lrs</param>
		/// <param name="network">network</param>
		/// <param name="routeId">routeId</param>
		/// <param name="tvd">tvd</param>
		/// <param name="firstM">firstM out</param>
		/// <param name="lastM">lastM out</param>
		public static void GetRouteStartEndMeasures(IFeatureClass mres, Lrs lrs, Network network, string routeId, DateTime? tvd, out double firstM, out double lastM)
		{
			// NaN stays in both outputs when no route polyline is found or it has no M-awareness,
			// and rounding keeps it NaN.
			firstM = double.NaN;
			lastM = double.NaN;

			IPolyline currentPolyline = GetRoutePolyline(mres, lrs, network, routeId, tvd);
			IMSegmentation3 seg3 = currentPolyline as IMSegmentation3;
			if (seg3 != null)
			{
				seg3.QueryFirstLastM(out firstM, out lastM);
			}
			// Swapping makes firstM the smaller value even when measures fall along the digitized
			// direction, e.g. 12.5 and 3.0 become 3.0 and 12.5.
			if (firstM > lastM)
			{
				var hold = firstM;
				firstM = lastM;
				lastM = hold;
			}
			// The ends are rounded to the network's display precision, so equality checks on them
			// work at that precision.
			firstM = Math.Round(firstM, network.MeasuresDisplayPrecision);
			lastM = Math.Round(lastM, network.MeasuresDisplayPrecision);
		}

		/// <summary>
		/// lollipop or apply using whole route.
		/// </summary>
		/// <param name="ext">ext.</param>
		/// <param name="dataObject">dataObject.</param>
		/// <param name="isLollipop">isLollipop.</param>
		/// <returns>bool result.</returns>
		public static bool UsingWholeRoute(IHighwaysToolsShared ext, ActivityDataObject dataObject, bool isLollipop)
		{
			//Get the whole route
			IPolyline wholeRoutePolyline = RouteGeometry.Locate(ext.Lrs, ext.NetworkId, ext.RouteId, ext.TemporalDate, null, false);

			double calPntMTolerance = ext.GetCalPntMTolerance();

			// The original from/to points are matched to the whole route's ends by location in
			// either orientation; a reversed match is handled in the second block.
			if (wholeRoutePolyline.FromPoint.IsEqualByLocation(dataObject.OrigFromPnt)
				&& wholeRoutePolyline.ToPoint.IsEqualByLocation(dataObject.OrigToPnt))
			{
				// When the line is not a lollipop, matching end locations are enough; a lollipop's
				// ends can fall on the same spot, so measures have to decide.
				if (!isLollipop)
					return true;
				// Every M must be a real number, and each end must lie within the calibration
				// point tolerance, for the whole route to count.
				if (!wholeRoutePolyline.FromPoint.M.IsNaNOrInfinity()
					&& !dataObject.OrigFromPnt.M.IsNaNOrInfinity()
					&& !wholeRoutePolyline.ToPoint.M.IsNaNOrInfinity()
					&& !dataObject.OrigToPnt.M.IsNaNOrInfinity()
					&& Math.Abs(wholeRoutePolyline.FromPoint.M - dataObject.OrigFromPnt.M) <= calPntMTolerance
					&& Math.Abs(wholeRoutePolyline.ToPoint.M - dataObject.OrigToPnt.M) <= calPntMTolerance)
				{
					return true;
				}
			}

			if (wholeRoutePolyline.FromPoint.IsEqualByLocation(dataObject.OrigToPnt)
				&& wholeRoutePolyline.ToPoint.IsEqualByLocation(dataObject.OrigFromPnt))
			{
				if (!isLollipop)
					return true;
				if (!wholeRoutePolyline.FromPoint.M.IsNaNOrInfinity()
					&& !dataObject.OrigToPnt.M.IsNaNOrInfinity()
					&& !wholeRoutePolyline.ToPoint.M.IsNaNOrInfinity()
					&& !dataObject.OrigFromPnt.M.IsNaNOrInfinity()
					&& Math.Abs(wholeRoutePolyline.FromPoint.M - dataObject.OrigToPnt.M) <= calPntMTolerance
					&& Math.Abs(wholeRoutePolyline.ToPoint.M - dataObject.OrigFromPnt.M) <= calPntMTolerance)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Is this FTR Line in the Middle Portion of the route.
		/// </summary>
		/// <param name="ext">ext.</param>
		/// <param name="dataObject">dataObject.</param>
		/// <param name="originalRouteShape">originalRouteShape.</param>
		/// <returns>bool result.</returns>
		public static bool UsingRouteMiddlePortion(IHighwaysToolsShared ext, ActivityDataObject dataObject, IPolyline originalRouteShape)
		{
			double firstMMcls;
			double lastMMcls;
			IMSegmentation3 seg3 = originalRouteShape as IMSegmentation3;
			// seg3 is not null-checked; the shape has to be M-aware or this call fails.
			seg3.QueryFirstLastM(out firstMMcls, out lastMMcls);

			double calPntMTolerance = ext.GetCalPntMTolerance();
			// Either original point lying within tolerance of either route end measure, in either
			// direction, means the edit touches a route end and is not middle-portion.
			if (Math.Abs(dataObject.OrigFromPnt.M - firstMMcls) <= calPntMTolerance || Math.Abs(dataObject.OrigToPnt.M - lastMMcls) <= calPntMTolerance
				|| Math.Abs(dataObject.OrigFromPnt.M - lastMMcls) <= calPntMTolerance || Math.Abs(dataObject.OrigToPnt.M - firstMMcls) <= calPntMTolerance)
				return false;

			return true;
		}

		/// <summary>
		/// Is this FTR Line in the Middle Portion of the route.
		/// </summary>
		/// <param name="ext">ext.</param>
		/// <param name="currentRouteShape">currentRouteShape.</param>
		/// <param name="originalRouteShape">originalRouteShape.</param>
		/// <returns>bool result.</returns>
		public static bool UsingRouteMiddlePortion(IHighwaysToolsShared ext, IPolyline currentRouteShape, IPolyline originalRouteShape)
		{
			double currFirstM;
			double currLastM;
			double firstM;
			double lastM;
			IMSegmentation3 seg3r = currentRouteShape as IMSegmentation3;
			seg3r.QueryFirstLastM(out currFirstM, out currLastM);
			IMSegmentation3 seg3o = originalRouteShape as IMSegmentation3;
			seg3o.QueryFirstLastM(out firstM, out lastM);

			double calPntMTolerance = ext.GetCalPntMTolerance();
			// Same end test as the overload above, with the current route's end measures compared
			// against the original route's, in either orientation.
			if (Math.Abs(currFirstM - firstM) <= calPntMTolerance || Math.Abs(currLastM - lastM) <= calPntMTolerance
				|| Math.Abs(currFirstM - lastM) <= calPntMTolerance || Math.Abs(currLastM - firstM) <= calPntMTolerance)
				return false;

			return true;
		}

		/// <summary>
		/// UpdateGapValues.
		/// </summary>
		/// <param name="ext">ext.</param>
		/// <param name="dataObject">dataObject.</param>
		/// <param name="splitInfo">splitInfo.</param>
		/// <param name="downStreamList">downStreamList.</param>
		/// <param name="cpValues">cpValues.</param>
		/// <param name="splitToPoint">splitToPoint.</param>
		/// <param name="delta">delta.</param>
		/// <param name="gapLength">gapLength.</param>
		/// <param name="removedGap">removedGap.</param>
		public static void UpdateGapValues(IHighwaysToolsShared ext, ActivityDataObject dataObject, SplitInfo splitInfo, List<CpDistance> downStreamList,
			ref OldNewCpMValues cpValues, ref IPoint splitToPoint, ref double delta,
			ref double gapLength, bool removedGap = false)
		{
			var n = ext.Network;
			Redline r = ext.RedlineSelected;
			// Distance-based gaps take their length from the straight distance between the
			// original end points; every other mode starts from the fixed offset.
			if (ext.Network.GapCalibration == GapCalibrationType.DistanceBased)
			{
				double unitsPerMeter = CalibrationPointUpdater.GetUnitsPerMeter(dataObject.OrigFromPnt.SpatialReference);
				IUnitConverter uc = new UnitConverterClass();
				// The distance is in map units; dividing by units per meter gives meters, which
				// are then converted to network units. For example, 1640.4 feet at 3.2808 feet per
				// meter is 500 m, which becomes 0.5 in kilometres before rounding.
				gapLength = dataObject.OrigFromPnt.GetEuclideanDistance(dataObject.OrigToPnt);
				gapLength = uc.ConvertUnits(gapLength / unitsPerMeter, esriUnits.esriMeters, (esriUnits)n.UnitsOfMeasure);
				gapLength = Math.Round(gapLength, n.MeasuresDisplayPrecision);
				// The gap length is taken from delta, the running shift for the measures
				// downstream.
				delta -= gapLength;
				cpValues.NewFromMeasure = r.FromMeasure + gapLength;
			}
			else
			{
				//offset
				gapLength = ext.Network.GapCalibrationOffset;
				cpValues.NewFromMeasure = r.FromMeasure + ext.Network.GapCalibrationOffset;
				if (splitInfo.ToPntAtEnd)
				{
					for (int i = 0; i < downStreamList.Count; i++)
					{
						bool multiCps = false;
						// Two neighbouring points that both sit at the redline's ToMeasure but in
						// different places count as the downstream stopping point.
						if (i > 0 && downStreamList[i].MValue == r.ToMeasure && downStreamList[i - 1].MValue == r.ToMeasure)
						{
							if (!CpQueryHelper.ArePointsEqual(downStreamList[i].Cp.Shape as IPoint, downStreamList[i - 1].Cp.Shape as IPoint))
								multiCps = true;
						}

						//search for the next measure greater than the to measure, and order by m-value
						if (downStreamList[i].MValue > r.ToMeasure || multiCps)
						{
							// StayPut shifts by the difference to the first calibration point past
							// the to measure, and moves the split there.
							if (ext.Network.GapCalibration == GapCalibrationType.StayPut)
							{
								delta += downStreamList[i].MValue - r.ToMeasure;
								//the first AFTER the to m
								splitToPoint = downStreamList[i].Cp.Shape as IPoint;
								break;
							}
							// Other modes shrink the gap by that difference instead; a gap shorter
							// than the difference ends up negative.
							gapLength -= downStreamList[i].MValue - r.ToMeasure;
							break;
						}
					}
				}

				if (ext.Network.GapCalibration == GapCalibrationType.DistanceBasedWithGap)
				{
					if (removedGap)
					{
						// The later doubled subtraction assumes the offset was already added twice
						// before this call.
						delta += ext.Network.GapCalibrationOffset;

						// we had an overlap. The offset was thus increased twice.
						// Now we need to subtract it twice
						cpValues.NewFromMeasure = cpValues.NewFromMeasure - (ext.Network.GapCalibrationOffset * 2);
					}
					else
					{
						delta -= gapLength;
					}
				}
			}
		}
		#endregion Public Methods
	}
}

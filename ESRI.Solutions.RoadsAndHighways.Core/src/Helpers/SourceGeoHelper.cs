using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ArcGIS;
using NLog;

namespace ESRI.Solutions.RoadsAndHighways.Core.Helpers
{
	public static class SourceGeoHelper
	{
		private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Works out which free ends of an ordered chain of source lines are the start and end
		/// points. The list must not be empty.
		/// </summary>
		public static SourceGeoStartAndEnd GetStartAndEndPts(List<SourceGeometry> sgList, double searchTol)
		{
			SourceGeoStartAndEnd sgSAE = new SourceGeoStartAndEnd();
			List<FromOrToTouching> middleTouches = new List<FromOrToTouching>();
			// A single line has no neighbour to test against, so its own from and to points become
			// the start and end, and the partners stay unset.
			if (sgList.Count == 1) // it is just 2 pts with a line
			{
				IPoint fromPoint = sgList[0].FromPointShpCopy();
				IPoint toPoint = sgList[0].ToPointShpCopy();
				sgSAE.StartPt = fromPoint;
				sgSAE.EndPt = toPoint;
			}
			else
			{
				for (int i = 0; i < sgList.Count; i++)
				{
					SourceGeometry sg = sgList[i];
					// The first line's start is its end that does not touch the second line; the
					// touching end becomes StartPtPartner.
					if (i == 0)
					{
						IPoint fromPoint = sg.FromPointShpCopy();
						IPoint toPoint = sg.ToPointShpCopy();
						IPoint nextLineFromPoint = sgList[i + 1].FromPointShpCopy();
						IPoint nextLineToPoint = sgList[i + 1].ToPointShpCopy();

						// which end is touching?
						if (fromPoint.IsEqualByCoordinates(nextLineFromPoint, searchTol)
							|| fromPoint.IsEqualByCoordinates(nextLineToPoint, searchTol))
						{
							sgSAE.FirstLineFromPt = FromOrToTouching.FromTouching;
						}
						else if (toPoint.IsEqualByCoordinates(nextLineFromPoint, searchTol)
								 || toPoint.IsEqualByCoordinates(nextLineToPoint, searchTol))
						{
							sgSAE.FirstLineToPt = FromOrToTouching.ToTouching;
						}

						// which one of the from-to/to-from points is not touching? that's our starting point
						if (!(sgSAE.FirstLineFromPt == FromOrToTouching.FromTouching &&
							  sgSAE.FirstLineToPt == FromOrToTouching.FromTouching)) // if both are not touching, we could have a gap issue or fixing (presumably the same gap)
						{
							if (sgSAE.FirstLineFromPt == FromOrToTouching.FromTouching)
							{
								sgSAE.StartPt = toPoint;
								sgSAE.StartPtPartner = fromPoint;
							}
							else if (sgSAE.FirstLineToPt == FromOrToTouching.ToTouching)
							{
								sgSAE.StartPt = fromPoint;
								sgSAE.StartPtPartner = toPoint;
							}
						}
					}
					else if (i == sgList.Count - 1)
					{
						IPoint fromPoint = sg.FromPointShpCopy();
						IPoint toPoint = sg.ToPointShpCopy();
						IPoint lastLineFromPoint = sgList[i - 1].FromPointShpCopy();
						IPoint lastLineToPoint = sgList[i - 1].ToPointShpCopy();

						// which end is touching?
						if (fromPoint.IsEqualByCoordinates(lastLineFromPoint, searchTol)
							|| fromPoint.IsEqualByCoordinates(lastLineToPoint, searchTol))
						{
							sgSAE.LastLineFromPt = FromOrToTouching.FromTouching;
						}
						else if (toPoint.IsEqualByCoordinates(lastLineFromPoint, searchTol)
								 || toPoint.IsEqualByCoordinates(lastLineToPoint, searchTol))
						{
							sgSAE.LastLineToPt = FromOrToTouching.ToTouching;
						}

						// which one of the from-to/to-from points is not touching? that's our ending point
						if (!(sgSAE.LastLineFromPt == FromOrToTouching.FromTouching &&
							  sgSAE.LastLineToPt == FromOrToTouching.FromTouching)) // if both are not touching, we could have a gap issue or fixing (presumably the same gap)
						{
							if (sgSAE.LastLineFromPt == FromOrToTouching.FromTouching)
							{
								sgSAE.EndPt = toPoint;
								sgSAE.EndPtPartner = fromPoint;
							}
							else if (sgSAE.LastLineToPt == FromOrToTouching.ToTouching)
							{
								sgSAE.EndPt = fromPoint;
								sgSAE.EndPtPartner = toPoint;
							}
						}
					}
					else // in middle
					{
						IPoint fromPoint = sg.FromPointShpCopy();
						IPoint toPoint = sg.ToPointShpCopy();
						// Although named prev, these points are taken from the next line in the
						// list.
						IPoint prevLineFromPoint = sgList[i + 1].FromPointShpCopy();
						IPoint prevLineToPoint = sgList[i + 1].ToPointShpCopy();
						FromOrToTouching badPt = FromOrToTouching.Unknown;

						// which end is touching?
						if (fromPoint.IsEqualByCoordinates(prevLineFromPoint, searchTol)
							|| fromPoint.IsEqualByCoordinates(prevLineToPoint, searchTol))
						{
							badPt = FromOrToTouching.FromTouching;
						}
						else if (toPoint.IsEqualByCoordinates(prevLineFromPoint, searchTol)
								 || toPoint.IsEqualByCoordinates(prevLineToPoint, searchTol))
						{
							badPt = FromOrToTouching.ToTouching;
						}

						middleTouches.Add(badPt);
					}
				}
			}

			// Unknown marks a middle line that touches neither neighbour end within searchTol.
			// With one or two lines the list is empty, so this comes out true.
			sgSAE.AllOthersTouching = !middleTouches.Contains(FromOrToTouching.Unknown);

			return sgSAE;
		}

		/// <summary>
		/// Returns true whenever a connection check fails, and false when every source line
		/// connects to its neighbours and the route.
		/// </summary>
		public static bool HasGaps(List<SourceGeometry> sgList, ActivityDataObject activityData)
		{
			bool hasGaps = false;
			if (sgList.Count == 1)
			{
				if (!activityData.FirstSgIntersectsRoute)
				{
					_logger.Info("first does not intersect\n~~106~~");
					return true;
				}
				if (!activityData.LastSgIntersectsRoute)
				{
					_logger.Info("last does not intersect\n~~106~~");
					return true;
				}
			}
			else
			{
				if (!activityData.FirstSgIntersectsRoute)
				{
					_logger.Info("first does not intersect\n~~106~~");
					return true;
				}

				// and the last one?
				if (!activityData.LastSgIntersectsRoute)
				{
					_logger.Info("last does not intersect\n~~106~~");
					return true;
				}

				// source geometries must touch to remain whole
				for (int i = 0; i < sgList.Count; i++)
				{
					if (i == 0)//compare endpoint to next feature
					{
						// Connection is tested against the neighbour's whole polyline and not only
						// its end points.
						if (!ArcGISHelper.ComparePntToPolyline(sgList[i].ToPointShpCopy(), sgList[i + 1].GetShape())) // throw out and try a different redline
						{
							_logger.Info("first does not touching next\n~~106~~");
							return true;
						}
					}
					else if (i == sgList.Count - 1)//last feature
					{
						if (!ArcGISHelper.ComparePntToPolyline(sgList[i].FromPointShpCopy(), sgList[i - 1].GetShape())) // throw out and try a different redline
						{
							_logger.Info("last not touching prev\n~~106~~");
							return true;
						}
					}
					else//middle features
					{
						bool pntTouch1 = ArcGISHelper.ComparePntToPolyline(sgList[i].FromPointShpCopy(), sgList[i - 1].GetShape());
						bool pntTouch2 = ArcGISHelper.ComparePntToPolyline(sgList[i].FromPointShpCopy(), sgList[i + 1].GetShape());
						bool pntTouch3 = ArcGISHelper.ComparePntToPolyline(sgList[i].ToPointShpCopy(), sgList[i - 1].GetShape());
						bool pntTouch4 = ArcGISHelper.ComparePntToPolyline(sgList[i].ToPointShpCopy(), sgList[i + 1].GetShape());
						// A middle line has to touch a neighbour at both its ends.
						bool touching = pntTouch1 || pntTouch2;
						bool touching2 = pntTouch3 || pntTouch4;

						if (!touching || !touching2) // throw out and try a different redline
						{// if both aren't touching
							_logger.Info("middle not touching prev\next\n~~106~~");
							return true;
						}
					}
				}
			}

			return hasGaps;
		}
	}
}

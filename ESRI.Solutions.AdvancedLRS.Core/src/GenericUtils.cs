using System;
using System.Management;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.Core.RouteCalibration;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using Logger = NLog.Logger;

namespace ESRI.Solutions.AdvancedLRS.Core
{
	/// <summary>
	/// Shared helpers for tolerance checks, value ordering, date-range comparison, workspace and
	/// field creation, and calibration gap detection.
	/// </summary>
	public static class GenericUtils
	{
		static Logger _logger = NLog.LogManager.GetCurrentClassLogger();

		#region Public methods ////////////////////////////////////////////////////////////////
		/// <summary>
		/// Checks for the fact that two values are close enough to be considered equal
		/// </summary>
		/// <param name="m1"></param>
		/// <param name="m2"></param>
		/// <param name="tolerance"></param>
		/// <returns></returns>
		public static bool IsWithinTolerance(this double m1, double m2, double tolerance)
		{
			// NaN or infinite input never counts as equal, even against itself, because the
			// subtraction would give NaN or infinity. Example: 10.0 and 10.004 with tolerance
			// 0.005 are equal.
			return (m1.IsNaNOrInfinity() || m2.IsNaNOrInfinity() || tolerance.IsNaNOrInfinity()) ?
				   false : Math.Abs(m1 - m2) <= tolerance;
		}

		/// <summary>
		/// Orders the values in such a way that if a > b, the values will be swapped.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns>true if the values are swapped, false otherwise</returns>
		public static bool OrderValues(ref double a, ref double b)
		{
			if (a > b)
			{
				a.Swap(ref b);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Orders the values in such a way that if a > b, the values will be swapped.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns>true if the values are swapped, false otherwise</returns>
		public static bool OrderValues(ref double? a, ref double? b)
		{
			// A null on either side leaves both values untouched and returns false, so null never
			// sorts before or after a value.
			if (a.HasValue && b.HasValue && a.Value > b.Value)
			{
				a.Swap(ref b);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Orders the values in such a way that if a > b, the values will be swapped.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns>true if the values are swapped, false otherwise</returns>
		public static bool OrderValues(ref DateTime a, ref DateTime b)
		{
			if (a > b)
			{
				a.Swap(ref b);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Orders the values in such a way that if a > b, the values will be swapped.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns>true if the values are swapped, false otherwise</returns>
		public static bool OrderValues(ref DateTime? a, ref DateTime? b)
		{
			// A null on either side leaves both values untouched and returns false, so null never
			// sorts before or after a value.
			if (a.HasValue && b.HasValue && a.Value > b.Value)
			{
				a.Swap(ref b);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Checks to see if the events from one row overlap with the events from another row
		/// that have the same identifying characteristics.
		/// </summary>
		/// <param name="dt11">From time of event #1 of row 1</param>
		/// <param name="dt12">To time of event #1 of row 1</param>
		/// <param name="dt21">From time of event #2 of row 2</param>
		/// <param name="dt22">To time of event #2 of row 2</param>
		/// <returns></returns>
		public static bool TimeSpansOverlap(this DateTime? dt11, DateTime? dt12, DateTime? dt21, DateTime? dt22)
		{
			// A missing from-date means open-ended into the past and a missing to-date means
			// open-ended into the future, so two all-null spans always overlap.
			if (!dt11.HasValue) dt11 = DateTime.MinValue;
			if (!dt12.HasValue) dt12 = DateTime.MaxValue;
			if (!dt21.HasValue) dt21 = DateTime.MinValue;
			if (!dt22.HasValue) dt22 = DateTime.MaxValue;

			// Make sure each date pair is in order
			if (dt11 > dt12) { dt11.Swap(ref dt12); }
			// After ordering, the test below is strict, so spans that only touch (one ends exactly
			// when the other starts) do not overlap.
			if (dt21 > dt22) { dt21.Swap(ref dt22); }

			// The spans overlap only if each one starts before the other one ends
			if (dt12 > dt21) return dt11 < dt22;

			// Reached when the first span ends at or before the second one starts.
			return false;
		}

		/// <summary>
		/// A null from-date sorts as the earliest possible date, so it equals another null and
		/// precedes any real date.
		/// </summary>
		public static int CompareFromDates(this DateTime? fromDate1, DateTime? fromDate2)
		{
			if (!fromDate1.HasValue) fromDate1 = DateTime.MinValue;
			if (!fromDate2.HasValue) fromDate2 = DateTime.MinValue;

			if (fromDate1 > fromDate2) return 1;

			return fromDate1 == fromDate2 ? 0 : -1;
		}

		/// <summary>
		/// A null to-date sorts as the latest possible date, so it equals another null and follows
		/// any real date.
		/// </summary>
		public static int CompareToDates(this DateTime? toDate1, DateTime? toDate2)
		{
			if (!toDate1.HasValue) toDate1 = DateTime.MaxValue;
			if (!toDate2.HasValue) toDate2 = DateTime.MaxValue;

			if (toDate1 > toDate2) return 1;

			return toDate1 == toDate2 ? 0 : -1;
		}

		/// <summary>
		/// Changes the LoadOnlyMode property of the given table collection to the given mode.
		/// </summary>
		/// <param name="tables">Table collection</param>
		/// <param name="mode">Mode to change to</param>
		public static void ChangeLoadOnlyMode(List<object> tables, bool mode)
		{
			try
			{
				// Each item is cast to IFeatureClassLoad; an item that does not support it throws,
				// and the loop stops there, leaving later tables unchanged.
				foreach (IFeatureClassLoad table in tables)
				{
					if (table == null) continue;
					table.LoadOnlyMode = mode;
				}
			}
			catch (Exception ex)
			{
				// Failures are logged and swallowed, so callers cannot tell whether every table
				// switched mode.
				_logger.ErrorException("ChangeLoadOnlyMode() failed", ex);
			}
		}

		/// <summary>
		/// Creates a scratch file geodatabase.
		/// </summary>
		/// <returns>Handle to an IWorkspace interface or null value</returns>
		public static IWorkspace CreateScratchWorkspace()
		{
			try
			{
				// The factory is created from its ProgID at run time; a failed lookup or cast ends
				// in the catch below and returns null.
				var outWorkspace = (Activator.CreateInstance(
										Type.GetTypeFromProgID("esriDataSourcesGDB.FileGDBScratchWorkspaceFactory")) as
									IScratchWorkspaceFactory2).CreateNewScratchWorkspace();
				if (outWorkspace != null) _logger.Debug("CreateScratchWorkspace(): scratchWorkspace.PathName = " + outWorkspace.PathName);

				return outWorkspace;
			}
			catch (Exception ex)
			{
				_logger.InfoException("CreateScratchWorkspace() failed: " + ex.Message, ex);
				return null;
			}
		}

		/// <summary>
		/// Saves the given text to a temporary file and opens it in notepad. Enjoy.
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		public static bool ShowInNotepad(this string text)
		{
			var tempFileName = string.Empty;
			try
			{
				tempFileName = Path.GetTempFileName();
				using (var writer = new StreamWriter(tempFileName))
				{
					writer.Write(text);
				}

				// Blocks until the notepad window is closed, so the temp file stays in place while
				// it is being viewed.
				Process.Start("notepad.exe", tempFileName).WaitForExit();
				File.Delete(tempFileName);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
			finally
			{
				// Runs on both paths so the temp file is removed even when writing or starting
				// notepad fails.
				if (tempFileName.Length > 0 && File.Exists(tempFileName)) File.Delete(tempFileName);
			}
		}

		/// <summary>
		/// Checks to see if the given path is a mapped network drive. If so, returns the UNC name for 
		/// that path; otherwise returns the drive letter.
		/// </summary>
		/// <param name="pathName">name of the location on disk</param>
		/// <param name="unc">name associated with that location</param>
		/// <returns>true if the pathName is a mapped netword drive; false otherwise</returns>
		public static bool IsDriveMapped(string pathName, out string unc)
		{
			// Stays empty when false is returned.
			unc = string.Empty;

			try
			{
				// First figure out the drive letter
				var driveName = Path.GetPathRoot(pathName);
				
				// If the drive name is already a UNC path, return that UNC path
				if (driveName.StartsWith(@"\\"))
				{
					// A UNC root is returned as is, with true, without querying WMI.
					unc = driveName;
					return true;
				}

				// remove the trailing slash
				if (driveName.EndsWith(@"\")) driveName = driveName.Remove(driveName.Length - 1);

				var oMs = new ManagementObject();
				// A relative path gives an empty root, the WMI lookup then fails and the catch
				// returns false.
				oMs.Path = new ManagementPath(String.Format("Win32_LogicalDisk='{0}'", driveName));
				// DriveType 4 = Network Drive
				if (Convert.ToUInt32(oMs["DriveType"]) == 4)
				{
					// Grab the (possible) remote path
					unc = Convert.ToString(oMs["ProviderName"]);
					// ProviderName may be empty even for a network drive, and true is still
					// returned.
					return true;
				}

				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Checks to see if the two given points are coincident within the given tolerance.
		/// </summary>
		/// <param name="point1">First point</param>
		/// <param name="point2">Second point</param>
		/// <param name="searchTolerance">tolerance within which they are coincident</param>
		/// <returns>true or false</returns>
		public static bool IsCoincident(IPoint point1, IPoint point2, double searchTolerance)
		{
			return IsCoincident(point1.X, point1.Y, point2.X, point2.Y, searchTolerance);
		}

		/// <summary>
		/// Squared distances avoid a square root. Example: tolerance 0.5 and points 0.3 and 0.4
		/// apart give 0.25 &lt;= 0.25, which counts as coincident.
		/// </summary>
		public static bool IsCoincident(double x1, double y1, double x2, double y2, double searchTolerance)
		{
			var sqTolerance = searchTolerance * searchTolerance;
			var dx = x1 - x2;
			var dy = y1 - y2;

			if ((dx * dx) + (dy * dy) <= sqTolerance) return true;

			return false;
		}

		/// <summary>
		/// Checks to see if a given .NET point is coincident (within tolerance) with ANY one of the existing
		/// calibration points. If yes, then there is a problem!!!
		/// </summary>
		/// <param name="point"></param>
		/// <param name="allCalibrationPoints"></param>
		/// <param name="searchTolerance"></param>
		/// <param name="matchingCalibrationPoint"></param>
		/// <returns></returns>
		public static bool DuplicateExists(IPoint point,
			List<InMemoryCP> allCalibrationPoints, double searchTolerance, out InMemoryCP matchingCalibrationPoint)
		{
			// Only the first match in list order is reported, even if several points are within
			// tolerance.
			var sqTolerance = searchTolerance * searchTolerance;
			matchingCalibrationPoint = null;

			if (allCalibrationPoints == null || allCalibrationPoints.Count == 0)
				return false;

			foreach (var cp in allCalibrationPoints)
			{
				var dx = point.X - cp.X; var dy = point.Y - cp.Y;

				if ((dx * dx) + (dy * dy) <= sqTolerance)
				{
					matchingCalibrationPoint = cp;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Converts meters per unit to esriUnits.
		/// </summary>
		/// <param name="metersPerUnit"></param>
		/// <returns></returns>
		public static esriUnits GetEsriUnitsFromMetersPerUnit(this double metersPerUnit)
		{
			esriUnits esriUnit;

			// Two feet and two mile values are accepted so that both international and US survey
			// definitions map to the same unit. Any other value, including 0, gives
			// esriUnknownUnits.
			if (Math.Abs(metersPerUnit - 1.0) < 0.000001) // meter
				esriUnit = esriUnits.esriMeters;
			else if (Math.Abs(metersPerUnit - 0.0254) < 0.000001) // inch
				esriUnit = esriUnits.esriInches;
			else if (Math.Abs(metersPerUnit - 0.3048) < 0.000001 || Math.Abs(metersPerUnit - 0.3048006096) < 0.000001) // feet
				esriUnit = esriUnits.esriFeet;
			else if (Math.Abs(metersPerUnit - 0.9144) < 0.000001) // yards
				esriUnit = esriUnits.esriYards;
			else if (Math.Abs(metersPerUnit - 1609.344) < 0.000001 || Math.Abs(metersPerUnit - 1609.347219) < 0.000001) // statute miles
				esriUnit = esriUnits.esriMiles;
			else if (Math.Abs(metersPerUnit - 1852.0) < 0.000001) // nautical mile
				esriUnit = esriUnits.esriNauticalMiles;
			else if (Math.Abs(metersPerUnit - 0.001) < 0.000001) // millimeter
				esriUnit = esriUnits.esriMillimeters;
			else if (Math.Abs(metersPerUnit - 0.01) < 0.000001) // centimeter
				esriUnit = esriUnits.esriCentimeters;
			else if (Math.Abs(metersPerUnit - 1000.0) < 0.000001) // kilometer
				esriUnit = esriUnits.esriKilometers;
			else if (Math.Abs(metersPerUnit - 0.1) < 0.000001) // decimeter
				esriUnit = esriUnits.esriDecimeters;
			else
				esriUnit = esriUnits.esriUnknownUnits;

			return esriUnit;
		}

		/// <summary>
		/// Counts how many times the tolerance must be multiplied by 10 to reach 1, capped at 15.
		/// Example: 0.001 gives 3, and 0 hits the cap of 15; any tolerance of 1 or more gives 0.
		/// </summary>
		public static int DisplayDecimalDigits(this double tolerance)
		{
			if (tolerance.IsNaNOrInfinity()) return 0;
			
			tolerance = Math.Abs(tolerance);
			var retVal = 0;
			for (; retVal < 15 && tolerance < 1.0; tolerance *= 10.0, retVal++) { }
			
			return retVal;
		}

		public static IField CreateField(string name, esriFieldType fieldType, int length = 0, IGeometryDef geometryDefinition = null, bool bNullable=true, int precision=0, object vDefaultValue = null)
		{
			// The alias is always set to the name; callers needing a different alias must change
			// it afterwards.
			IField field = new FieldClass();
			IFieldEdit fieldEdit = field as IFieldEdit;

			fieldEdit.Name_2 = name;
			fieldEdit.AliasName_2 = name;
			fieldEdit.Type_2 = fieldType;
			// A zero or negative length or precision leaves the field's default unchanged.
			if (length > 0) fieldEdit.Length_2 = length;
			if (precision > 0) fieldEdit.Precision_2 = precision;

			// Special case: OID fields and GlobalID fields are not nullable
			if (fieldType == esriFieldType.esriFieldTypeOID || fieldType == esriFieldType.esriFieldTypeGlobalID)
				fieldEdit.IsNullable_2 = false;
			else
				fieldEdit.IsNullable_2 = bNullable;

			fieldEdit.Editable_2 = true;

			if (vDefaultValue != null)
				fieldEdit.DefaultValue_2 = vDefaultValue;

			// A geometry definition is ignored unless the field type is geometry.
			if (geometryDefinition != null && fieldType == esriFieldType.esriFieldTypeGeometry)
				fieldEdit.GeometryDef_2 = geometryDefinition;

			return field;
		}

		/// <summary>
		/// For speed purposes, The finder makes a sorted list of checkpoints in order of measure along
		/// route. This method looks for disjunctions in the route based upon said checkpoints.
		/// </summary>
		/// <param name="cps">Collection of checkpoints</param>
		/// <param name="calibrationPointFC">Calibration point feature class</param>
		/// <returns>List of segments that represent the problem areas</returns>
		public static List<Segment> GetLogicalGaps(List<CalibrationPoint> cps, IFeatureClass calibrationPointFC)
		{
			var retVal = new List<Segment>();
			// A null list gives an empty result; the list passed in is changed in place (filtered
			// and sorted).
			if (cps == null) return retVal;

			// The tolerances come from the calibration point feature class, not from the route.
			var xyTolerance = calibrationPointFC.GetXYTolerance();
			var mTolerance = calibrationPointFC.GetMTolerance();

			// Remove null/empty cps, since those don't nothing for us
			cps.RemoveAll(cp => cp.LRMMeasure == null || cp.Shape.IsNullOrEmpty());

			// Make sure they are sorted
			cps.Sort();

			// Two cps in same location, but different measure - quit!!!
			for (int cpIndx = 0; cpIndx < cps.Count - 1; cpIndx++)
			{
				// Each reported segment is built from the head and tail measures as they are, so
				// its start can be greater than its end.
				var headCP = cps[cpIndx];
				var tailCP = cps[cpIndx + 1];

				// check for coincidence
				if (GenericUtils.IsCoincident(headCP.Shape as IPoint, tailCP.Shape as IPoint, xyTolerance))
				{
					// Now check for difference in measure
					if (Math.Abs(headCP.LRMMeasure.Value - tailCP.LRMMeasure.Value) > mTolerance)
					{
						// Found another duplicate calibration point
						retVal.Add(new Segment(headCP.LRMMeasure.Value, tailCP.LRMMeasure.Value));
					}
				}
			}

			return retVal;
		}

		/// <summary>
		/// Looks for disjunctions in geometry. That is, where one calibrated section is "disconnected"
		/// from the next calibrated section. This method does not detect logical inconsistencies, just
		/// physical ones.
		/// </summary>
		/// <param name="shape">Polyline to examine</param>
		/// <param name="mTolerance">M Tolerance of the route system</param>
		/// <param name="xyTolerance">XY Tolerance of the route system</param>
		/// <returns>List of segments that represent the problem areas</returns>
		public static List<Segment> GetPhysicalGaps(IPolyline shape, double mTolerance, double xyTolerance)
		{
			var retVal = new List<Segment>();
			// Anything that is not a geometry collection, including null, gives an empty list.
			var geomColl = shape as IGeometryCollection;

			// Protect ourselves
			if (geomColl == null) return retVal;

			// Examine a calibrated section's End M and its successors's Start M. If they
			// are equal (more or less), go no further. Otherwise add a segment based on
			// these two M's.
			for (int currIndx = 0, count = geomColl.GeometryCount; currIndx < count - 1; currIndx++)
			{
				var headPath = geomColl.get_Geometry(currIndx) as ICurve;
				var tailPath = geomColl.get_Geometry(currIndx + 1) as ICurve;
				// Empty or null parts are skipped, so the parts on either side of them are never
				// compared with each other.
				if (headPath.IsNullOrEmpty() || tailPath.IsNullOrEmpty()) continue;

				var headPathEndPt = headPath.ToPoint;
				var tailPathStartPt = tailPath.FromPoint;

				// Make sure there IS a gap first
				var deltaX = headPathEndPt.X - tailPathStartPt.X;
				var deltaY = headPathEndPt.Y - tailPathStartPt.Y;
				var bEndM = headPathEndPt.M;
				var sM = tailPathStartPt.M;
				// A gap needs both a physical separation and a measure jump; parts that touch, or
				// that are apart but carry the same measure, are not reported.
				if (deltaX * deltaX + deltaY * deltaY <= xyTolerance * xyTolerance) continue;
				if (IsWithinTolerance(bEndM, sM, mTolerance)) continue;

				// Stored low to high, so it does not matter which side carries the larger M.
				retVal.Add(new Segment(Math.Min(bEndM, sM), Math.Max(bEndM, sM)));
			}

			retVal.Sort();
			return retVal;
		}
		#endregion ////////////////////////////////////////////////////////////////////////////
	}
}

using System;
using System.Collections.Generic;
using ESRI.Solutions.AdvancedLRS.Core;

namespace ESRI.Solutions.RoadsAndHighways.Core.Helpers
{
	public static class CpListExtMethods
	{
		/// <summary>
		/// Rounds each calibration point's measure in place to the given number of decimals; points
		/// without a measure are left as they are.
		/// </summary>
		public static void RoundMeasures(this List<CalibrationPoint> calibrationPoints, int decimals)
		{
			foreach (CalibrationPoint cp in calibrationPoints)
			{
				if (cp != null && cp.LRMMeasure.HasValue)
					cp.LRMMeasure = Math.Round(cp.LRMMeasure.Value, decimals);
			}
		}
	}
}

/*
 * Reads two geoprocessing environment settings by name from an IGPEnvironmentManager: the output
 * coordinate system and the scratch workspace. Each method catches lookup failures and returns a
 * neutral result instead, null for the coordinate system and an empty string for the workspace.
 */
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using NLog;
using System;

namespace ESRI.Solutions.Transportation.DataValidation.Core
{
	public static class GpEnvironmentUtils
	{

		private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

		public static ISpatialReference GetOutputCoordSys(IGPEnvironmentManager envMgr)
		{
			ISpatialReference outputSR = null;

			try
			{
				IGPEnvironment envOutputCS = envMgr.FindEnvironment("outputCoordinateSystem");
				IGPValue gpValueOutputCS = envOutputCS.Value;

				if (!gpValueOutputCS.IsEmpty())
				{
					// The value can be any of three GP types that each expose a SpatialReference;
					// any other type leaves outputSR null.
					if (gpValueOutputCS is IGPCoordinateSystem)
						outputSR = ((IGPCoordinateSystem)gpValueOutputCS).SpatialReference;
					else if (gpValueOutputCS is IGPSpatialReference)
						outputSR = ((IGPSpatialReference)gpValueOutputCS).SpatialReference;
					else if (gpValueOutputCS is IGpSpRefObject)
						outputSR = ((IGpSpRefObject)gpValueOutputCS).SpatialReference;
				}
			}
			catch (Exception ex)
			{
				_logger.DebugException("Unable to lookup the output coordinate system GP environment.", ex);
			}

			//If we ended up with an unknown spatial reference, null it out.
			if (outputSR is IUnknownCoordinateSystem)
			{
				outputSR = null;
			}

			return outputSR;
		}

		public static string GetScratchWorkspace(IGPEnvironmentManager envMgr)
		{
			try
			{
				// A null text becomes "" through ??, and a failed lookup is swallowed, which also
				// ends in "".
				return envMgr.FindEnvironment("scratchWorkspace").Value.GetAsText() ?? "";
			}
			catch (System.Exception)
			{ }

			return "";
		}
	}
}

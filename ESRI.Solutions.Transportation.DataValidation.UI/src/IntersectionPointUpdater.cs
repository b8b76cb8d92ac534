/*
 * Exposes intersection point generation as a COM geoprocessing tool whose parameter definitions
 * and interactive updates come from static members of IntersectionPointsUpdaterController. Execute
 * runs inside a single try block. It checks the extension license and the Advanced product level,
 * builds a controller bound to the messages object and parses the parameters. It then handles an
 * empty route list, generates the points and reports success. Every exception raised on that path,
 * including cancellation, is logged and turned into a tool error instead of being propagated.
 */
using NLog;

namespace ESRI.Solutions.Transportation.DataValidation.UI
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;
	using ESRI.ArcGIS.esriSystem;
	using ESRI.ArcGIS.Geodatabase;
	using ESRI.ArcGIS.Geometry;
	using ESRI.ArcGIS.Geoprocessing;
	using ESRI.Solutions.AdvancedLRS.Core;
	using ESRI.Solutions.AdvancedLRS.Core.Utils;
    using ESRI.Solutions.Transportation.DataValidation.UI.Controllers;
	using ESRI.Solutions.Transportation.DataValidation.UI.Properties;

	[ComVisible(true), Guid("88989B85-9DE4-479C-9CD1-C93665EC30BE")]
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("ESRI.Solutions.AdvancedLRS.UI.IntersectionPointUpdater")]
	public class IntersectionPointUpdater : BaseGPFunction, IGPFunction2
	{
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// A const here, unlike the static fields of the other tools, so it is fixed at compile
		/// time; it is the Name handed to the base class.
		/// </summary>
		public const string GPName = "UpdateIntersectionPoints";
		public static readonly string GPDisplayName = Resources.UpdateIntersectionPoints;

		/// <summary>
		/// 
		/// </summary>
		#region Properties
		public static string Description
		{
			get
			{
                return Resources.UpdateIntersectionPointsDescription;
			}
		}
		#endregion

		public IntersectionPointUpdater()
			: base(GPName, GPDisplayName, 23000013)
		{
		}

		public IArray ParameterInfo
		{
			get
			{
				return IntersectionPointsUpdaterController.CreateParameterInfo();
			}
		}

		public override void UpdateMessages(IArray paramValues,
			IGPEnvironmentManager envMgr,
			IGPMessages messages)
		{
			IntersectionPointsUpdaterController.UpdateMessages(paramValues, messages);
		}

		public override void UpdateParameters(IArray paramValues,
			IGPEnvironmentManager envMgr)
		{
			IntersectionPointsUpdaterController.UpdateParameters(paramValues);
		}

		public void Execute(IArray paramvalues,
			ITrackCancel trackCancel,
			IGPEnvironmentManager envMgr,
			IGPMessages message)
		{
			try
			{
				// IsLicensed returns false on its own failures, and because this check sits inside
				// the try block, anything else thrown from here on lands in the catch below.
				if (!IsLicensed())
				{
					message.AddError(0, string.Format(Resources.ToolNameNotLicensedToRun, DisplayName));
					return;
				}

				// A second, product-level check: the tool needs both an extension license from
				// IsLicensed and an Advanced product initialization, so any other product, ArcGIS
				// Server included, stops here even after IsLicensed passed.
				IAoInitialize init = new AoInitializeClass();
				var prodCode = init.InitializedProduct();
				if (prodCode != esriLicenseProductCode.esriLicenseProductCodeAdvanced)
				{
					message.AddError(0, string.Format(Resources.ToolRequiresAdvancedLicense, DisplayName));
					return;
				}

				// A new controller for each run, bound to this call's messages object, so nothing
				// carries over between executions.
				var controller = new IntersectionPointsUpdaterController(message);

				Lrs lrs = null;
				Network network = null;
				IntersectionClass intersectionClass = null;

				DateTime? startTime;

				List<string> routeIdsToProcess;

				bool lockRoutes;
				bool lockIntersectingRoutes;
				bool isProcessOnlyRoutesEditedByMe;

				if (!controller.ParseParameters(paramvalues,
					out lrs,
					out network,
					out intersectionClass,
					out routeIdsToProcess,
					out startTime,
					out lockRoutes,
					out lockIntersectingRoutes,
					out isProcessOnlyRoutesEditedByMe))
				{
					return;
				}

				// An empty route list has two meanings. If only routes edited by me are processed,
				// there is nothing to do and the tool stops. Otherwise it warns and continues with the
				// empty list.
				if (routeIdsToProcess.IsEmpty())
				{
					if (isProcessOnlyRoutesEditedByMe)
					{
					  message.AddWarning(Resources.NoRoutesToProcess);
						return;
					}

					message.AddWarning(Resources.IntersectionGPTool_NoRouteSelection);

				}

				// A false result ends the run without the success message; the only reporting on
				// that path is whatever the controller wrote to messages.
				if (!controller.GenerateIntersectionPoints(trackCancel,
					lrs,
					network,
					intersectionClass,
					routeIdsToProcess,
					startTime,
					lockRoutes,
					lockIntersectingRoutes))
				{
					return;
				}

				message.AddMessage(Resources.ToolCompletedSuccessfully);

			}
			catch (Exception ex)
			{
				// Cancellation is told apart only to choose a different message text; both
				// branches log at error level and add a tool error containing the exception
				// message.
				if (ex is OperationCanceledException)
				{
					Logger.ErrorException("Operation canceled by the user. " + ex.Message, ex);
					message.AddError(0, String.Format(Resources.OperationCancelledError, ex.Message));
				}
				else
				{
					Logger.ErrorException("Error while generating intersection points. " + ex.Message, ex);
					message.AddError(0, String.Format(Resources.GenerateIntersectionError, ex.Message));
				}
			}
		}
	}
}

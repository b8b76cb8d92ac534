/*
 * Wraps route shape regeneration as a COM geoprocessing tool, with a fresh
 * RouteShapeGeneratorController created for each framework callback. Execute checks the license
 * and parses the parameters into an input route layer, a network query definition expression, an
 * Lrs and a Network. It then regenerates the route shapes. Failures from either step, and any
 * exception, are logged and written as error messages. The finally block releases the input
 * layer's COM object and forces a garbage collection on every exit from the try block.
 */
namespace ESRI.Solutions.Transportation.DataValidation.UI
{
    using NLog;
    using System;
    using System.Runtime.InteropServices;

    using ESRI.ArcGIS.Carto;
    using ESRI.ArcGIS.Geodatabase;
    using ESRI.ArcGIS.Geoprocessing;
    using ESRI.ArcGIS.esriSystem;
    using ESRI.Solutions.AdvancedLRS.Core;
    using ESRI.Solutions.AdvancedLRS.Core.Utils;
    using ESRI.Solutions.Transportation.DataValidation.UI.Controllers;
    using ESRI.Solutions.Transportation.DataValidation.UI.Properties;

    [Guid("70BC5288-D0A9-4ECC-BC27-866AFA179666")]
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("ESRI.Solutions.AdvancedLRS.UI.RouteShapeGenerator")]
	[ComVisible(true)]
	public class RouteShapeGenerator : BaseGPFunction, IGPFunction2
	{
		private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
		public static string GPName = "GenerateRoutes";
		public static string GPDisplayName = Resources.GenerateRoutes;

		public RouteShapeGenerator()
			: base(GPName, GPDisplayName, 23000007)
		{
		}

		public static string Description
		{
			get { return Resources.GenerateRoutesDescription; }
		}

		public IArray ParameterInfo
		{
			get
			{
                // load the parameter definitions
				var controller = new RouteShapeGeneratorController();

				return controller.CreateParameterInfo();
			}
		}

		public void Execute(IArray paramValues,
			ITrackCancel trackCancel,
			IGPEnvironmentManager envMgr,
			IGPMessages messages)
		{
			if (!IsLicensed())
			{
				messages.AddError(0, String.Format(Resources.ToolNameNotLicensedToRun, DisplayName));
				return;
			}

			var controller = new RouteShapeGeneratorController();
			// Declared outside the try so the finally block can reach it.
			IFeatureLayer theInputRouteLayer = null;

			try
			{
				string networkQueryDefinitionExpression;
				Lrs lrs;
				Network network;

                // On a false result the generic parse error is logged and added through
                // LogGPMessage before returning; the finally block still runs.
                if (!controller.ParseParameters(paramValues, messages, out theInputRouteLayer, out networkQueryDefinitionExpression, out lrs, out network))
				{
					string msg = Resources.CannotParseParameters;
					Logger.Error(msg);
					messages.LogGPMessage(msg, MessageType.Error);
					return;
				}

                if (!controller.RegenerateRouteShapes(messages, trackCancel, theInputRouteLayer, networkQueryDefinitionExpression, lrs, network))
				{
					string msg = Resources.CannotGenerateRouteShapes;
					Logger.Error(msg);
					messages.LogGPMessage(msg, MessageType.Error);
					return;
				}
			}
			catch (Exception excep)
			{
				// The exception is reported only by its message text and is not rethrown, so
				// Execute returns normally after a failure.
				Logger.ErrorException(excep.Message, excep);
				messages.LogGPMessage(excep.Message, MessageType.Error);
				return;
			}
			finally
			{
				theInputRouteLayer.ReleaseComObject();
				GC.Collect(); // need to cleanup temp unit conversion file layer so it can be deleted
			}

			// Reached only when both steps succeed, after the finally block has released the
			// layer.
			messages.AddMessage(Resources.ToolCompletedSuccessfully);
		}

		public override void UpdateParameters(IArray paramValues,
			IGPEnvironmentManager envMgr)
		{
			var controller = new RouteShapeGeneratorController();
			controller.UpdateParameters(paramValues);
		}
	}
}

/*
 * Geoprocessing tool that exports the routes of an LRS network to a file through
 * RouteExporterController. Execute checks the licence, parses the parameters, applies three
 * optional dates to the lrs, then exports; each failure adds an error and returns before the
 * success message. UpdateParameters builds its own controller for each call.
 */
namespace ESRI.Solutions.Transportation.DataValidation.UI
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;
	using ESRI.ArcGIS.Carto;
	using ESRI.ArcGIS.Geodatabase;
	using ESRI.ArcGIS.Geoprocessing;
	using ESRI.ArcGIS.esriSystem;
	using ESRI.Solutions.AdvancedLRS.Core;
    using ESRI.Solutions.Transportation.DataValidation.UI.Controllers;
    using ESRI.Solutions.Transportation.DataValidation.UI.Properties;

	[Guid("31197F66-32CD-4DB3-9CA2-C3FC3E9065E0")]
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("ESRI.Solutions.AdvancedLRS.UI.RouteExporter")]
	[ComVisible(true)]
	public class RouteExporter : BaseGPFunction, IGPFunction2
	{
		public static string GPName = "ExportNetwork";
		public static string GPDisplayName = Resources.ExportNetwork;

		public RouteExporter()
			: base(GPName, GPDisplayName, 23000011)
		{
		}

		/// <summary>
		/// 
		/// </summary>
		#region Properties

		public static string Description
		{
			get
			{
                return Resources.ExportNetworkDescription;
			}
		}

		/// <summary>
		/// A static factory supplies the parameter definitions, so no controller is created here.
		/// </summary>
		public IArray ParameterInfo
		{
			get
			{
                // load the parameter definitions
				return RouteExporterController.CreateParameterInfo();
			}
		}

		#endregion

		public void Execute(IArray paramvalues,
			ITrackCancel trackCancel, 
			IGPEnvironmentManager envMgr, 
			IGPMessages message)
		{
			if (!IsLicensed())
			{
				message.AddError(0, String.Format(Resources.ToolNameNotLicensedToRun, DisplayName));
				return;
			}

			// The controller receives the tool's message sink here, unlike UpdateParameters, which
			// passes null.
			var controller = new RouteExporterController(message);

			Lrs lrs;
			Network network;
			string exportFile;
			// The nullable dates, SRID and precision let an absent value stay distinct from zero;
			// they reach SetDateTimes and ExportRoutes unchanged.
			DateTime? lastInvokedTime;
			DateTime? lastLrsTime;
			DateTime? lrsTime;
			string format;
			int? targetSRID;
			short? measurePrecision;
			List<int> lrmTranslations;

			// All ten outputs are used only when this returns true.
			if (!controller.ParseParameters(paramvalues, out lrs, out network, out exportFile, out lastInvokedTime, out lastLrsTime, out lrsTime,
				out format, out targetSRID, out measurePrecision, out lrmTranslations))
			{
				message.AddError(0, Resources.CannotParseParameters);
				return;
			}

			// The date settings are applied to lrs before export, and this must happen before
			// ExportRoutes reads it.
			controller.SetDateTimes(lrs, lastInvokedTime, lastLrsTime, lrsTime);

			// If the export fails, a generic error is added and no success message is written.
			if (!controller.ExportRoutes(trackCancel, lrs, network, exportFile, format, targetSRID, measurePrecision, lrmTranslations))
			{
				message.AddError(0, Resources.CannotExportRoutes);
				return;
			}

			message.AddMessage(Resources.ToolCompletedSuccessfully);
		}

		public override void UpdateParameters(IArray paramValues,
			IGPEnvironmentManager envMgr)
		{
			// No message sink is given while parameters are updated, and envMgr is not forwarded.
			var controller = new RouteExporterController(null);
			controller.UpdateParameters(paramValues);
		}
	}
}

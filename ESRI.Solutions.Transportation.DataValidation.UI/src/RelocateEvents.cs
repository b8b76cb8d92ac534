/*
 * Wraps event relocation as a COM geoprocessing tool. Parameter definitions, interactive parameter
 * updates and messages come from static members of RelocateEventsController. Execute checks the
 * license, creates a controller bound to the messages object and parses the parameters together
 * with the environment manager into typed values. It then passes those values to the controller's
 * RelocateEvents. Execute has no try block, so any exception from parsing or relocation propagates
 * to the caller.
 */
namespace ESRI.Solutions.Transportation.DataValidation.UI
{
	using System;
	using ESRI.ArcGIS.esriSystem;
	using ESRI.ArcGIS.Geodatabase;
	using ESRI.ArcGIS.Geometry;
	using ESRI.ArcGIS.Geoprocessing;
	using ESRI.Solutions.AdvancedLRS.Core;
	using ESRI.Solutions.AdvancedLRS.Core.EventRelocation;
    using ESRI.Solutions.Transportation.DataValidation.UI.Controllers;
    using ESRI.Solutions.Transportation.DataValidation.UI.Properties;

	/// <summary>
	/// 
	/// </summary>
	[System.Runtime.InteropServices.Guid("29067C25-90E5-4789-9BBD-E63C96C103D8")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.ProgId("ESRI.Solutions.AdvancedLRS.UI.EventRelocator")]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class RelocateEvents : BaseGPFunction, IGPFunction2
	{
		public static string GPName = "RelocateEvents";
		public static string GPDisplayName = Resources.RelocateEvents;

		/// <summary>
		/// 
		/// </summary>
		#region Properties
		public static string Description
		{
			get { return Resources.RelocateEventsDescription; }
		}
		#endregion

		public RelocateEvents()
			: base(GPName, GPDisplayName, 23000012)
		{
		}

		public IArray ParameterInfo
        {
            get
            {
                // load the parameter definitions
                return RelocateEventsController.CreateParameterInfo();
            }
		}

		public override void UpdateParameters(IArray paramValues, IGPEnvironmentManager envMgr)
		{
			RelocateEventsController.UpdateParameters(paramValues);
		}

		public override void UpdateMessages(IArray paramValues, 
			IGPEnvironmentManager envMgr,
			IGPMessages messages)
		{
			RelocateEventsController.UpdateMessages(paramValues, messages);
		}

		public void Execute(IArray paramvalues,
			ITrackCancel trackCancel, 
			IGPEnvironmentManager envMgr, 
			IGPMessages messages)
		{
			if (!IsLicensed())
			{
				messages.AddError(0, String.Format(Resources.ToolNameNotLicensedToRun, DisplayName));
				return;
			}

			// Created per run so each execution reports through its own messages object.
			var controller = new RelocateEventsController(messages);

			Lrs lrs;
			Network network;
			EventTable eventTable;
			DateTime? lastInvokedTime;
			DateTime? lastLrsTime;
			DateTime? lrsTime;
			EventRelocationExportFormat outputFormat;
			bool includeEventGeometry;
			string exportFile;
			IWorkspace outputWorkspace;
			string outputFeatureClassName;
			ISpatialReference outSR;

			// The environment manager is passed into parsing, and several outputs, such as the
			// output workspace and spatial reference, come from parsing.
			if (!controller.ParseParameters(paramvalues, 
				envMgr,
				out lrs, 
				out network, 
				out eventTable, 
				out lastInvokedTime, 
				out lastLrsTime, 
				out lrsTime,
				out outputFormat, 
				out includeEventGeometry, 
				out exportFile, 
				out outputWorkspace, 
				out outputFeatureClassName, 
				out outSR))
			{
				// A parsing failure ends the run with no message added by this method.
				return;
			}

			// The raw parameter array is passed again alongside the parsed values, and trackCancel
			// is handed on; Execute adds no success message after this call, leaving all reporting
			// to the controller.
			controller.RelocateEvents(paramvalues,
				trackCancel,
				lrs, 
				network, 
				eventTable, 
				lastInvokedTime, 
				lastLrsTime, 
				lrsTime, 
				outputFormat,
				includeEventGeometry, 
				exportFile, 
				outputWorkspace, 
				outputFeatureClassName, 
				outSR);
		}
	}
}

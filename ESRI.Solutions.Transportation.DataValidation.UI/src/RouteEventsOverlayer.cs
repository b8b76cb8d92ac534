/*
 * Wraps route event overlay as a COM geoprocessing tool and serves as the base class of
 * OverlayRouteEventsReporter. Each framework callback builds its own
 * RouteEventsOverlayerController. ParameterInfo and UpdateParameters pass null for messages
 * because their signatures carry no messages object. Execute binds a controller to the messages
 * object, parses the parameters, runs the overlay and reports the outcome. UpdateMessages is not
 * overridden, so the base class's empty version applies.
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

	/// <summary>
	/// 
	/// </summary>
	[Guid("b16a296b-5bc9-4de4-b132-ba632e09b6c9")]
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("ESRI.Solutions.Transportation.DataValidation.UI.Geoprocessing.RouteEventOverlayer")]
	[ComVisible(true)]
	public class RouteEventsOverlayer : BaseGPFunction, IGPFunction2
	{
		/// <summary>
		/// The Name given to the base class by the parameterless constructor; the reporter subclass
		/// supplies its own name through the other constructor.
		/// </summary>
		public static string GPName = "OverlayRouteEvents";
		public static string GPDisplayName = Resources.OverlayRouteEvents;

	    #region Properties

		public static string Description
		{
            get { return Resources.OverlayRouteEventsDescription; }
		}
		#endregion

		public RouteEventsOverlayer()
			: base(GPName, GPDisplayName, 23000014)
		{
		}

		/// <summary>
		/// Lets a subclass register under a different name, display name and help context while
		/// keeping this Execute and the parameter handling.
		/// </summary>
		public RouteEventsOverlayer(string name, string displayName, int helpContext)
			: base(name, displayName, helpContext)
		{
		}

		public IArray ParameterInfo
		{
			get
			{
                // load the parameter definitions
				var controller = new RouteEventsOverlayerController(null);
				return controller.CreateParameterInfo();
			}
		}

		public override void UpdateParameters(IArray paramValues, 
			IGPEnvironmentManager envMgr)
		{
			var controller = new RouteEventsOverlayerController(null);
			controller.UpdateParameters(paramValues);
		}

		public void Execute(IArray paramvalues,
			ITrackCancel trackCancel, 
			IGPEnvironmentManager envMgr, 
			IGPMessages messages)
		{
			if (!IsLicensed())
			{
				messages.AddError(0, string.Format(Resources.ToolNameNotLicensedToRun, DisplayName));
				return;
			}

			var controller = new RouteEventsOverlayerController(messages);

			IFeatureLayer eventLyr;
			IFeatureClass eventData;
			Lrs lrs;
			Network network;
			IQueryFilter eventQueryFilter;
			IList<string> selectedEventStringList;
			IList<EventFeatureClassLrsProperties> eventFeatureClassLrsList;
			IWorkspace outputWorkspace;
			IFeatureDataset outputFeatureDataset;
			string outputFeatureClassName;
			IGPValue disolveFieldsParamValue;
			bool continueToProcess;

			// Unlike the other tools, a parse failure here adds a generic CannotParseParameters
			// error of its own before stopping.
			if (!controller.ParseParameters(paramvalues,
				messages,
				out eventLyr,
				out eventData,
				out lrs,
				out network,
				out eventQueryFilter,
				out selectedEventStringList,
				out eventFeatureClassLrsList,
				out outputWorkspace,
				out outputFeatureDataset,
				out outputFeatureClassName,
				out disolveFieldsParamValue,
				out continueToProcess))
			{
				messages.AddError(0, Resources.CannotParseParameters);
				return;	// Stop
			}

			// continueToProcess comes from parsing and is handed on to the overlay step; a false
			// result adds a generic overlay error and skips the success message.
			if (!controller.OverlayRouteEvents(trackCancel,
				envMgr,
				messages,
				eventLyr,
				eventData,
				lrs,
				network,
				eventQueryFilter,
				selectedEventStringList,
				eventFeatureClassLrsList,
				outputWorkspace,
				outputFeatureDataset,
				outputFeatureClassName,
				disolveFieldsParamValue,
				continueToProcess))
			{
				messages.AddError(0, Resources.CannotOverlayRouteEvents);
				return;	// Stop	
			}

			messages.AddMessage(Resources.ToolCompletedSuccessfully);
		}
	}
}

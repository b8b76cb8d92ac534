namespace ESRI.Solutions.Transportation.DataValidation.UI
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;

	using ESRI.ArcGIS.esriSystem;
	using ESRI.ArcGIS.Geodatabase;
	using ESRI.ArcGIS.Geoprocessing;
	using ESRI.Solutions.AdvancedLRS.Core;
	using ESRI.Solutions.AdvancedLRS.Core.Utils;
	using ESRI.Solutions.Transportation.DataValidation.UI.Controllers;
    using ESRI.Solutions.Transportation.DataValidation.UI.Properties;

	[Guid("9877d598-7ff8-4f4b-8a04-7a7b6cae4310")]
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("ESRI.Solutions.AdvancedLRS.UI.CalibrationPointUpdater")]
	[ComVisible(true)]
	public class CalibrationPointUpdater : BaseGPFunction, IGPFunction2
	{
		#region Public Default Property Definitions

        /// <summary>
        /// This static name is handed to the base constructor and to the factory lookup in
        /// FullName, so renaming it changes how the tool is resolved.
        /// </summary>
        public static string GPName = "UpdateCalibrationPoints";
        public static string GPDisplayName = Resources.UpdateCalibrationPoints;

		/// <summary>
		/// 
		/// </summary>
		public static string Description
		{
			get
			{
                return Resources.UpdatesCalibrationPointsALRS;
			}
		}
		#endregion

		/// <summary>
		/// A single controller instance is kept per tool object. It is shared by Execute and
		/// UpdateParameters, while UpdateMessages uses the static controller method.
		/// </summary>
		private readonly CalibrationPointUpdaterController _calibrationPointController;

		/// <summary>
		/// 
		/// </summary>
		public CalibrationPointUpdater()
			: base(GPName, GPDisplayName, 23000009)
		{
			_calibrationPointController = new CalibrationPointUpdaterController();
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="paramvalues"></param>
		/// <param name="trackCancel"></param>
		/// <param name="envMgr"></param>
		/// <param name="message"></param>
		public void Execute(IArray paramvalues, ITrackCancel trackCancel, IGPEnvironmentManager envMgr, IGPMessages message)
		{
			// The licence is checked before parsing, so an unlicensed run reports one error and
			// touches no data.
			if (!IsLicensed())
			{
				message.AddError(0, String.Format(Resources.ToolNameNotLicensedToRun, DisplayName));
				return;
			}

			// When parsing fails the tool simply returns. Any error text is expected to have been
			// added to the message by the controller.
			if (!_calibrationPointController.ParseParameters(paramvalues, 
														 message,
														 out IFeatureClass pRouteFC,				// eParameterIndex.InputRouteFeatures
														 out string routeIdField,					// eParameterIndex.RouteIdentifierField
														 out string routeMeasField,				// eParameterIndex.RouteMeasureField
														 out string fromDateField,					// eParameterIndex.FromDateField
														 out List<string> routeIds,					// eParameterIndex.InputRoutes
														 out IFeatureClass calibrationPointFC,					// eParameterIndex.InputCalibrationPoints
														 out DateTime? calibrationFromDate,											// eParameterIndex.FromDate
														 out string calibRouteIdFld,				// eParameterIndex.CalibrationPointRouteIdField
														 out Lrs pLrs,
														 out Network calibrationNetwork,			// eParameterIndex.Network
														 out EnumCalibrationPointMeasureCalculationMethod calibMeasCalcMethod,// eParameterIndex.CalibrationPointMeasureCalculationMethod
														 out EnumCalibrationPointUpdateMethod calibPointUpdateMethod, // eParameterIndex.CalibrationPointUpdateMethod
														 out double measMinAdjustmentAmt,			// eParameterIndex.MeasureMinimumAdjustment
														 out double measMaxAdjustmentAmt,			// eParameterIndex.MeasureMaximumAdjustment
														 out string sModificationUser,				// eParameterIndex.LastModificationUser
														 out string sAuditDescription,				// eParameterIndex.AuditDescription
														 out esriUnits esriUnit,					// eParameterIndex.UnitLinearMeasure
														 out EnumCalibrationDirection calibAdjustDirection, // eParameterIndex.CalibrationPointAdjustmentDirection
														 out EnumCalibrationGeometryGaps gapTreatment, // eParameterIndex.CalibrationPointGapTreatment
														 out double maxDistToAdjustCalibrationPoint) // eParameterIndex.MaximumDistanceToAdjustCalibrationPoint
			)
			{
				return;
			}

			// Cancellation and progress go through trackCancel and message. No exception handling
			// happens here, so any failure propagates to the geoprocessing framework.
			// calibrationPointFC is parsed but not passed on.
			_calibrationPointController.UpdateCalibrationPoints(pRouteFC,
			                                                     routeIdField,
			                                                     routeMeasField,
			                                                     fromDateField,
			                                                     routeIds,
			                                                     calibrationFromDate,
			                                                     calibRouteIdFld,
			                                                     pLrs,
			                                                     calibrationNetwork,
			                                                     calibMeasCalcMethod,
			                                                     calibPointUpdateMethod,
			                                                     measMinAdjustmentAmt,
			                                                     measMaxAdjustmentAmt,
			                                                     sModificationUser,
			                                                     sAuditDescription,
			                                                     esriUnit,
			                                                     calibAdjustDirection,
			                                                     gapTreatment,
			                                                     maxDistToAdjustCalibrationPoint,
			                                                     trackCancel,
			                                                     message);
		}

		/// <summary>
		/// 
		/// </summary>
		public IArray ParameterInfo
		{
			get
			{
				// load the parameter definitions
				return CalibrationPointUpdaterController.CreateParameterInfo();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="paramvalues"></param>
		/// <param name="pEnvMgr"></param>
		/// <param name="messages"></param>
		public override void UpdateMessages(IArray paramvalues, IGPEnvironmentManager pEnvMgr, IGPMessages messages)
		{
			CalibrationPointUpdaterController.UpdateMessages(paramvalues, messages);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="paramvalues"></param>
		/// <param name="pEnvMgr"></param>
		public override void UpdateParameters(IArray paramvalues, IGPEnvironmentManager pEnvMgr)
		{
			_calibrationPointController.UpdateParameters(paramvalues);
		}
	}
}

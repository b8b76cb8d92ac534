/*
 * Registers the calibration point update geoprocessing tool as a COM class and hands all of its
 * work to CalibrationPointUpdaterController. The geoprocessing framework reads ParameterInfo to
 * build the parameter list. It calls UpdateParameters and UpdateMessages as the user edits values,
 * and finally calls Execute. Execute checks the license, parses every parameter into typed values
 * and passes them to the controller's update routine. The instance controller is created once in
 * the constructor and shared by UpdateParameters and Execute. Parameter creation and message
 * updates go through static controller members instead.
 */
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

	/// <summary>
	/// The Guid and ProgId are the COM identity of this class, so changing either gives the tool a
	/// new identity that registrations made with the old values no longer match.
	/// </summary>
	[Guid("9877d598-7ff8-4f4b-8a04-7a7b6cae4310")]
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("ESRI.Solutions.AdvancedLRS.UI.CalibrationPointUpdater")]
	[ComVisible(true)]
	public class CalibrationPointUpdater : BaseGPFunction, IGPFunction2
	{
		#region Public Default Property Definitions

        /// <summary>
        /// Passed to the base class as Name, so FullName resolves the tool through the function
        /// factory by it, and MetadataFile is built from it as directory +
        /// "UpdateCalibrationPoints" + "_" + tool alias + ".xml".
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
		/// Created once per tool instance and kept for its lifetime, so any state the controller
		/// holds is shared between UpdateParameters and Execute calls on the same instance.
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
			// IsLicensed returns false on its own failures instead of throwing, so an unlicensed
			// product or a failed check ends here with a single error naming the tool's display
			// name.
			if (!IsLicensed())
			{
				message.AddError(0, String.Format(Resources.ToolNameNotLicensedToRun, DisplayName));
				return;
			}

			// ParseParameters receives the messages object and fills every out value from the
			// parameter array; a false result ends Execute with no further message from this
			// method, before any data is touched.
			if (!_calibrationPointController.ParseParameters(paramvalues, 
														 message,
														 out IFeatureClass pRouteFC,
														 out string routeIdField,
														 out string fromDateFieldName,
														 out string toDateFieldName,
														 out List<string> routeIds,
														 out IFeatureClass calibrationPointFC,
														 out DateTime? temporalDate,
														 out string routeWhereClause,
														 out Lrs pLrs,
														 out Network calibrationNetwork,
														 out EnumCalibrationPointMeasureCalculationMethod calibMeasCalcMethod,
														 out EnumCalibrationPointUpdateMethod calibPointUpdateMethod,
														 out double searchTolerance,
														 out double measureTolerance,
														 out string fromMeasureFieldName,
														 out string toMeasureFieldName,
														 out esriUnits esriUnit,
														 out EnumCalibrationDirection calibAdjustDirection,
														 out EnumCalibrationGeometryGaps gapTreatment,
														 out double gapMeasureIncrement)
			)
			{
				return;
			}

			// The update receives the parsed values together with trackCancel and the messages
			// object; Execute adds no completion message of its own afterwards.
			_calibrationPointController.UpdateCalibrationPoints(pRouteFC,
			                                                     routeIdField,
			                                                     fromDateFieldName,
			                                                     toDateFieldName,
			                                                     routeIds,
			                                                     temporalDate,
			                                                     routeWhereClause,
			                                                     pLrs,
			                                                     calibrationNetwork,
			                                                     calibMeasCalcMethod,
			                                                     calibPointUpdateMethod,
			                                                     searchTolerance,
			                                                     measureTolerance,
			                                                     fromMeasureFieldName,
			                                                     toMeasureFieldName,
			                                                     esriUnit,
			                                                     calibAdjustDirection,
			                                                     gapTreatment,
			                                                     gapMeasureIncrement,
			                                                     trackCancel,
			                                                     message);
		}

		/// <summary>
		/// 
		/// </summary>
		public IArray ParameterInfo
		{
			// Built fresh on each read by a static factory method, so the parameter list does not
			// depend on this instance or its controller.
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
			// Message updates go through a static controller member, while UpdateParameters below
			// uses the instance controller created in the constructor.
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

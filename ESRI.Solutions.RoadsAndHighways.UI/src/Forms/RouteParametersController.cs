using System;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    /// <summary>
    /// Links a RouteParametersModel to the map. It fills the model from the selected redline,
    /// validates it, draws measure locations and computes lengths in network units.
    /// </summary>
    public sealed class RouteParametersController
    {
        public enum RouteParametersModelErrors
        {
            None = 0,
            ModelIsNotSet,
            EffectiveDateIsNotSet,
            RouteIdIsNotSet,
            FromMeasureIsNotSet,
            ToMeasureIsNotSet,
            // Other names of None: no error.
            Undefined = None,
            NoError = None
        }

        private readonly RouteParametersModel _routeParametersModel;

        /// <summary>
        /// The _application.
        /// </summary>
        private readonly IApplication _application;

        private readonly ActivityTypes _activityType;

        private readonly IHighwaysToolsShared _ext;

        private readonly Lrs _lrs;
        
        /// <summary>
        /// The _mres.
        /// </summary>
        private readonly IFeatureClass _mres;  

        /// <summary>
        /// The _network.
        /// </summary>
        private readonly Network _network;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="RouteParametersController" /> class.
		/// </summary>
		/// <param name="routeParametersModel">The route parameters model.</param>
		/// <param name="application">The application.</param>
		public RouteParametersController(RouteParametersModel routeParametersModel, IApplication application)
		{
			// The model is required. The application is used at once, so it must also be non-null
			// here.
			if (routeParametersModel == null)
				throw new ArgumentNullException("routeParametersModel");
			_routeParametersModel = routeParametersModel;
			_application = application;
			// The LRS, network, activity type and persisted feature class are read once here.
			// Later changes on the extension are not seen by this instance.
			_ext = application.GetHighwaysToolsSharedExt();
			_lrs = _ext.Lrs;
			_network = _ext.Network;
			_activityType = _ext.ActivityType;
			_mres = _ext.PersistedNetworkFeatureClass;
		}

		/// <summary>
		/// Populates the editor model from selected redline.
		/// </summary>
		internal void PopulateModelFromSelectedRedline()
		{
			if ((_routeParametersModel == null) || (_application == null))
				return;
			// Only HighwayDataManagementExtension exposes a selected redline. With any other
			// extension the model is left unchanged.
			var highwayDataManagementExt = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;
			if (highwayDataManagementExt == null)
				return;
			var redline = highwayDataManagementExt.RedlineSelected;
			// With no redline, every field is reset to its unset marker: null date, empty ID, NaN
			// measures. ValidateModel reports these as not set.
			if (redline == null)
			{
				_routeParametersModel.EffectiveDate = null;
				_routeParametersModel.RouteId = "";
				_routeParametersModel.FromMeasure = double.NaN;
				_routeParametersModel.ToMeasure = double.NaN;
				return;
			}

			// True when any route ID field is neither padded nor fixed length.
			var isAnyNonVariableLengthAndLessThanMax = _network.RouteFieldNames.Any(nfn => !nfn.IsPaddingEnabled && !nfn.IsFixedLength);
			// With several route ID fields and such a field, the redline's ID is not copied. The
			// user is told, and the empty ID makes validation return RouteIdIsNotSet.
			if(!string.IsNullOrEmpty(redline.RouteId) && isAnyNonVariableLengthAndLessThanMax && _network.RouteFieldNames.Count > 1)
			{
				MessageBox.Show(Properties.Resources.VariableLengthRouteID, 
					"Roads and Highways", MessageBoxButtons.OK,	MessageBoxIcon.Asterisk);
				_routeParametersModel.RouteId = "";
			}
			else
			{
				_routeParametersModel.RouteId = redline.RouteId;
			}

			_routeParametersModel.EffectiveDate = redline.EffectiveDate;
			// Rounds half away from zero to the display precision. With precision 0, 2.5 becomes
			// 3, not the default banker's 2.
			_routeParametersModel.FromMeasure = Math.Round(redline.FromMeasure, _network.MeasuresDisplayPrecision, MidpointRounding.AwayFromZero);
			_routeParametersModel.ToMeasure = Math.Round(redline.ToMeasure, _network.MeasuresDisplayPrecision, MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// Perform validation on the model, if successful all properties in the model will have valid states for user input.
		/// </summary>
		/// <returns></returns>
		public RouteParametersModelErrors ValidateModel()
		{
			// Checks run in this order and the first failure is returned.
			if (_routeParametersModel == null)
				return RouteParametersModelErrors.ModelIsNotSet;
			if (_routeParametersModel.EffectiveDate == null)
				return RouteParametersModelErrors.EffectiveDateIsNotSet;
			if (string.IsNullOrEmpty(_routeParametersModel.RouteId))
				return RouteParametersModelErrors.RouteIdIsNotSet;
			// Measures may stay unset only when adding a route with the whole-route option on.
			if ((_activityType != RouteParametersActivities.AddRoute) || (!_routeParametersModel.IsUseWholeRoute))
			{
				if (_routeParametersModel.FromMeasure.IsNaNOrInfinity())
					return RouteParametersModelErrors.FromMeasureIsNotSet;
				if (_routeParametersModel.ToMeasure.IsNaNOrInfinity())
					return RouteParametersModelErrors.ToMeasureIsNotSet;
			}
			return RouteParametersModelErrors.None;
		}

		/// <summary>
		/// Gets the error message.
		/// </summary>
		/// <param name="modelError">The model error.</param>
		/// <returns></returns>
		public static string GetErrorMessage(RouteParametersModelErrors modelError)
		{
			// None, or any unlisted value, gives null.
			switch (modelError)
			{
				case RouteParametersModelErrors.ModelIsNotSet:
					return Properties.Resources.RouteParametersModelNotSet;
				case RouteParametersModelErrors.EffectiveDateIsNotSet:
					return Properties.Resources.EffectiveDateNotSet;
				case RouteParametersModelErrors.RouteIdIsNotSet:
					return Properties.Resources.RouteIDNotSet;
				case RouteParametersModelErrors.FromMeasureIsNotSet:
					return Properties.Resources.FromMeasureNotSetOrNotNumber;
				case RouteParametersModelErrors.ToMeasureIsNotSet:
					return Properties.Resources.ToMeasureIsNotSetOrNotANumber;
				default:
					return null;
			}
		}

		/// <summary>
		/// Draws the graphic from measure.
		/// </summary>
		/// <param name="color">The color of the symbols.</param>
		/// <param name="graphicId">The graphic id.</param>
		/// <param name="errorMessage">The error message.</param>
		internal void DrawFromMeasureGraphic(IRgbColor color, string graphicId, out string errorMessage)
		{
			CreateMValueLocationGraphicHelper(_routeParametersModel.FromMeasure, true, color, _network, _routeParametersModel.RouteId, graphicId, out errorMessage);
		}

		/// <summary>
		/// Draws the graphic to measure.
		/// </summary>
		/// <param name="color">The color of the symbols.</param>
		/// <param name="graphicId">The graphic id.</param>
		/// <param name="errorMessage">The error message.</param>
		internal void DrawToMeasureGraphic(IRgbColor color, string graphicId, out string errorMessage)
		{
			CreateMValueLocationGraphicHelper(_routeParametersModel.ToMeasure, false, color, _network, _routeParametersModel.RouteId, graphicId, out errorMessage);
		}

		/// <summary>
		/// Creates the M value split location graphic.
		/// </summary>
		/// <param name="mvalue">The mvalue.</param>
		/// <param name="isFromM">if set to <c>true</c> [is from M].</param>
		/// <param name="errorMessage">The error message.</param>
		private void CreateMValueSplitLocationGraphic(double mvalue, bool isFromM, out string errorMessage)
		{
			// Only SplitRoute draws. Other activities leave the map and errorMessage untouched.
			errorMessage = null;
			if (_activityType == RouteParametersActivities.SplitRoute)
			{
				// Each end has its own fixed graphic ID, so redrawing replaces that end's previous
				// marker. From is light green and to is green.
				var graphicId = "EAC2B4DC-F746-4494-BBB3-A8CE1DF12C39";
			    IRgbColor rgbColor = null;
				if (!isFromM)
				{
					graphicId = "02DF58EF-90EF-4AEE-80A9-DF6912FC1081";
					rgbColor = ArcObjectsColor.RgbColorGreen;
				}
				else
				{
                    rgbColor = ArcObjectsColor.RgbColorLightGreen;
				}
				CreateMValueLocationGraphicHelper(mvalue, isFromM, rgbColor, _network, _routeParametersModel.RouteId, graphicId, out errorMessage);
			}
		}

		/// <summary>
		/// Creates the M value location graphic helper.
		/// </summary>
		/// <param name="mvalue">The mvalue.</param>
		/// <param name="isFromM">if set to <c>true</c> [is from M].</param>
		/// <param name="rgbColor">Color of the RGB.</param>
		/// <param name="network">The network.</param>
		/// <param name="routeId">The route id.</param>
		/// <param name="graphicId">The graphic id.</param>
		/// <param name="errorMessage">The error message.</param>
		private void CreateMValueLocationGraphicHelper(double mvalue, bool isFromM, IRgbColor rgbColor, Network network, string routeId, string graphicId, out string errorMessage)
		{
			errorMessage = null;

			var map = _application.GetMap();
			// The old marker is removed before input is checked, so clearing a field also clears
			// its marker.
			map.RemoveGraphics(graphicId, true);

			// Incomplete input ends here with no error message.
			if ((string.IsNullOrEmpty(routeId)) || (_routeParametersModel.EffectiveDate == null) || (mvalue.IsNaNOrInfinity()))
				return;

			var newPoint = CpQueryHelper.GetPointAtM(_lrs, _mres, network, routeId, mvalue, !isFromM, _routeParametersModel.EffectiveDate) as IPoint;

			// each route could have different min/max values, get the min/max values for this specific route
			double routeBeginMeasure;
			double routeEndMeasure;
			// The route's own min and max measures are used only in the out-of-range message.
			var lrsSchema = new MeasureIdentifier(_lrs, 9, false);
			lrsSchema.GetRouteMinMaxMeasures(_ext.PersistedNetworkFeatureClass, 
				_ext.Network, routeId, _routeParametersModel.EffectiveDate, out routeBeginMeasure, out routeEndMeasure);
			
			if ((newPoint == null) || (newPoint.IsEmpty))
			{
				// No point at this measure gives an error showing the route's range, and nothing
				// is drawn.
				errorMessage = string.Format(Properties.Resources.MeasureOutOfRangeMinMaxValues, routeBeginMeasure, routeEndMeasure);
			}
			else
			{
				map.AddGraphic(newPoint, rgbColor, rgbColor, graphicId, false);
				var activeView = _application.GetActiveView();
				if (activeView != null)
					activeView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, null);
				_application.RefreshViewerWindows();
			}
		}

		/// <summary>
		/// Activates the select route tool.
		/// </summary>
		internal void ActivateSelectRouteTool()
		{
            _application.ActivateTool("ESRI.Solutions.RoadsAndHighways.UI.Tools.SelectRouteTool");
		}

		/// <summary>
		/// Activates the identify M tool.
		/// </summary>
		internal void ActivateIdentifyMTool()
		{
            _application.ActivateTool("ESRI.Solutions.RoadsAndHighways.UI.Tools.IdentifyM");
		}

		/// <summary>
		/// Returns NaN when there is no model or polyline or the length cannot be computed, and 0
		/// for an empty polyline. Otherwise it returns the length in network units, rounded to
		/// display precision.
		/// </summary>
		public double GetSelectedGeometryLengthInNetworkUnits(IHighwaysToolsShared ext)
		{
			if ((_routeParametersModel == null) || (_routeParametersModel.SourcePolyline == null))
				return double.NaN;

			// if the polyline is empty the routine below will bomb out
			if (_routeParametersModel.SourcePolyline.IsEmpty)
				return 0;

			if (_activityType == RouteParametersActivities.AddRouteEvents)
			{
				double tlInNet, tlInCdu;
				ShapeLengthType errorCode;

				// Calculate the total length of the selected geometry
				if (!GeometryHelper.GetSgTotalLengthInNetworkUnits3(ext, out tlInNet, out tlInCdu, out errorCode))
				{
					return double.NaN;
				}

				ExtendingAt extendingType;
				double extendedAtValue;
				// if we have a gap network and the source polyline is touching another event and 
				// it is extending from it's To Measure then subtract the extension amount from the actual source polyline length
				if ((ext.Network.GapCalibration == GapCalibrationType.Active) &&
					(GeometryHelper.DoesSourceGeoTouch(ext, _routeParametersModel.RouteId,
						_routeParametersModel.EffectiveDate, out extendingType, out extendedAtValue) == ExtendingAt.Routeevent) &&
					(extendingType == ExtendingAt.ToM))
				{
					// The part extending from the touching event's to measure is removed. For
					// example, a length of 10.0 extended by 2.5 gives 7.5.
					tlInNet = tlInNet - extendedAtValue;
				}
				
				return Math.Round(tlInNet, ext.Network.MeasuresDisplayPrecision, MidpointRounding.AwayFromZero);
			}

			if ((_activityType == ActivityTypes.RealignRoute) ||
				(_activityType == RouteParametersActivities.SplitRoute))
			{
				double tlInNet, tlInCdu;
				ShapeLengthType errorCode;

				// Realignment and split measure the model's SourcePolyline itself.
				if (!GeometryHelper.GetSgTotalLengthInNetworkUnits3(ext, _routeParametersModel.SourcePolyline, out tlInNet, out tlInCdu, out errorCode))
				{
					return double.NaN;
				}

				return Math.Round(tlInNet, ext.Network.MeasuresDisplayPrecision, MidpointRounding.AwayFromZero);
			}

			// IFieldEditGeometry activities
			var curve3D = _routeParametersModel.SourcePolyline as ICurve3D;
			double sourceGeoLength;
			if (curve3D != null)
			{
				sourceGeoLength = curve3D.Length3D;
			} 
			else
			{
				sourceGeoLength = _routeParametersModel.SourcePolyline.Length;
			}
			return Math.Round(GeometryHelper.TranslateValueToNetworkUnits(ext.Network, 
				ext.Lrs.RedlineFeatureClass, sourceGeoLength), ext.Network.MeasuresDisplayPrecision, MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// Gets the selected centerlines shapes.
		/// </summary>
		/// <param name="ext">The ext.</param>
		/// <returns></returns>
		public static System.Collections.Generic.List<IPolyline> GetSelectedCenterlinesShapes(IHighwaysToolsShared ext)
		{
			// Returns null, not an empty list, when nothing is selected. Null or empty shapes are
			// skipped, so the list can still be empty.
			if ((ext == null) || (ext.SelectedCenterlines == null) || (ext.SelectedCenterlines.Count == 0))
				return null;

			var shapes = new System.Collections.Generic.List<IPolyline>();
			foreach (var centerline in ext.SelectedCenterlines)
			{
				if ((centerline == null) || (centerline.Shape == null) || (centerline.Shape.IsEmpty))
					continue;
				shapes.Add(centerline.Shape as IPolyline);
			}

			return shapes;
		}

		/// <summary>
		/// Sets the values for the whole route.
		/// </summary>
		internal void SetValuesForTheWholeRoute()
		{
			double fromMeasureInNetworkUnits;
			double toMeasureInNetworkUnits;

			// The range comes from the extension's TemporalDate, not the model's EffectiveDate.
			CoreRouteUtils.GetRouteStartEndMeasures(_mres, _ext.Lrs, _network, 
				_routeParametersModel.RouteId.ToString(), _ext.TemporalDate, 
				out fromMeasureInNetworkUnits, out toMeasureInNetworkUnits);
			_routeParametersModel.FromMeasure = fromMeasureInNetworkUnits;
			_routeParametersModel.ToMeasure = toMeasureInNetworkUnits;
		}

		/// <summary>
		/// Calculates the source (from) measure based on the target (to) measure.
		/// </summary>
		/// <param name="tlInNet">The tl in net.</param>
		internal void CalculateFromBasedOnTo(double tlInNet)
		{
			// Leaves From unchanged if the length or To is NaN or infinite.
			if ((tlInNet.IsNaNOrInfinity()) ||
				(_routeParametersModel.ToMeasure.IsNaNOrInfinity())) return;
			
			// For example, To 5.0 and length 1.25 give From 3.75.
			_routeParametersModel.FromMeasure = Math.Round(_routeParametersModel.ToMeasure - tlInNet, _network.MeasuresDisplayPrecision, MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// Calculates the target (to) measure based on the source (from) measure.
		/// </summary>
		/// <param name="tlInNet">The tl in net.</param>
		internal void CalculateToBasedOnFrom(double tlInNet)
		{
			if ((tlInNet.IsNaNOrInfinity()) ||
				(_routeParametersModel.FromMeasure.IsNaNOrInfinity())) return;

			// For example, From 3.75 and length 1.25 give To 5.0. An unusable length or From
			// leaves To unchanged.
			_routeParametersModel.ToMeasure = Math.Round(_routeParametersModel.FromMeasure + tlInNet, _network.MeasuresDisplayPrecision, MidpointRounding.AwayFromZero);
		}
	}
}

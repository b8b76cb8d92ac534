using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.LocationReferencing.Core;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;
using Network = ESRI.Solutions.AdvancedLRS.Core.Network;
using Redline = ESRI.Solutions.RoadsAndHighways.Core.Classes.Redline;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    /// <summary>
    /// The pieces the route edit forms (extend, realign) share.
    /// </summary>
    internal static class RouteEditFormHelper
    {
        /// <summary>
        /// Hands the form's model, controller and locked routes to its route parameters control and
        /// clears it.
        /// </summary>
        internal static void BindRouteParametersControl(RouteParametersControl routeParametersControl, IApplication application,
            HashSet<string> lockedRoutes, RouteParametersModel routeParametersModel, RouteParametersController routeParametersController)
        {
            routeParametersControl.EffectiveDateLabel = Resources.EffectiveDateLabel;
            routeParametersControl.LockedRoutes = lockedRoutes;
            routeParametersControl.Model = routeParametersModel;
            routeParametersControl.Controller = routeParametersController;
            routeParametersControl.Application = application;
            routeParametersControl.ClearModelAndUI();
        }

        /// <summary>
        /// A new effective date in the model: the redline takes it and the network feature class is
        /// read again for it. Without a date the controls stay disabled and the status tells why.
        /// </summary>
        internal static void EffectiveDateChanged(HighwayDataManagementExtension ext, RouteParametersModel routeParametersModel,
            ToolStripStatusLabel statusLabel, Action<bool> setControlsEnabled)
        {
            setControlsEnabled(false);
            if (ext.RedlineSelected != null)
                ext.RedlineSelected.EffectiveDate = null;
            if (!routeParametersModel.EffectiveDate.HasValue)
            {
                statusLabel.Text = ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.InvalidDate;
                return;
            }
            setControlsEnabled(true);
            if (ext.RedlineSelected != null)
                ext.RedlineSelected.EffectiveDate = routeParametersModel.EffectiveDate;
            if (ext.Network.Name != null)
                ext.PersistedNetworkFeatureClass = DynamicFeatureClass.GetNetworkFeatureClass(ext.Lrs, ext.Network, null);
            statusLabel.Text = "";
        }

        /// <summary>
        /// The first checks on OK: a network is chosen, the route id is valid and the model holds
        /// no error. The first failure is shown in the status.
        /// </summary>
        internal static bool ValidateNetworkRouteIdAndModel(HighwayDataManagementExtension ext, RouteParametersModel routeParametersModel,
            RouteParametersController routeParametersController, ToolStripStatusLabel statusLabel)
        {
            if (ext.PersistedNetworkFeatureClass == null || ext.Network == null)
            {
                statusLabel.Text = Resources.NoNetworkSelected;
                return false;
            }

            string errorMessage;
            if (!RouteUtils.ValidateInputRouteId(ext, routeParametersModel.RouteId, out errorMessage))
            {
                statusLabel.Text = errorMessage;
                return false;
            }

            var modelError = routeParametersController.ValidateModel();
            if (modelError != RouteParametersController.RouteParametersModelErrors.None)
            {
                statusLabel.Text = RouteParametersController.GetErrorMessage(modelError);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Centerlines are chosen; when they have gaps and the user is to be warned, the user may
        /// still go on.
        /// </summary>
        internal static bool ValidateSelectedCenterlines(IWin32Window owner, HighwayDataManagementExtension ext, ToolStripStatusLabel statusLabel)
        {
            if (!UserInputForActivityFormHelper.IsSourcGeoSet(ext))
            {
                statusLabel.Text = Resources.NoCenterlinesSelected;
                return false;
            }

            if (ext.WarnAboutGaps)
            {
                var polylines = GeometryHelper.GetSelectedCenterlinesAsPolylines(ext);
                if (new RouteGeometryCheckerClass().HasGaps(polylines.ToArray()) &&
                    MessageBox.Show(owner, Resources.GapsPrompt, ext.ActivityValue, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The points of the route at the redline's from and to measure (in route order across a
        /// gap); the chosen centerlines are not taken to cross the route.
        /// </summary>
        internal static void SetOriginalEndPoints(ActivityDataObject dataObject, HighwayDataManagementExtension ext, Lrs lrs,
            IFeatureClass networkFeatureClass, Network network, string routeId, Redline redline)
        {
            dataObject.OrigFromPnt = CpQueryHelper.GetPointAtM(lrs, networkFeatureClass, network, routeId, redline.FromMeasure, false, ext.TemporalDate);
            dataObject.OrigToPnt = CpQueryHelper.GetPointAtM(lrs, networkFeatureClass, network, routeId, redline.ToMeasure, true, ext.TemporalDate);
            if (CpQueryHelper.FlipGapEndpoints(ext, dataObject.OrigFromPnt, dataObject.OrigToPnt))
            {
                var tempPoint = dataObject.OrigToPnt;
                dataObject.OrigToPnt = dataObject.OrigFromPnt;
                dataObject.OrigFromPnt = tempPoint;
            }
            dataObject.FirstSgIntersectsRoute = false;
            dataObject.LastSgIntersectsRoute = false;
            dataObject.FirstSgIntersectsRoutePnt = null;
            dataObject.LastSgIntersectsRoutePnt = null;
        }

        /// <summary>
        /// Keeps the route's first and last measure before the edit in the extension.
        /// </summary>
        internal static void StoreRouteStartEndMeasures(HighwayDataManagementExtension ext, IFeatureClass networkFeatureClass, Lrs lrs,
            Network network, string routeId)
        {
            double firstM, lastM;
            CoreRouteUtils.GetRouteStartEndMeasures(networkFeatureClass, lrs, network, routeId, ext.TemporalDate, out firstM, out lastM);
            ext.FirstM = firstM;
            ext.LastM = lastM;
        }
    }
}

/*
 * Reverses the direction of the route named by the selected redline. After core validation it
 * loads the current route at the temporal view date, reads its first and last calibration
 * measures, then reverses the centerline sequences and then the calibration points. The edit is
 * recorded and the persisted network route is rebuilt with the route's shape, dated at the
 * temporal date or the current time. Cancellation is checked only before validation and before the
 * reversal starts, so once reversal begins the activity runs to the end or throws.
 */
using System;
using NLog;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using Redline = ESRI.Solutions.RoadsAndHighways.Core.Classes.Redline;
using ESRI.Solutions.RoadsAndHighways.Core.Editors;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.Solutions.RoadsAndHighways.Core.Properties;

namespace ESRI.Solutions.RoadsAndHighways.Core.ApplyStrategies
{
    public class ReverseRouteApply : ITransCoreApply
    {
        /// <summary>
        /// Set by GetExtObjects on each DoApply; RouteId is read from it and RetireDate is written
        /// to it.
        /// </summary>
        private Redline _rl;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public string Name
        {
            get { return CorePublicConsts.ActivityNameReverseRoute; }
        }

        public EnumTransCoreApplyReturnValues DoApply(IHighwaysToolsShared ext, ActivityDataObject dataObject)
        {
            Logger.Debug("--> Do Apply on activity: " + Name);

            const int steps = 6;
            var prog = ext.CreateProg(Name, steps, true);

            try
            {
                // Conditions not met to support extension
                if (!ArcGISHelper.UpdateProgressDialog(prog))
                {
                    return EnumTransCoreApplyReturnValues.Cancelled;
                }

                // get validation result
                EnumTransCoreApplyReturnValues activityValidationResult =
                    ValidationUtils.ExtensionValidateCore(ext);

                // handle invalid case
                if (activityValidationResult != EnumTransCoreApplyReturnValues.Success)
                {
                    MsgHelper.ShowInfoMesssage(String.Format(Resources.ExtensionObjectsError,
                                                             activityValidationResult), Name);

                    return activityValidationResult;
                }

                GetExtObjects(ext);

                var csEditor = new CenterlineSequenceEditor(ext);
                var cpEditor = new CalibrationPointEditor(ext);

                // Get current route info from table
                var nt = new NetworkRouteRepository(ext.Lrs, ext.NetworkId, false) {TemporalViewDate = ext.TemporalDate};

                var nr = nt.GetSingleByRouteId(_rl.RouteId, true);

                // Without a route row at the temporal date the activity fails with a message
                // before any edit.
                if (nr == null)
                {
                    MsgHelper.ShowInfoMesssage(
                        string.Format(Resources.CannotRetrieveRouteValue, _rl.RouteId),
                        Name);
                    return EnumTransCoreApplyReturnValues.Failed;
                }

                // This is the same ToDate that is passed to csEditor.ReverseWhole.
                _rl.RetireDate = nr.ToDate;

                var firstCal = CpQueryHelper.GetFirstMeasure(ext, _rl.RouteId, false);
                var lastCal = CpQueryHelper.GetLastMeasure(ext, _rl.RouteId, false);

                // cpEditor.ReverseWhole needs both end measures, so a route uncalibrated at either
                // end fails before any edit.
                if (firstCal == null || lastCal == null)
                {
                    MsgHelper.ShowInfoMesssage(
                        string.Format(Resources.UncalibratedRouteValue, _rl.RouteId),
                        Name);
                    return EnumTransCoreApplyReturnValues.Failed;
                }

                if (!ArcGISHelper.UpdateProgressDialog(prog))
                {
                    return EnumTransCoreApplyReturnValues.Cancelled;
                }

                // Change Centerline Sequence order
                csEditor.ReverseWhole(ext, nr.ToDate);
                // Runs after the centerline sequences are reversed, using the route's current
                // shape, its from/to dates and the end measures read above.
                cpEditor.ReverseWhole(ext, nr.Shape as IPolyline, nr.FromDate,
                                      nr.ToDate, firstCal, lastCal);

                RouteEditActivityInfoWriter.Reverse(ext, dataObject.DoNotApplyEventBehaviors);

                // Update the network
                var persistenceManager = new NetworkPersistenceManager(ext.Lrs, ext.Network);
                // Unlike a partial retire, which passes null, this passes nr.Shape as the shape
                // argument.
                var effFromDateForRetire = ext.TemporalDate != null ? ext.TemporalDate.GetValueOrDefault() : DateTime.Now;
                IPolyline notUsed;
                persistenceManager.UpdateRoute(nr.RouteId, effFromDateForRetire, out notUsed,
                    nr.Shape as IPolyline,null);
            }
            finally
            {
                // The dialog is hidden on every exit path, including failures and exceptions.
                if (prog != null)
                {
                    prog.ProgDialog.HideDialog();
                }
            }

            return EnumTransCoreApplyReturnValues.Success;
        }

        private void GetExtObjects(IHighwaysToolsShared ext)
        {
            _rl = ext.RedlineSelected;
        }
    }
}

/*
 * Rebuilds event features after a source feature changes. A subclass calls Initialize once with
 * the layer, the source feature, field indexes and nullability flags. It then uses
 * UpdateExistingRow to re-locate one existing event row, or
 * CreateEventFeaturesForOtherTemporalRanges to insert one new feature per temporal range. Both
 * paths treat DateTime.MinValue and DateTime.MaxValue as open ends stored as null. They pick a
 * route query time, locate the event on that route shape through EventGeometry, then project the
 * shape and set its M and Z awareness to match the target class.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.UI.FeatureChangedHandlers
{
   internal abstract class AbstractFeatureChanged
   {
      private static Logger _logger = LogManager.GetCurrentClassLogger();
      /// <summary>
      /// The from and to date indexes are written without a check in UpdateExistingRow but only
      /// when they are at least zero in the creation path.
      /// </summary>
      private int _ixFromDate;
      private int _ixToDate;
      /// <summary>
      /// A value below zero means there is no location-error field, so both write paths skip it.
      /// </summary>
      private int _ixLocError;
      private bool _isFromDateNullable;
      private bool _isToDateNullable;
      private LrsFeatureLayer _lrsFeatureLayer;
      private IFeature _sourceFeature;
      /// <summary>
      /// This is optional and stays null when the caller omits it; it is passed to every
      /// EventGeometry built here.
      /// </summary>
      private ITable _offsetTable;

      #region abstract methods and properties

      protected abstract bool ShouldEventBeModified();

      public abstract void HandleFeatureChanged();

      #endregion

      /// <summary>
      /// Both helpers read these fields, so this must run before either of them.
      /// </summary>
      protected void Initialize(IFeature sourceFeature, LrsFeatureLayer lrsFeatureLayer, 
                                int ixFromDate, int ixToDate, int ixLocError, bool isFromDateNullable,
                                bool isToDateNullable, ITable offsetTable = null)
      {
         _ixFromDate = ixFromDate;
         _ixToDate = ixToDate;
         _ixLocError = ixLocError;
         _isFromDateNullable = isFromDateNullable;
         _isToDateNullable = isToDateNullable;
         _lrsFeatureLayer = lrsFeatureLayer;
         _sourceFeature = sourceFeature;
         _offsetTable = offsetTable;
      }

      protected void UpdateExistingRow(IRow row, BaseGdbObject eventObject)
      {
         ESRI.ArcGIS.Geometry.ISpatialReference sr = ((IGeoDataset)row.Table).SpatialReference;

         // The cast follows EventTable.IsPointEvent, so eventObject must be a PointEvent for point
         // tables and a LineEvent otherwise, or the cast throws.
         DateTime? fromDate = _lrsFeatureLayer.EventTable.IsPointEvent ? ((PointEvent)eventObject).FromDate : ((LineEvent)eventObject).FromDate;

         if (fromDate == DateTime.MinValue)
            fromDate = null;

         DateTime? toDate = _lrsFeatureLayer.EventTable.IsPointEvent ? ((PointEvent)eventObject).ToDate : ((LineEvent)eventObject).ToDate;

         if (toDate == DateTime.MaxValue)
            toDate = null;

         string routeId = (eventObject is PointEvent ? ((PointEvent)eventObject).RouteId : ((LineEvent)eventObject).RouteId);

         DateTime? queryDatetimeStart;

         // The route is queried at the from date when there is one, otherwise ten minutes before
         // the to date (a to date of 12:00 queries 11:50), and with no time when both ends are
         // open.
         if (fromDate == null && toDate == null)
            queryDatetimeStart = null;
         else
            queryDatetimeStart = (fromDate == null) ? toDate.Value.AddMinutes(-10.0) : fromDate;

         // The network feature class is passed as null here, while the creation path supplies one.
         ESRI.ArcGIS.Geometry.IPolyline routeFeature = RouteGeometry.QueryRouteShape(_lrsFeatureLayer.Lrs, _lrsFeatureLayer.Network,
                                                                                     routeId, queryDatetimeStart, null);
         ESRI.ArcGIS.Geometry.IGeometry eventShape = null;
         EventGeometry eventGeometry = new EventGeometry(_lrsFeatureLayer.Lrs, _lrsFeatureLayer.Network, _lrsFeatureLayer.EventTable, row.Fields, _offsetTable);
         LocatingError locatingError;

         if (_lrsFeatureLayer.EventTable.IsPointEvent)
            eventGeometry.LocatePointEvent(routeFeature, (PointEvent)eventObject, out eventShape, out locatingError);
         else
            eventGeometry.LocateLineEvent(routeFeature, (LineEvent)eventObject, out eventShape, out locatingError);

         // If locating fails and the shape is null, the row's shape is still overwritten with null
         // below.
         if (eventShape != null)
         {
            eventShape.Project(sr);

            ((ESRI.ArcGIS.Geometry.IMAware)eventShape).MAware = ((IFeatureClass)row.Table).HasMs() ;
            ((ESRI.ArcGIS.Geometry.IZAware)eventShape).ZAware = ((IFeatureClass)row.Table).HasZs();
         }

         ((IFeature)row).Shape = eventShape;
         // Each date is converted by GetDBDateValue together with its field's nullability flag, so
         // an open end is written in whatever form that helper chooses.
         row.set_Value(_ixFromDate, fromDate.GetDBDateValue(_isFromDateNullable));
         row.set_Value(_ixToDate, toDate.GetDBDateValue(_isToDateNullable));

         // The stored text is looked up in the Core resources by the LocatingError enum name.
         if (_ixLocError > -1)
            row.set_Value(_ixLocError, Core.Properties.Resources.ResourceManager.GetString(locatingError.ToString()));
      }

      /// <summary>
      /// The same eventObject is reused for every range, and its FromDate and ToDate are
      /// overwritten each time, so after the loop it holds the last range's dates. An empty list
      /// creates nothing.
      /// </summary>
      protected void CreateEventFeaturesForOtherTemporalRanges(List<TemporalRange> eventTemporalRanges, 
                                                               BaseGdbObject eventObject, IFeatureClass networkFeatureClass)
      {
         ESRI.ArcGIS.Geometry.ISpatialReference sr = ((IGeoDataset)_sourceFeature.Class).SpatialReference;

         // The releaser frees every shape and feature it manages when the using block ends, which
         // is after all of them have been stored.
         using (ComReleaser comReleaser = new ComReleaser())
         {
            EventGeometry eventGeometry = new EventGeometry(_lrsFeatureLayer.Lrs, _lrsFeatureLayer.Network, _lrsFeatureLayer.EventTable, 
                                                            _sourceFeature.Fields, _offsetTable);
            string routeId = (_lrsFeatureLayer.EventTable.IsPointEvent ? ((PointEvent)eventObject).RouteId : ((LineEvent)eventObject).RouteId);

            foreach (TemporalRange temporalRange in eventTemporalRanges)
            {
               // An open start or end of a range becomes null here, as in UpdateExistingRow.
               DateTime? fromDate = new DateTime?(temporalRange.FromDate);

               if (fromDate == DateTime.MinValue)
                  fromDate = null;

               DateTime? toDate = new DateTime?(temporalRange.ToDate);

               if (toDate == DateTime.MaxValue)
                  toDate = null;

               DateTime? queryDatetimeStart;

               if (fromDate == null && toDate == null)
                  queryDatetimeStart = null;
               else
                  queryDatetimeStart = (fromDate == null) ? toDate.Value.AddMinutes(-10.0) : fromDate;

               ESRI.ArcGIS.Geometry.IPolyline routeFeature = RouteGeometry.QueryRouteShape(_lrsFeatureLayer.Lrs, _lrsFeatureLayer.Network,
                                                                                           routeId, queryDatetimeStart, networkFeatureClass);
               ESRI.ArcGIS.Geometry.IGeometry eventShape;
               LocatingError locatingError;

               if (_lrsFeatureLayer.EventTable.IsPointEvent)
               {
                  ((PointEvent)eventObject).FromDate = fromDate;
                  ((PointEvent)eventObject).ToDate = toDate;
                  eventGeometry.LocatePointEvent(routeFeature, eventObject as PointEvent,
                                                    out eventShape, out locatingError);
               }
               else
               {
                  ((LineEvent)eventObject).FromDate = fromDate;
                  ((LineEvent)eventObject).ToDate = toDate;
                  eventGeometry.LocateLineEvent(routeFeature, eventObject as LineEvent,
                                                out eventShape, out locatingError);
               }

               // This is registered before the null check, so it also receives a null shape when
               // locating fails.
               comReleaser.ManageLifetime(eventShape);

               // The new feature is created in the source feature's own class, which is why sr is
               // read from that class. The source feature's fields are copied into it, and then
               // the shape, location error and dates are overwritten.
               IFeature eventFeature = ((IFeatureClass)_sourceFeature.Class).CreateFeature();
               comReleaser.ManageLifetime(eventFeature);

               ((IRow)_sourceFeature).CopyFields((IRow)eventFeature);

               if (eventShape != null)
               {
                  eventShape.Project(sr);

                  ((ESRI.ArcGIS.Geometry.IMAware)eventShape).MAware = ((IFeatureClass)_sourceFeature.Class).HasMs();
                  ((ESRI.ArcGIS.Geometry.IZAware)eventShape).ZAware = ((IFeatureClass)_sourceFeature.Class).HasZs();
               }

               eventFeature.Shape = eventShape;

               if (_ixLocError > -1)
                  eventFeature.set_Value(_ixLocError, Core.Properties.Resources.ResourceManager.GetString(locatingError.ToString()));

               if (_ixFromDate >= 0)
                  eventFeature.set_Value(_ixFromDate, fromDate.GetDBDateValue(_isFromDateNullable));              

               if (_ixToDate >= 0)
                  eventFeature.set_Value(_ixToDate, toDate.GetDBDateValue(_isToDateNullable));

               // Each feature is stored inside the loop, so any features already stored stay
               // written if a later range throws.
               eventFeature.Store();
            }
         }
      }
   }
}

/*
 * Finds features whose shapes intersect a search geometry in one or more feature classes or
 * layers, optionally narrowed by an attribute where clause. Each public method projects a clone of
 * the search geometry into each class's spatial reference, runs PerformSpatialQuery, and reads the
 * cursor. A ComReleaser releases the projected geometries and cursors when the method ends.
 * Exceptions are logged and swallowed, so callers get whatever was found before the failure: null,
 * or an empty or partial list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;

namespace ESRI.Solutions.RoadsAndHighways.UI.Utils
{
  public class UtilsSelection
  {
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Tries classes in list order and returns the first intersecting feature. A later class is
    /// searched only when every earlier one returned nothing, and a failed projection stops the
    /// search with null.
    /// </summary>
    public static IFeature SelectSingleFromGeoFeatureLayers3(IList<IFeatureClass> fcToSearch, IGeometry envelope,
                                                             string whereClause = null)
    {
      IFeature selectedFeature = null;

      using (var comReleaser = new ComReleaser())
      {
        try
        {
          foreach (IFeatureClass fc in fcToSearch)
          {
            IGeometry projectedEnvelope = CreateProjectedEnvelope(envelope, fc.GetSpatialReference());
            if (projectedEnvelope == null)
            {
              break;
            }

            comReleaser.ManageLifetime(projectedEnvelope);
            IFeatureCursor fCursor = PerformSpatialQuery(fc, projectedEnvelope,
                                                         esriSpatialRelEnum.esriSpatialRelIntersects, whereClause);
            comReleaser.ManageLifetime(fCursor);

            IFeature feature = fCursor.NextFeature();
            if (feature != null)
            {
              selectedFeature = feature;
              break;
            }
          }
        }
        catch (Exception ex)
        {
          // Only logged. No feature can have been stored yet, so the caller sees null as if
          // nothing had matched.
          _logger.ErrorException(ex.Message, ex);
        }
      }

      return selectedFeature;
    }

    /// <summary>
    /// Appends every intersecting feature from each class in turn into one list, with no duplicate
    /// check across classes. A failed projection ends the loop: that class and all later ones add
    /// nothing, while earlier results are kept.
    /// </summary>
    public static List<IFeature> SelectMutipleFromFeatClasses(IList<IFeatureClass> fcToSearch, IGeometry envelope,
                                                              string whereClause = null)
    {
      var selectedFeatures = new List<IFeature>();

      using (var comReleaser = new ComReleaser())
      {
        try
        {
          foreach (IFeatureClass fc in fcToSearch)
          {
            IGeometry projectedEnvelope = CreateProjectedEnvelope(envelope, fc.GetSpatialReference());
            if (projectedEnvelope == null)
            {
              break;
            }

            comReleaser.ManageLifetime(projectedEnvelope);
            IFeatureCursor fCursor = PerformSpatialQuery(fc, projectedEnvelope,
                                                         esriSpatialRelEnum.esriSpatialRelIntersects, whereClause);
            comReleaser.ManageLifetime(fCursor);

            IFeature feature = fCursor.NextFeature();
            while (feature != null)
            {
              selectedFeatures.Add(feature);
              feature = fCursor.NextFeature();

              // Pumps the Windows message queue every hundredth feature, so user events can run in
              // the middle of this loop. The test follows the next fetch, so with 250 features it
              // fires at counts 100 and 200.
              if (selectedFeatures.Count % 100 == 0)
              {
                Application.DoEvents();
              }
            }
          }
        }
        catch (Exception ex)
        {
          _logger.ErrorException(ex.Message, ex);
        }
      }

      return selectedFeatures;
    }

    /// <summary>
    /// Uses each layer's definition expression as the where clause, so only features the layer's
    /// definition query admits are returned. Unlike the class-list overload, it never calls
    /// DoEvents.
    /// </summary>
    public static List<IFeature> SelectMutipleFromFeatLayers(IList<IFeatureLayer> flToSearch, IGeometry envelope)
    {
      var selectedFeatures = new List<IFeature>();

      using (var comReleaser = new ComReleaser())
      {
        try
        {
          foreach (IFeatureLayer fl in flToSearch)
          {
            IGeometry projectedEnvelope = CreateProjectedEnvelope(envelope, fl.FeatureClass.GetSpatialReference());
            if (projectedEnvelope == null)
            {
              break;
            }

            comReleaser.ManageLifetime(projectedEnvelope);
            var flDef = fl as IFeatureLayerDefinition2;
            IFeatureCursor fCursor = PerformSpatialQuery(fl.FeatureClass, projectedEnvelope,
                                                         esriSpatialRelEnum.esriSpatialRelIntersects,
                                                         flDef.DefinitionExpression);
            comReleaser.ManageLifetime(fCursor);

            IFeature feature = fCursor.NextFeature();
            while (feature != null)
            {
              selectedFeatures.Add(feature);
              feature = fCursor.NextFeature();
            }
          }
        }
        catch (Exception ex)
        {
          _logger.ErrorException(ex.Message, ex);
        }
      }

      return selectedFeatures;
    }

    /// <summary>
    /// Single-class form of the list overload. A failed projection returns the empty list at once,
    /// and DoEvents is never called.
    /// </summary>
    public static List<IFeature> SelectMutipleFromFeatClasses(IFeatureClass featureClass, IGeometry envelope,
                                                              string whereClause = null)
    {
      var selectedFeatures = new List<IFeature>();

      using (var comReleaser = new ComReleaser())
      {
        try
        {
          IGeometry projectedEnvelope = CreateProjectedEnvelope(envelope, featureClass.GetSpatialReference());
          if (projectedEnvelope == null)
          {
            return selectedFeatures;
          }

          comReleaser.ManageLifetime(projectedEnvelope);
          IFeatureCursor fCursor = PerformSpatialQuery(featureClass, projectedEnvelope,
                                                       esriSpatialRelEnum.esriSpatialRelIntersects, whereClause);
          comReleaser.ManageLifetime(fCursor);

          IFeature feature = fCursor.NextFeature();
          while (feature != null)
          {
            selectedFeatures.Add(feature);
            feature = fCursor.NextFeature();
          }
        }
        catch (Exception ex)
        {
          _logger.ErrorException(ex.Message, ex);
        }
      }

      return selectedFeatures;
    }

    /// <summary>
    /// Builds a spatial filter on the class's shape field and opens a non-recycling cursor, so each
    /// feature it yields is a separate object that stays valid in the callers' lists after the
    /// cursor is released. The filter is released when the using block exits, after Search has
    /// returned. The caller's ComReleaser owns the cursor.
    /// </summary>
    private static IFeatureCursor PerformSpatialQuery(IFeatureClass featureClass, IGeometry searchGeometry,
                                                      esriSpatialRelEnum spatialRelation, string whereClause)
    {
      using (var comReleaser = new ComReleaser())
      {
        var spaceFilter = new SpatialFilterClass();
        comReleaser.ManageLifetime(spaceFilter);

        spaceFilter.Geometry = searchGeometry;
        spaceFilter.GeometryField = featureClass.ShapeFieldName;
        spaceFilter.SpatialRel = spatialRelation;
        spaceFilter.WhereClause = whereClause;

        return featureClass.Search(spaceFilter, false);
      }
    }

    /// <summary>
    /// Works on a clone because Project changes a geometry in place. Without the clone, the
    /// caller's geometry would be altered, and each later class would start from an already
    /// projected copy.
    /// </summary>
    private static IGeometry CreateProjectedEnvelope(IGeometry envelope, ISpatialReference projectedSpatialReference)
    {
      var geomClone = envelope as IClone;
      if (geomClone == null)
      {
        _logger.Error("Supplied IGeometry envelope does not support IClone!");
        return null;
      }

      var resultGeom = geomClone.Clone() as IGeometry;
      if (resultGeom == null)
      {
        _logger.Error("Supplied IGeometry envelope is null after cloning!");
        return null;
      }

      resultGeom.Project(projectedSpatialReference);
      return resultGeom;
    }
  }
}

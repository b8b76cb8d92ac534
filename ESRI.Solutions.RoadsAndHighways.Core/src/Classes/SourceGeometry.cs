/*
 * Keeps three separate clones of one source polyline: one converted to the centerline's M, Z and
 * spatial reference, one to the redline's, and one left as given, whose Z state is classified once
 * at construction. The centerline copy is the working shape. FlipInternalGeometry reverses it in
 * place, and FromPointShpCopy and ToPointShpCopy read its endpoints and recast them to the
 * calibration point settings. The copy constructor clones the other instance's centerline copy for
 * all three of its shapes and applies no further conversion.
 */
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using NLog;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ArcGIS;

namespace ESRI.Solutions.RoadsAndHighways.Core.Classes
{
  public class SourceGeometry
  {
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Calibration point settings, applied only to the endpoints returned by FromPointShpCopy and
    /// ToPointShpCopy.
    /// </summary>
    private readonly bool _cpMAware;
    private readonly double _cpMinZ;
    private readonly bool _cpZAware;
    /// <summary>
    /// Not readonly because FlipInternalGeometry reassigns it; the redline and original copies keep
    /// their orientation.
    /// </summary>
    private IGeometry _shapeCopy;
    private readonly IGeometry _shapeCopyForRl;
    private ShapeLengthType _origGeometryZness;
    private IPolyline _origShapeCopy;

    public SourceGeometry(IGeometry shpCopy, bool clMAware, bool clZAware, double clMinZ, double clMaxZ, bool cpMAware, bool cpZAware, double cpMinZ, double cpMaxZ, bool rlMAware, bool rlZAware, double rlMinZ, double rlMaxZ, ISpatialReference redLineSpRef, ISpatialReference centerLineSpRef)
    {
      _cpZAware = cpZAware;
      _cpMAware = cpMAware;
      _cpMinZ = cpMinZ;

      var shapeClone = shpCopy as IClone;
      _shapeCopy = shapeClone.Clone() as IGeometry;
      _shapeCopyForRl = shapeClone.Clone() as IGeometry;

      _origShapeCopy = shapeClone.Clone() as IPolyline;
      // Classified before the conversions below, so it reflects the input's own Z state.
      _origGeometryZness = GetZAwarenessOfOriginalShape(_origShapeCopy);

      // ReSharper disable RedundantArgumentDefaultValue
      GeometryHelper.UpdateM_Z_SpRef(_shapeCopy, clMAware, clZAware, clMinZ, clMaxZ, true, centerLineSpRef);
      GeometryHelper.UpdateM_Z_SpRef(_shapeCopyForRl, rlMAware, rlZAware, rlMinZ, rlMaxZ, true, redLineSpRef);
      // ReSharper restore RedundantArgumentDefaultValue
    }

    public SourceGeometry(SourceGeometry origSourceGeometry)
    {
      _cpZAware = origSourceGeometry._cpZAware;
      _cpMAware = origSourceGeometry._cpMAware;
      _cpMinZ = origSourceGeometry._cpMinZ;

      var shapeClone = origSourceGeometry._shapeCopy as IClone;
      this._shapeCopy = shapeClone.Clone() as IGeometry;
      this._shapeCopyForRl = shapeClone.Clone() as IGeometry;

      _origShapeCopy = shapeClone.Clone() as IPolyline;
      _origGeometryZness = GetZAwarenessOfOriginalShape(_origShapeCopy);
    }

    public ShapeLengthType OrigGeometryZness
    {
      get { return _origGeometryZness; }
    }

    /// <summary>
    /// Returns Unk for null, empty or non-polyline input; otherwise returns whatever kind the
    /// extension method reports through its out value.
    /// </summary>
    private ShapeLengthType GetZAwarenessOfOriginalShape(IGeometry geometry)
    {
      if (geometry == null)
      {
        return ShapeLengthType.Unk;
      }

      if (geometry.IsEmpty)
      {
        return ShapeLengthType.Unk;
      }

      IPolyline originalCenterPolyline;
      if (!(geometry is IPolyline))
      {
        return ShapeLengthType.Unk;
      }

      originalCenterPolyline = (IPolyline)geometry;
      ShapeLengthType shpLenType;
      // The out value gives the kind whether the check passes (ThreeD) or fails (the reason).
      originalCenterPolyline.IsZAwareAndSimpleAndNonZero(out shpLenType);

      return shpLenType;
    }

    public IPolyline GetOrigShape()
    {
      return _origShapeCopy;
    }

    public IGeometry GetShape()
    {
      return _shapeCopy;
    }

    public IGeometry GetShapeCopyForRl()
    {
      return _shapeCopyForRl;
    }

    public bool FlipInternalGeometry()
    {
      try
      {
        // A shape that is not a curve is left unchanged and still reports true; false comes only
        // from an exception during reversal.
        var curve = _shapeCopy as ICurve;
        if (curve != null)
        {
          curve.ReverseOrientation();
          _shapeCopy = curve;
        }

        return true;
      }
      catch
      {
        return false;
      }
    }

    public IPoint FromPointShpCopy()
    {
      if (this._shapeCopy.IsEmpty)
      {
        return null;
      }

      // The cast requires the working shape to be a polyline. The point's Z and M awareness are
      // then set from the calibration point settings.
      var ePoint = ((IPolyline6)this._shapeCopy).FromPoint;
      var ezAw = ePoint as IZAware;
      if (ezAw != null)
      {
        ezAw.ZAware = _cpZAware;
        // A Z-aware point whose Z is not simple, such as NaN, gets the calibration point minimum Z
        // instead.
        if (ezAw.ZAware && !ezAw.ZSimple)
        {
          ePoint.Z = _cpMinZ;
        }
      }

      var emAw = ePoint as IMAware;
      if (emAw != null)
      {
        emAw.MAware = _cpMAware;
      }

      return ePoint;
    }

    public IPoint ToPointShpCopy()
    {
      if (this._shapeCopy.IsEmpty)
      {
        return null;
      }

      // Same steps as FromPointShpCopy, applied to the end point of the working shape.
      var ePoint = ((IPolyline6)this._shapeCopy).ToPoint;
      var ezAw = ePoint as IZAware;
      if (ezAw != null)
      {
        ezAw.ZAware = _cpZAware;
        if (ezAw.ZAware && !ezAw.ZSimple)
        {
          ePoint.Z = _cpMinZ;
        }
      }

      var emAw = ePoint as IMAware;
      if (emAw != null)
      {
        emAw.MAware = _cpMAware;
      }

      return ePoint;
    }
  }
}

/*
 * An intersection point is a BaseGdbObject carrying route, feature and intersection identifiers, a
 * validity date range, a measure and a geometry. Clone goes through the copy constructor, which
 * copies the base state first, then each property, and passes the shape through the
 * Clone<IGeometry> helper.
 */
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using System;

namespace ESRI.Solutions.AdvancedLRS.Core
{
  public class IntersectionPoint : BaseGdbObject
  {
    #region Properties
    // Internal properties
    public string RouteId { get; set; }
    public string FeatureId { get; set; }
    public string IntersectionName { get; set; }
    public string FeatureClassName { get; set; }
    public string IntersectionId { get; set; }
    /// <summary>
    /// The dates and the measure are nullable, so an unset value stays null.
    /// </summary>
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
    public double? Measure { get; set; }
    public IGeometry Shape { get; set; }
    #endregion Properties

    #region Public Methods

    public IntersectionPoint Clone()
    {
      // Delegating to the copy constructor keeps one place that lists the members to copy.
      return new IntersectionPoint(this);
    }
    #endregion Public Methods

    /// <summary>
    /// Initializes a new instance of the <see cref="IntersectionPoint"/> class.
    /// </summary>
    public IntersectionPoint()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="IntersectionPoint"/> class.
    /// </summary>
    /// <param name="original">The original.</param>
    /// <exception cref="System.ArgumentNullException">original</exception>
    public IntersectionPoint(IntersectionPoint original) : base(original)
    {
      // This check runs only after base(original) has already been called with the same argument.
      if (original == null)
        throw new ArgumentNullException("original");

      RouteId = original.RouteId;
      FromDate = original.FromDate;
      ToDate = original.ToDate;
      FeatureClassName = original.FeatureClassName;
      FeatureId = original.FeatureId;
      IntersectionId = original.IntersectionId;
      IntersectionName = original.IntersectionName;
      Measure = original.Measure;
      // Only the shape goes through a clone helper, because strings and nullable values need no
      // separate copy.
      Shape = original.Shape.Clone<IGeometry>();
    }
  }

}

using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ESRI.Solutions.AdvancedLRS.Core
{
  /// <summary>
  /// The Route.
  /// </summary>
  public class NetworkRoute : BaseGdbObject
  {
    #region Public Methods

    public List<string> RouteColumnValues;

    /// <summary>
    /// True when the list is empty, or when every value in it is null or empty, so a list such as
    /// ["", null] counts as no route id.
    /// </summary>
    public bool IsRouteIdCollectionEmpty()
    {
      return RouteColumnValues.IsEmpty() || RouteColumnValues.All(String.IsNullOrEmpty);
    }

    /// <summary>
    /// The list reference is stored as given, not copied, so later changes the caller makes to it
    /// show up here.
    /// </summary>
    public void SetRouteId(List<string> routeColumnValues)
    {
      RouteColumnValues = routeColumnValues;
    }
    #endregion Public Methods

    #region Properties
    // Internal properties
    public string RouteId { get; set; }
    public string RouteName { get; set; }
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
    public string LineId { get; set; }
    public string LineName { get; set; }
    public int? LineOrder { get; set; }
    public IGeometry Shape { get; set; }
    #endregion Properties

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="NetworkRoute"/> class.
    /// </summary>
    public NetworkRoute()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="NetworkRoute"/> class.
    /// </summary>
    /// <param name="original">The original.</param>
    /// <exception cref="System.ArgumentNullException">original</exception>
    public NetworkRoute(NetworkRoute original)
      : base(original)
    {
      // The base constructor has already run with original by the time this check is made.
      if (original == null)
        throw new ArgumentNullException("original");

      // Handle our internal properties
      RouteId = original.RouteId;
      RouteName = original.RouteName;
      FromDate = original.FromDate;
      ToDate = original.ToDate;
      LineId = original.LineId;
      LineName = original.LineName;
      LineOrder = original.LineOrder;

      // Handle our non gdb properties
      RouteColumnValues = original.RouteColumnValues.Copy();

      // Handle what remains
      Shape = original.Shape.Clone<IGeometry>();
    }
    #endregion Constructors

    /// <summary>
    /// Deep copy: the column value list is copied and the shape is cloned.
    /// </summary>
    public NetworkRoute Clone()
    {
      return new NetworkRoute(this);
    }
  }
}

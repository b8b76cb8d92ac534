using System;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core
{
  /// <summary>
  /// This base class provides the properties common to all LRS Events, including
  ///   the associated Route Id and Route Name column values, the Event Id value,
  ///   the event From and To Dates, Shape, and error/severity status.  
  ///   The Event classes inherit from this class.
  ///   Property args names match corresponding event geodatabase field names.
  /// </summary>
  public abstract class LrsEvent : BaseGdbObject, ILrsEvent
  {
    #region Properties
    /// <summary>
    /// Event Route Id column value
    /// </summary>
    public string RouteId { get; set; }
    /// <summary>
    /// Event Route Name column value
    /// </summary>
    public string RouteName { get; set; }
    /// <summary>
    /// Event Event Id label column value
    /// </summary>
    public string EventId { get; set; }
    /// <summary>
    /// Event From Date
    /// </summary>
    public DateTime? FromDate { get; set; }
    /// <summary>
    /// Event To Date
    /// </summary>
    public DateTime? ToDate { get; set; }
    /// <summary>
    /// Event geometry
    /// </summary>
    public IGeometry Shape { get; set; }
    /// <summary>
    /// Event level error
    /// </summary>
    public string LocError { get; set; }
    #endregion Properties

    #region Constructors
    /// <summary>
    ///  Constructor
    /// </summary>
    public LrsEvent()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LrsEvent"/> class.
    /// </summary>
    /// <param name="original">The original.</param>
    /// <exception cref="System.ArgumentNullException">original</exception>
    public LrsEvent(LrsEvent original)
    {
      // Copying goes through the virtual Init, so a derived override runs here before the derived
      // constructor body has run.
      Init(original);
    }

    /// <summary>
    /// Copies all base and event fields from original; overrides should call this to keep the
    /// shared fields copied.
    /// </summary>
    public virtual void Init(LrsEvent original)
    {
      // Null is rejected before base.Init so no fields are partly copied.
      if (original == null)
        throw new ArgumentNullException("original");

      base.Init(original);

      RouteId = original.RouteId;
      RouteName = original.RouteName;
      EventId = original.EventId;
      FromDate = original.FromDate;
      ToDate = original.ToDate;
      LocError = original.LocError;
      // The geometry is cloned so the copy and the original never share one shape; the other
      // fields are strings or nullable dates and are copied by value.
      Shape = original.Shape.Clone<IGeometry>();
    }
    #endregion Constructors

    #region Public Methods
    /// <summary>
    /// Generates a shape for an event.
    /// </summary>
    /// <param name="routePolyline"></param>
    public abstract void GenerateShape(IPolyline routePolyline);

    #endregion Public Methods
  }

}

using System;

namespace ESRI.Solutions.AdvancedLRS.Core
{
  /// <summary>
  /// A lock with an empty EventFeatureClass locks the route; a lock with a value locks only that
  /// event class on the route.
  /// </summary>
  public class RouteLock : BaseGdbObject
  {
    /// <summary>
    /// The id of the associated <see cref="Network"/>.
    /// </summary>
    public int NetworkId { get; set; }

    /// <summary>
    /// The associated route.
    /// </summary>
    public string RouteId { get; set; }

    // The name of the locking user.
    public string LockUser { get; set; }

    /// <summary>
    /// The name of the versioned workspace the lock was obtained in.
    /// </summary>
    public string LockVersion { get; set; }

    /// <summary>
    /// The lock timestamp.
    /// </summary>
    public DateTime LockDateTime { get; set; }

    /// <summary>
    /// Event Feature Class Name
    /// </summary>
    public string EventFeatureClass { get; set; }
  }
}

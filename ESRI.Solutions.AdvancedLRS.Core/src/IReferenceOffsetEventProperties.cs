using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Location;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Reference-offset event properties are persisted through IPersistStream, so stored streams
    /// depend on this layout.
    /// </summary>
    [Guid("06456BEA-69C3-45C8-831B-0F70B0FAFA01")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IReferenceOffsetEventProperties : IPersistStream, ISupportErrorInfo
    {
        #region Methods
        /// <summary>
        /// Gets whether the event settings are in error.
        /// </summary>
        bool GetSettingError();

        /// <summary>
        /// Queries the route location of the given event row.
        /// </summary>
        /// <param name="eventRow">The event row.</param>
        /// <param name="location">The location to populate.</param>
        /// <returns>The locating error.</returns>
        esriLocatingError QueryLocation(IRow eventRow, IRouteLocation2 location);

        /// <summary>
        /// Empties any cached data.
        /// </summary>
        void EmptyCache();

        /// <summary>
        /// Clone and Equals let a copy of the settings be compared with the original to see whether
        /// they changed.
        /// </summary>
        IReferenceOffsetEventProperties Clone();

        bool Equals(IReferenceOffsetEventProperties other);
        #endregion Methods

        #region Properties
        /// <summary>
        /// LrsId, NetworkId and EventId pick out the registered event; LrsWorkspaceName resolves
        /// the workspace lazily.
        /// </summary>
        Guid LrsId { get; set; }
        int NetworkId { get; set; }
        Guid EventId { get; set; }
        IName LrsWorkspaceName { get; set; }
        esriUnits OffsetMeasureUnit { get; set; }
        /// <summary>
        /// A null date applies no temporal filter.
        /// </summary>
        DateTime? TemporalViewDate { get; set; }
        #endregion Properties
    }
}

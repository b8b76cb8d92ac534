using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Location;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// COM interface with a fixed IID and IUnknown-only dispatch, so methods and the GUID must not
    /// be reordered or changed without breaking binary clients.
    /// </summary>
    [ComVisible(true)]
    [Guid("A00F3EE5-6BB9-11D4-9FE0-00C04F6BDF06")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IREPropertiesImpl
    {
        #region Public Methods And Properties
        /// <summary>
        /// Attaches the fields to the original event fields.
        /// </summary>
        /// <param name="inputFields">The input fields.</param>
        void AttachFields([In] IFields inputFields);

        /// <summary>
        /// Determines whether field is a mandatory field.
        /// </summary>
        /// <param name="fields">The fields.</param>
        /// <param name="field">The field.</param>
        /// <returns>
        /// 	<c>true</c> if [is mandatory field] [the specified fields]; otherwise, <c>false</c>.
        /// </returns>
        bool IsMandatoryField([In] IFields fields, [In] IField field);

        /// <summary>
        /// Needs the name of the to update shape name of the field.
        /// </summary>
        /// <param name="inputRow">The input row.</param>
        /// <returns></returns>
        bool NeedToUpdateShape([In] IRow inputRow);

        /// <summary>
        /// Queries the location.
        /// </summary>
        /// <param name="inputRow">The input row.</param>
        /// <param name="location">The location.</param>
        /// <param name="useOriginalValues">if set to <c>true</c> [use original values].</param>
        /// <param name="locatingError">The locating error.</param>
        void QueryLocation([In] IRow inputRow, IRouteLocation location, [In] bool useOriginalValues, out esriLocatingError locatingError);

        /// <summary>
        /// Gets the location.
        /// </summary>
        /// <param name="inputRow">The input row.</param>
        /// <param name="location">The location.</param>
        /// <param name="locatingError">The locating error.</param>
        void GetLocation([In] IRow inputRow, out IRouteLocation location, out esriLocatingError locatingError);

        /// <summary>
        /// Gets the original location.
        /// </summary>
        /// <param name="inputRow">The input row.</param>
        /// <param name="location">The location.</param>
        /// <param name="locatingError">The locating error.</param>
        void GetOriginalLocation([In] IRow inputRow, out IRouteLocation location, out esriLocatingError locatingError);

        /// <summary>
        /// Sets the location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="inputRow">The input row.</param>
        void SetLocation([In] IRouteLocation location, [In] IRowBuffer inputRow);

        /// <summary>
        /// Constructs the location.
        /// </summary>
        /// <param name="location">The location.</param>
        void ConstructLocation(out IRouteLocation location);

        /// <summary>
        /// Get the event rid field name with table name prepended and necessary strings to allow the use of
        /// the field within queries (e.g. postfix enclosing characters). This method bypasses the normal
        /// accessor methods to avoid the overhead of accessing all of the event properties individually.
        /// </summary>
        /// <param name="pEvtTable">Event table</param>
        /// <param name="pEvtRIDName">Event rid field name</param>
        void GetQuotedEvtRIDFieldName([In] ITable pEvtTable, [MarshalAs(UnmanagedType.BStr)] out string pEvtRIDName);

        /// <summary>
        /// Extract the event attribute filter from the query filter and return a flag indicating whether any 
        /// post processing is needed due to the query filter containing fields outside of the event table.
        /// </summary>
        /// <param name="pInFilter">Query filter</param>
        /// <param name="pEvtTable">Event table</param>
        /// <param name="pEvtWhereClause">Event portion of the where clause</param>
        /// <param name="pPostProcessQuery">Post process query</param>
        /// <param name="pEvtFields">Event fields</param>
        void ExtractEventWhereClause([In] IQueryFilter pInFilter, [In] ITable pEvtTable, [MarshalAs(UnmanagedType.BStr)] out string pEvtWhereClause, out bool pPostProcessQuery, out bool pEvtFields);

        /// <summary>
        /// Extract the event subfields from the query filter as well as a flag indicating the presence of virtual fields in
        /// the sub fields list.
        /// </summary>
        /// <param name="pInFilter">Query filter</param>
        /// <param name="oidFieldName">OID field name</param>
        /// <param name="shapeFieldName">Shape field name</param>
        /// <param name="pEvtTable">Event table</param>
        /// <param name="pVirtualFields">Virtual fields</param>
        /// <param name="pEventSubFields">Event sub fields</param>
        void ExtractEventSubFields([In] IQueryFilter pInFilter, [In, MarshalAs(UnmanagedType.BStr)] string oidFieldName, [In, MarshalAs(UnmanagedType.BStr)] string shapeFieldName, [In] ITable pEvtTable, out bool pVirtualFields, [MarshalAs(UnmanagedType.BStr)] out string pEventSubFields);

        /// <summary>
        /// Add location fields to the query filter.
        /// </summary>
        /// <param name="pEvtFilter">Query filter</param>
        void AddLocationFields([In] IQueryFilter pEvtFilter);

        /// <summary>
        /// Retrieves the expand value from the event table.
        /// </summary>
        double GetExpandValue([In] ITable eventTable);

        /// <summary>
        /// Gets the index of the RID.
        /// </summary>
        /// <value>The index of the RID.</value>
        int RIDIndex { get; }

        /// <summary>
        /// Gets if the RID Field is a String or not.
        /// </summary>
        /// <value><c>true</c> if RID Field is a string; otherwise, <c>false</c>.</value>
        bool RIDIsString { get; }

        /// <summary>
        /// Gets the index of the from measure.
        /// </summary>
        /// <value>The index of the from measure.</value>
        int FromMeasureIndex { get; }

        /// <summary>
        /// Gets the index of the to measure.
        /// </summary>
        /// <value>The index of the to measure.</value>
        int ToMeasureIndex { get; }

        /// <summary>
        /// Gets the index of the lateral offset.
        /// </summary>
        /// <value>The index of the lateral offset.</value>
        int LateralOffsetIndex { get; }

        /// <summary>
        /// Removes the location fields.
        /// </summary>
        /// <param name="fields">The fields.</param>
        void RemoveLocationFields([In] IFields fields);
        #endregion

        #region Properties
        /// <summary>
        /// Gets the type of the geometry.
        /// </summary>
        /// <value>The type of the geometry.</value>
        esriGeometryType GeometryType { get; }
        #endregion
    }
}

/*
 * Groups integer field positions and boolean type flags into plain data holders: an abstract base
 * holds the route, error and date members, and each of four derived classes adds the members for
 * one layout.
 */
namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// With no constructor, every int starts at 0 and every bool at false until a caller assigns
    /// it.
    /// </summary>
    abstract class FieldIndices
    {
        public int RouteIdFieldIndex;
        public int LocErrorFieldIndex;
        public int FromDateFieldIndex;
        public int ToDateFieldIndex;

        public bool IsRouteIdStringFieldType;
        public bool IsFromDateFieldNullable;
        public bool IsToDateFieldNullable;
    }

    class FieldIndices_NoOffset : FieldIndices
    {
        public int FromMeasureFieldIndex;
        public int ToMeasureFieldIndex;
    }

    class FieldIndices_GPSOffset : FieldIndices
    {
        public int XFieldIndex;
        public int YFieldIndex;
        public int OffsetFieldIndex;
    }

    class FieldIndices_OffsetFromEvent : FieldIndices
    {
        public int ParentIdFieldIndex;
        public int ParentMeasureFieldIndex;
        public bool IsParentIdFieldStringFieldType;
        public int FromOffsetFieldIndex;
        public int ToOffsetFieldIndex;
        public int FromIdFieldIndex;
        public int ToIdFieldIndex;
        public int LengthFieldIndex;
    }

    /// <summary>
    /// Pairs a single id with a single offset, rather than from/to pairs.
    /// </summary>
    class FieldIndices_OffsetFromPointFC : FieldIndices
    {
        public int ParentIdFieldIndex;
        public bool IsParentIdFieldStringFieldType;
        public int IdFieldIndex;
        public int OffsetFieldIndex;
    }
}

/*
 * Holds the names of one intersecting feature class, its id and description fields and a name
 * separator, stored as XML attributes, with a member-by-member copy and a comparison that only
 * tests whether two entries match.
 */
using System;
using ESRI.ArcGIS.Geodatabase;
using System.Xml.Serialization;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core
{
  /// <summary>
  /// Container class for intersection feature class properties.
  /// </summary>
  public class IntersectingFeatureClassProperties : ICloneable, IComparable<IntersectingFeatureClassProperties>
  {
    #region Properties
    [XmlAttribute("FeatureClassName")]
    public string FeatureClassName { get; set; }
    [XmlAttribute("IdFieldName")]
    public string IdFieldName { get; set; }
    [XmlAttribute("DescriptionFieldName")]
    public string DescriptionFieldName { get; set; }
    [XmlAttribute("NameSeparator")]
    public string NameSeparator { get; set; }
    #endregion Properties

    #region ICloneable Members
    /// <summary>
    /// Create a copy
    /// </summary>
    /// <returns></returns>
    public object Clone()
    {
      // All four members are strings, so assigning them gives the copy no state that a later
      // change to the source can alter.
      return new IntersectingFeatureClassProperties
      {
        FeatureClassName = FeatureClassName,
        IdFieldName = IdFieldName,
        DescriptionFieldName = DescriptionFieldName,
        NameSeparator = NameSeparator
      };
    }

    #endregion ICloneable Members

    #region IComparable<IntersectingFeatureClassProperties> Members

    public int CompareTo(IntersectingFeatureClassProperties other)
    {
      // The result is 0 only when all four properties match through IsEqual with
      // OrdinalIgnoreCase, and -1 otherwise, so it gives no ordering. For example, "Roads" against
      // "ROADS" with the other fields equal gives 0, while any one differing field gives -1 in
      // either direction.
      return FeatureClassName.IsEqual(other.FeatureClassName, StringComparison.OrdinalIgnoreCase) &&
        IdFieldName.IsEqual(other.IdFieldName, StringComparison.OrdinalIgnoreCase) &&
        DescriptionFieldName.IsEqual(other.DescriptionFieldName, StringComparison.OrdinalIgnoreCase) &&
        NameSeparator.IsEqual(other.NameSeparator, StringComparison.OrdinalIgnoreCase) ? 0 : -1;
    }

    #endregion IComparable<IntersectingFeatureClassProperties> Members
  }

}

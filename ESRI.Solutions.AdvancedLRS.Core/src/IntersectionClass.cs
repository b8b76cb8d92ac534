using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core
{
  /// <summary>
  /// The Intersection Class.
  /// </summary>
  public class IntersectionClass : ICloneable
  {
    #region Properties
    /// <summary>
    /// XmlAttribute names are the stored schema; renaming one changes the XML and stops older saved
    /// settings from reading back.
    /// </summary>
    [XmlAttribute("IntersectionClassId")]
    public Guid IntersectionClassId { get; set; }
    [XmlAttribute("Name")]
    public string Name { get; set; }
    [XmlAttribute("IntersectionIdFieldName")]
    public string IntersectionIdFieldName { get; set; }
    [XmlAttribute("IntersectionNameFieldName")]
    public string IntersectionNameFieldName { get; set; }
    [XmlAttribute("FeatureIdFieldName")]
    public string FeatureIdFieldName { get; set; }
    [XmlAttribute("RouteIdFieldName")]
    public string RouteIdFieldName { get; set; }
    [XmlAttribute("MeasureFieldName")]
    public string MeasureFieldName { get; set; }
    [XmlAttribute("IntersectingFeatureClassNameFieldName")]
    public string IntersectingFeatureClassNameFieldName { get; set; }
    [XmlAttribute("ParentNetworkDescriptionFieldName")]
    public string ParentNetworkDescriptionFieldName { get; set; }
    // this is actually local name: is missing user prefix
    [XmlAttribute("FeatureClassName")]
    public string FeatureClassName { get; set; }
    /// <summary>
    /// Serialized as repeated child elements rather than an attribute, because a list cannot be an
    /// attribute.
    /// </summary>
    [XmlElement("IntersectingFeatureClasses")]
    public List<IntersectingFeatureClassProperties> IntersectingFeatureClassNames { get; set; }
    [XmlAttribute("FromDateFieldName")]
    public string FromDateFieldName { get; set; }
    [XmlAttribute("ToDateFieldName")]
    public string ToDateFieldName { get; set; }
    [XmlAttribute("TimeZoneOffset")]
    public float TimeZoneOffset { get; set; }
    [XmlAttribute("TimeZoneId")]
    public string TimeZoneId { get; set; }
    [XmlAttribute("ClusterTolerance")]
    public int ClusterTolerance { get; set; }
    /// <summary>
    /// This property has no XmlAttribute, so XmlSerializer writes it as a child element named after
    /// the property.
    /// </summary>
    public int ClusterToleranceUnitsOfMeasure { get; set; }
    #endregion Properties

    #region Public Methods

    /// <summary>
    /// Gets the intersection ivent feature class.
    /// </summary>
    /// <param name="featureWorkspace">The feature workspace.</param>
    /// <param name="userSchemaPrefix">User schema prefix.  User must pass prefix with dot separator.</param>
    /// <returns>
    /// If intersection feature class exists, returns <see cref="IFeatureClass"/>
    /// </returns>
    public IFeatureClass GetIntersectionFeatureClass(IFeatureWorkspace featureWorkspace, string userSchemaPrefix)
    {
      if (featureWorkspace == null)
        return null;

      // The stored name is a local name without the user prefix, so the prefix, including its
      // trailing dot, is put in front of it here.
      return featureWorkspace.OpenFeatureClass(userSchemaPrefix + FeatureClassName.GetLocalTableName(true));
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="IntersectionClass"/> class.
    /// </summary>
    public IntersectionClass()
    {
      // Each new instance gets a fresh Guid; a deserialized instance has this value replaced by
      // the stored attribute.
      IntersectionClassId = Guid.NewGuid();
      // The defaults come from the machine running the code and are overwritten when stored values
      // are read back.
      TimeZoneOffset = TimeZoneHelper.GetTimeZoneOffset(TimeZoneInfo.Local);
      TimeZoneId = TimeZoneInfo.Local.Id;
      ClusterTolerance = 0; // no clustering by default
      ClusterToleranceUnitsOfMeasure = (int) esriUnits.esriFeet;
      IntersectingFeatureClassNames = new List<IntersectingFeatureClassProperties>();
    }

    /// <summary>
    /// Gets the intersection class.
    /// </summary>
    /// <param name="featureWorkspace">The feature workspace.</param>
    /// <param name="lrsId">The LRS internal identifier.</param>
    /// <param name="networkId">The network internal identifier.</param>
    /// <param name="intersectionClassId">The intersection class internal identifier.</param>
    /// <param name="userSchemaPrefix"></param>
    /// <returns>If found, returns an instance of <see cref="IntersectionClass"/>; otherwise, returns <c>null</c>.</returns>
    public static IntersectionClass GetIntersectionClass(IFeatureWorkspace featureWorkspace, Guid lrsId, int networkId, Guid intersectionClassId, ref string userSchemaPrefix)
    {
      // An empty Guid means no identifier was given, so the lookup is skipped and null is
      // returned.
      if (featureWorkspace == null || lrsId == Guid.Empty || intersectionClassId == Guid.Empty)
        return null;

      Lrs lrs = LrsRepository.GetSingleByObjectId(featureWorkspace, lrsId);
      if (lrs != null && lrs.Networks != null)
      {
        int networkIndex = lrs.Networks.FindIndex(obj => obj.NetworkId == networkId);
        // A missing network or intersection class both give null, as does a missing LRS.
        if (networkIndex > -1)
        {
          Network network = lrs.Networks[networkIndex];
          int intersectionIndex = network.IntersectionClasses.FindIndex(obj => obj.IntersectionClassId == intersectionClassId);
          if (intersectionIndex > -1)
          {
            // userSchemaPrefix is written only on success; on every null return the caller's value
            // is left unchanged.
            userSchemaPrefix = lrs.UserSchemaPrefix;
            // The instance returned is the one held in the loaded network's list, not a copy.
            return network.IntersectionClasses[intersectionIndex];
          }
        }
      }

      return null;
    }

    #region ICloneable Members
    object ICloneable.Clone()
    {
      return Clone();
    }
    #endregion // ICloneable Members

    /// <summary>
    /// Deep copies this instance.
    /// </summary>
    /// <returns></returns>
    public IntersectionClass Clone()
    {
      // MemberwiseClone copies strings, numbers and the Guid; only the list needs a deep copy, so
      // the clone keeps the same IntersectionClassId.
      var clone = (IntersectionClass)MemberwiseClone();
      // When the list is null, the clone's list is null as well.
      if (IntersectingFeatureClassNames != null)
      {
        clone.IntersectingFeatureClassNames = new List<IntersectingFeatureClassProperties>();
        IntersectingFeatureClassNames.ForEach(obj => clone.IntersectingFeatureClassNames.Add(obj.Clone() as IntersectingFeatureClassProperties));
      }

      return clone;
    }
    #endregion Public Methods
  }

}

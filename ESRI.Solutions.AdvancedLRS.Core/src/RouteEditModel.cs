/*
 * Serializes a route edit activity with a schema version, filling in the latest version when none
 * is set and reading it back as an integer.
 */
using System.Xml.Serialization;

namespace ESRI.Solutions.AdvancedLRS.Core
{
  public class RouteEditModel
  {
    internal const string LatestSchemaVersion = "2";

    [XmlElement]
    public RouteEditActivityInfo RouteEditActivity { get; set; }

    [XmlAttribute]
    public string SchemaVersion { get; set; }

    internal void PopulateSchemaVersion()
    {
      if (string.IsNullOrEmpty(SchemaVersion))
      {
        SchemaVersion = LatestSchemaVersion;
      }
    }

    internal int GetSchemaVersion()
    {
      int result;
      // A missing or non-numeric version counts as 1: null or "abc" gives 1, and "2" gives 2.
      if (!int.TryParse(SchemaVersion, out result))
      {
        result = 1;
      }
      return result;
    }
  }

}

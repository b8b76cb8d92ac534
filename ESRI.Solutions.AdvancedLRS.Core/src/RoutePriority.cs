/*
 * Maps the route priority operator and order type enums to and from resource strings, and defines
 * a rule, stored as XML attributes, that names a table, a field, an operator and an order type.
 */
using System.Xml.Serialization;

namespace ESRI.Solutions.AdvancedLRS.Core
{
  public static class RoutePriorityEnumsExtensionMethods
  {
    public static string GetStringValue(this RoutePriorityRelationalOperator value)
    {
      if (value == RoutePriorityRelationalOperator.Greater)
        return Properties.Resources.Greater;
      if (value == RoutePriorityRelationalOperator.Lesser)
        return Properties.Resources.Lesser;
      // Any operator other than Greater or Lesser maps to null.
      return null;
    }

    public static RoutePriorityRelationalOperator GetRoutePriorityRelationalOperator(this string value)
    {
      // The match uses == against the resource text, so it is ordinal and case-sensitive. Any
      // other string, including null, falls back to Greater.
      if (value == Properties.Resources.Greater)
        return RoutePriorityRelationalOperator.Greater;
      if (value == Properties.Resources.Lesser)
        return RoutePriorityRelationalOperator.Lesser;

      return RoutePriorityRelationalOperator.Greater; // Default
    }

    public static string GetStringValue(this RoutePriorityOrderType value)
    {
      if (value == RoutePriorityOrderType.Alphanumeric)
        return Properties.Resources.Alphanumeric;
      if (value == RoutePriorityOrderType.Numeric)
        return Properties.Resources.Numeric;
      // Any order type other than Alphanumeric or Numeric maps to null.
      return null;
    }

    public static RoutePriorityOrderType GetRoutePriorityOrderType(this string value)
    {
      if (value == Properties.Resources.Alphanumeric)
        return RoutePriorityOrderType.Alphanumeric;
      if (value == Properties.Resources.Numeric)
        return RoutePriorityOrderType.Numeric;

      // An unmatched or null string gives Alphanumeric. Turning an unhandled enum value into null
      // and back therefore yields Alphanumeric.
      return RoutePriorityOrderType.Alphanumeric; // Default
    }
  }

  public class RoutePriorityRule
  {
    #region Properties
    /// <summary>
    /// XmlSerializer writes these enum attributes by member name, not by the resource text above.
    /// </summary>
    [XmlAttribute]
    public RoutePriorityRelationalOperator RelationalOperator { get; set; }

    [XmlAttribute]
    public RoutePriorityOrderType OrderType { get; set; }

    [XmlAttribute]
    public string TableName { get; set; }

    [XmlAttribute]
    public string FieldName { get; set; }
    #endregion Properties
  }

}

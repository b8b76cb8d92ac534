namespace ESRI.Solutions.RoadsAndHighways.Core.Helpers
{
  /// <summary>LRS sql operator enum
  /// </summary>
  public enum SqlOperator
  {
    /// <summary>the equalTo operator
    /// </summary>
    EqualsTo = 0,
    /// <summary>the greaterThan operator
    /// </summary>
    GreaterThan,
    /// <summary>the equalTo or greaterThan operator
    /// </summary>
    EqualToOrGreaterThan,
    /// <summary>the lessThan operator
    /// </summary>
    LessThan,
    /// <summary>the equalTo or lessThan operator
    /// </summary>
    EqualToOrLessThan,
    /// <summary>another name of the equalTo operator
    /// </summary>
    EqualTo = EqualsTo
  }
}

/*
 * Holds a pair of an untyped value and its string name.
 */
namespace ESRI.Solutions.AdvancedLRS.Core
{
    public class CodedValue
    {
        public object Value { get; set; }
        public string Name { get; set; }
    }
}

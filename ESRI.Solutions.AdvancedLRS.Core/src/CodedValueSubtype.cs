/*
 * Holds an integer code paired with its string value.
 */
namespace ESRI.Solutions.AdvancedLRS.Core
{
    public class CodedValueSubtype
    {
        public int Code { get; set; }
        public string Value { get; set; }
    }
}

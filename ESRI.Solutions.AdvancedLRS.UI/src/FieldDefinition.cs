/*
 * Holds a label, a list of mapping field names, a description, a mapped field name and a default
 * value as public fields; the empty constructor leaves them all null.
 */
using System.Collections.Generic;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    internal class FieldDefinition
    {
        public string   FieldLabel;
        public List<string> MappingFields;
        public string   Description;
        public string   MappedField;
        public string   DefaultValue;

        public FieldDefinition()
        {
            ;
        }
    }
}

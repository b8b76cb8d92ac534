/*
 * Pairs a layer id with a list of that layer's field names.
 */
using System.Collections.Generic;

namespace ESRI.Solutions.Transportation.DataValidation.UI.TempUtils
{
    internal class AttributeSetLayerFields
    {
        public int LayerId { get; set; }
        public List<string> Fields { get; set; }

    }
}

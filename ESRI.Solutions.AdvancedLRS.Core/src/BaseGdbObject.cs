/*
 * Base for geodatabase records: it holds an object ID, which defaults to -1, and a row of field
 * values. Subclasses copy both from another instance through Init. Init gives the copy its own
 * Values array of the same length, but the elements in it are the same objects as the source's.
 */
using System.Xml.Serialization;
using ESRI.ArcGIS.Geometry;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    public abstract class BaseGdbObject
    {
        protected BaseGdbObject()
        {
            ObjectId = -1;
        }

        protected BaseGdbObject(BaseGdbObject original)
        {
            Init(original);
        }

        protected void Init(BaseGdbObject original)
        {
            // A null source only resets ObjectId to -1 and leaves Values as it was, so the copy
            // constructor does not throw here.
            if (original == null)
            {
                ObjectId = -1;
                return;
            }
            ObjectId = original.ObjectId;
            if (original.Values != null)
            {
                Values = new object[original.Values.Length];
                for (int i = 0; i < original.Values.Length; i++)
                {
                    Values[i] = original.Values[i];
                }
            }
        }

        [XmlIgnore]
        public int ObjectId { get; set; }

        [XmlIgnore]
        public object[] Values { get; set; }
    }
}

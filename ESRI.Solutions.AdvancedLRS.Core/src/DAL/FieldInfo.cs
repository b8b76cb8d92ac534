/*
 * Describes one table column by name and, once resolved against an IFields collection, by index,
 * type and nullability. The two static helpers turn a set of descriptors into comma-separated
 * lists of missing or present column names.
 */
using System.Text;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
    public class FieldInfo
    {
        public FieldInfo()
        { }

        public FieldInfo(string name, IFields fields = null)
        {
            Name = name;
            if (fields != null)
                SetFieldInfo(fields);
        }

        #region public fields

        public string Name;
        public bool IsNullable;
        /// <summary>
        /// -1 means not yet resolved or not found, which is the value both static helpers test.
        /// </summary>
        public int Index = -1;
        public esriFieldType Type = esriFieldType.esriFieldTypeString;

        #endregion

        public void SetFieldInfo(IFields fields)
        {
            if (string.IsNullOrEmpty(Name))
                return;
            Index = fields.FindField(Name);
            // FindField gives -1 for an absent column; IsNullable and Type then keep their earlier
            // values.
            if (Index <= -1) 
                return;
            var field = fields.Field[Index];
            IsNullable = field.IsNullable;
            Type = field.Type;
        }

        /// <summary>
        /// For descriptors A (found) and B and C (both -1), the result is "B,C" once the trailing
        /// comma is cut off. Returns null, not an empty string, when nothing is missing.
        /// </summary>
        public static string GetMissingFields(params FieldInfo[] fieldInfos)
        {
            var sb = new StringBuilder();
            foreach (var fieldInfo in fieldInfos)
            {
                if (fieldInfo.Index == -1)
                    sb.Append(fieldInfo.Name).Append(",");
            }
            if (sb.Length > 0)
                return sb.ToString(0, sb.Length - 1);
            return null;
        }
        /// <summary>
        /// Unlike GetMissingFields, returns an empty string when no column is present.
        /// </summary>
        public static string GetPresentFields(params FieldInfo[] fieldInfos)
        {
            var sb = new StringBuilder();
            foreach (var fieldInfo in fieldInfos)
            {
                if (fieldInfo.Index > -1)
                    sb.Append(fieldInfo.Name).Append(",");
            }
            if (sb.Length > 0)
                return sb.ToString(0, sb.Length - 1);
            return "";

        }

    }

}

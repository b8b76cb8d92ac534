// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ESRI.ArcGIS.esriSystem
{
    /// <summary>A JSON object: its members in the order they were added, written out as compact JSON.</summary>
    public class JSONObjectClass : IJSONObject
    {
        private readonly List<KeyValuePair<string, object>> _members = new List<KeyValuePair<string, object>>();

        public void AddString(string name, string value) { Add(name, value); }
        public void AddDouble(string name, double value) { Add(name, value); }

        /// <summary>The value is rounded to the given number of decimals.</summary>
        public void AddDoubleEx(string name, double value, int precision)
        {
            Add(name, double.IsNaN(value) || double.IsInfinity(value) ? value : Math.Round(value, Math.Max(0, Math.Min(15, precision))));
        }

        public void AddLong(string name, int value) { Add(name, value); }
        public void AddBoolean(string name, bool value) { Add(name, value); }

        /// <summary>Dates are written as milliseconds since 1970-01-01 (UTC), as the host writes them.</summary>
        public void AddDate(string name, DateTime value) { Add(name, value); }

        public void AddNull(string name) { Add(name, null); }
        public void AddJSONObject(string name, IJSONObject value) { Add(name, value); }
        public void AddJSONArray(string name, IJSONArray value) { Add(name, value); }

        private void Add(string name, object value)
        {
            _members.Add(new KeyValuePair<string, object>(name, value));
        }

        public string ToJSONString(IPropertySet props)
        {
            StringBuilder text = new StringBuilder("{");
            for (int i = 0; i < _members.Count; i++)
            {
                if (i > 0)
                    text.Append(',');
                WriteString(text, _members[i].Key);
                text.Append(':');
                WriteValue(text, _members[i].Value);
            }
            return text.Append('}').ToString();
        }

        internal static void WriteValue(StringBuilder text, object value)
        {
            if (value == null)
                text.Append("null");
            else if (value is string s)
                WriteString(text, s);
            else if (value is bool b)
                text.Append(b ? "true" : "false");
            else if (value is double d)
                text.Append(double.IsNaN(d) || double.IsInfinity(d) ? "null" : d.ToString("R", CultureInfo.InvariantCulture));
            else if (value is int n)
                text.Append(n.ToString(CultureInfo.InvariantCulture));
            else if (value is DateTime t)
                text.Append(((long)(t.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds).ToString(CultureInfo.InvariantCulture));
            else if (value is IJSONObject o)
                text.Append(o.ToJSONString(null));
            else if (value is IJSONArray a)
                text.Append(a.ToJSONString(null));
            else
                WriteString(text, Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        internal static void WriteString(StringBuilder text, string value)
        {
            text.Append('"');
            foreach (char c in value)
            {
                switch (c)
                {
                    case '"': text.Append("\\\""); break;
                    case '\\': text.Append("\\\\"); break;
                    case '\n': text.Append("\\n"); break;
                    case '\r': text.Append("\\r"); break;
                    case '\t': text.Append("\\t"); break;
                    default:
                        if (c < ' ')
                            text.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            text.Append(c);
                        break;
                }
            }
            text.Append('"');
        }
    }
}

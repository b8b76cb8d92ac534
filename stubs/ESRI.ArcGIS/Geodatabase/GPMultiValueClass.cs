// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;
using System.Linq;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>
    /// A list of values of one member type; its text is the members' texts joined with ";"
    /// (members whose text holds a space or a ";" are quoted).
    /// </summary>
    public class GPMultiValueClass : GPValueBase, IGPMultiValue
    {
        private readonly List<IGPValue> _values = new List<IGPValue>();

        public IGPDataType MemberDataType { get; set; }

        public override IGPDataType DataType
        {
            get { return new GPMultiValueTypeClass { MemberDataType = MemberDataType }; }
        }

        public int Count
        {
            get { return _values.Count; }
        }

        public IGPValue get_Value(int index)
        {
            return _values[index];
        }

        public void AddValue(IGPValue value)
        {
            _values.Add(value);
        }

        public void Clear()
        {
            _values.Clear();
        }

        public override bool IsEmpty()
        {
            return _values.Count == 0;
        }

        public override string GetAsText()
        {
            return string.Join(";", _values.Select(v => Quote(v.GetAsText())));
        }

        public override void Empty()
        {
            _values.Clear();
            base.Empty();
        }

        protected override bool Parse(string text)
        {
            _values.Clear();
            foreach (var part in text.Split(';'))
            {
                var member = part.Trim().Trim('\'');
                if (member.Length == 0) continue;
                IGPValue value = MemberDataType != null ? MemberDataType.CreateValue(member) : null;
                if (value == null)
                {
                    var s = new GPStringClass();
                    s.Value = member;
                    value = s;
                }
                _values.Add(value);
            }
            return true;
        }

        private static string Quote(string text)
        {
            return text != null && (text.Contains(" ") || text.Contains(";")) ? "'" + text + "'" : text;
        }
    }
}

// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>
    /// A where clause, the fields to fetch ("*" for all) and an optional prefix (DISTINCT) and
    /// postfix (ORDER BY ...) clause. The parts both create it as new QueryFilter() and assign
    /// new QueryFilterClass() to it, so QueryFilterClass derives from it.
    /// </summary>
    public class QueryFilter : IQueryFilter, IQueryFilterDefinition2, IClone
    {
        private readonly Dictionary<string, ISpatialReference> _outputSpatialReferences = new Dictionary<string, ISpatialReference>();
        private string _subFields = "*";

        public string WhereClause { get; set; } = string.Empty;

        public string SubFields
        {
            get { return _subFields; }
            set { _subFields = string.IsNullOrEmpty(value) ? "*" : value; }
        }

        /// <summary>Adds a field to fetch; the first one added replaces "*".</summary>
        public void AddField(string subField)
        {
            if (string.IsNullOrEmpty(subField))
                return;
            if (_subFields == "*")
            {
                _subFields = subField;
                return;
            }
            if (_subFields.Split(',').Any(f => string.Equals(f.Trim(), subField, System.StringComparison.OrdinalIgnoreCase)))
                return;
            _subFields += "," + subField;
        }

        public string PostfixClause { get; set; } = string.Empty;
        public string PrefixClause { get; set; } = string.Empty;

        public ISpatialReference get_OutputSpatialReference(string FieldName)
        {
            ISpatialReference sr;
            return _outputSpatialReferences.TryGetValue(FieldName ?? string.Empty, out sr) ? sr : null;
        }

        public void set_OutputSpatialReference(string FieldName, ISpatialReference OutputSpatialReference)
        {
            _outputSpatialReferences[FieldName ?? string.Empty] = OutputSpatialReference;
        }

        /// <summary>Takes the state of a copy of the source.</summary>
        public void Assign(IClone src)
        {
            CloneAssign.Copy(src, this);
        }

        public virtual IClone Clone()
        {
            QueryFilter copy = (QueryFilter)System.Activator.CreateInstance(GetType());
            CopyTo(copy);
            return copy;
        }

        protected void CopyTo(QueryFilter copy)
        {
            copy.WhereClause = WhereClause;
            copy._subFields = _subFields;
            copy.PostfixClause = PostfixClause;
            copy.PrefixClause = PrefixClause;
            foreach (KeyValuePair<string, ISpatialReference> pair in _outputSpatialReferences)
                copy._outputSpatialReferences[pair.Key] = pair.Value;
        }
    }
}

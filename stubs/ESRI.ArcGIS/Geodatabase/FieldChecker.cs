// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>
    /// Checks and repairs field and table names for a workspace: letters, digits and underscores
    /// only, starting with a letter, not an SQL reserved word, at most 64 characters, field names
    /// unique. The parts create it both as new FieldChecker() and new FieldCheckerClass(), so
    /// FieldCheckerClass derives from it.
    /// </summary>
    public class FieldChecker : IFieldChecker
    {
        private const int MaxNameLength = 64;

        private static readonly HashSet<string> ReservedWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ADD", "ALL", "ALTER", "AND", "ANY", "AS", "ASC", "BETWEEN", "BY", "COLUMN", "CREATE", "DATE", "DELETE",
            "DESC", "DISTINCT", "DROP", "EXISTS", "FOR", "FROM", "GROUP", "HAVING", "IN", "INDEX", "INSERT", "INTO",
            "IS", "JOIN", "LIKE", "NOT", "NULL", "OR", "ORDER", "SELECT", "SET", "TABLE", "TO", "UNION", "UPDATE",
            "VALUES", "WHERE"
        };

        /// <summary>
        /// This stub never reads ValidateWorkspace or InputWorkspace, so Validate and
        /// ValidateTableName apply the same fixed reserved-word list and 64-character limit to
        /// every workspace; in ArcGIS the checker takes its name rules, such as the reserved words
        /// and the allowed length, from the workspace set as ValidateWorkspace, so results for a
        /// given workspace can differ from this stub's.
        /// </summary>
        public IWorkspace ValidateWorkspace { get; set; }
        public IWorkspace InputWorkspace { get; set; }

        public void Validate(IFields Fields, out IEnumFieldError Error, out IFields FixedFields)
        {
            List<IFieldError> errors = new List<IFieldError>();
            Fields fixedFields = new Fields();
            HashSet<string> used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < Fields.FieldCount; i++)
            {
                IField field = Fields.get_Field(i);
                IField copy = field is IClone clone ? (IField)clone.Clone() : field;
                esriFieldNameErrorType error = esriFieldNameErrorType.esriNoFieldError;
                string name = Repair(field.Name, "F", ref error);
                string unique = name;
                for (int n = 1; used.Contains(unique); n++)
                {
                    unique = name + "_" + n;
                    error |= esriFieldNameErrorType.esriDuplicatedFieldName;
                }
                used.Add(unique);
                if (error != esriFieldNameErrorType.esriNoFieldError)
                {
                    errors.Add(new FieldNameError(error, i));
                    if (copy is IFieldEdit edit)
                        edit.Name_2 = unique;
                }
                fixedFields.AddField(copy);
            }
            Error = errors.Count == 0 ? null : new FieldErrors(errors);
            FixedFields = fixedFields;
        }

        /// <summary>0 when the name is valid, else the esriTableNameErrorType flags of what was repaired.</summary>
        public int ValidateTableName(string TableName, out string FixedName)
        {
            esriFieldNameErrorType error = esriFieldNameErrorType.esriNoFieldError;
            string name = TableName ?? string.Empty;
            int shortStart = name.LastIndexOf('.') + 1;
            string prefix = name.Substring(0, shortStart);
            FixedName = prefix + Repair(name.Substring(shortStart), "T", ref error);
            esriTableNameErrorType result = esriTableNameErrorType.esriNoTableNameError;
            if ((error & esriFieldNameErrorType.esriSQLReservedWord) != 0)
                result |= esriTableNameErrorType.esriSQLReservedWord;
            if ((error & esriFieldNameErrorType.esriInvalidCharacter) != 0)
                result |= char.IsDigit(name.Substring(shortStart).FirstOrDefault()) ? esriTableNameErrorType.esriInvalidStartingCharacter : esriTableNameErrorType.esriInvalidCharacter;
            if ((error & esriFieldNameErrorType.esriInvalidFieldNameLength) != 0)
                result |= esriTableNameErrorType.esriInvalidTableNameLength;
            return (int)result;
        }

        private static string Repair(string name, string startLetter, ref esriFieldNameErrorType error)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in name ?? string.Empty)
            {
                if (char.IsLetterOrDigit(c) || c == '_')
                    sb.Append(c);
                else
                {
                    sb.Append('_');
                    error |= esriFieldNameErrorType.esriInvalidCharacter;
                }
            }
            if (sb.Length == 0 || !char.IsLetter(sb[0]))
            {
                sb.Insert(0, startLetter);
                error |= esriFieldNameErrorType.esriInvalidCharacter;
            }
            string result = sb.ToString();
            if (ReservedWords.Contains(result))
            {
                result += "_";
                error |= esriFieldNameErrorType.esriSQLReservedWord;
            }
            if (result.Length > MaxNameLength)
            {
                result = result.Substring(0, MaxNameLength);
                error |= esriFieldNameErrorType.esriInvalidFieldNameLength;
            }
            return result;
        }

        private class FieldNameError : IFieldError
        {
            public FieldNameError(esriFieldNameErrorType error, int index)
            {
                FieldError = error;
                FieldIndex = index;
            }

            public esriFieldNameErrorType FieldError { get; private set; }
            public int FieldIndex { get; private set; }
        }

        private class FieldErrors : IEnumFieldError
        {
            private readonly List<IFieldError> _errors;
            private int _next;

            public FieldErrors(List<IFieldError> errors)
            {
                _errors = errors;
            }

            public IFieldError Next()
            {
                return _next < _errors.Count ? _errors[_next++] : null;
            }

            public void Reset()
            {
                _next = 0;
            }
        }
    }
}

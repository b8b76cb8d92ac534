using System;
using System.Text;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Handles temporal data reference retrieved from .NET or VBA.
    /// </summary>
    public class TemporalViewDateImplementation
    {
        #region Constructors.
        /// <summary>
        /// Constructor supplies field names and initial temporal view date.
        /// </summary>
        /// <param name="fromDateFieldName">From date field name.</param>
        /// <param name="toDateFieldName">To date field name.</param>
        /// <param name="temporalViewDate">Initial temporal view date.</param>
        /// <param name="dbmsType">DBMS type.</param>
        public TemporalViewDateImplementation(string fromDateFieldName, string toDateFieldName, DateTime? temporalViewDate, DBMSType dbmsType)
        {
            if (string.IsNullOrEmpty(fromDateFieldName))
                throw new ArgumentNullException("fromDateFieldName");

            if (string.IsNullOrEmpty(toDateFieldName))
                throw new ArgumentNullException("toDateFieldName");

            _fromDateFieldName = fromDateFieldName;
            _toDateFieldName = toDateFieldName;
            _temporalViewDate = temporalViewDate;
            _dbmsType = dbmsType;
        }

        /// <summary>
        /// Constructor supplies field names and initial temporal view date.
        /// </summary>
        /// <param name="fromDateFieldName">From date field name.</param>
        /// <param name="toDateFieldName">To date field name.</param>
        /// <param name="temporalViewDate">Initial temporal view date.</param>
        /// <param name="workspace">Workspace.</param>
        public TemporalViewDateImplementation(string fromDateFieldName, string toDateFieldName, DateTime? temporalViewDate, IWorkspace workspace)
        {
            if (string.IsNullOrEmpty(fromDateFieldName))
                throw new ArgumentNullException("fromDateFieldName");

            if (string.IsNullOrEmpty(toDateFieldName))
                throw new ArgumentNullException("toDateFieldName");

            if (workspace == null)
                throw new ArgumentNullException("workspace");

            _fromDateFieldName = fromDateFieldName;
            _toDateFieldName = toDateFieldName;
            _temporalViewDate = temporalViewDate;
            // The DBMS type controls how date literals are formatted in the clauses.
            _dbmsType = workspace.GetDBMSType();
        }
        #endregion Constructors.

        #region Public methods
        /// <summary>
        /// Gets the temporal view date.
        /// </summary>
        /// <returns>Temporal view date.</returns>
        public DateTime GetTemporalViewDate()
        {
            // With no view date set, each call reads the clock again, so two clauses built from
            // one instance can carry different timestamps.
            return _temporalViewDate ?? DateTime.Now.Round();
        }

        /// <summary>
        /// Creates temporal query string.
        /// </summary>
        /// <param name="queryFilter">Query filter</param>
        /// <param name="useTimeIndependentNow">Use time independent now. If false, uses current temporal view date.</param>
        public void AddTemporalFilter(IQueryFilter queryFilter, bool useTimeIndependentNow = false)
        {
            // Field names are already checked in the constructors; a null filter is ignored
            // without error.
            if (queryFilter != null && !string.IsNullOrEmpty(_fromDateFieldName) && !string.IsNullOrEmpty(_toDateFieldName))
            {
                string temporalClause = GetTemporalWhereClause(useTimeIndependentNow);
                queryFilter.AppendWhereClause(temporalClause, "AND");
            }
        }

        /// <summary>
        /// Creates temporal query string.
        /// </summary>
        /// <param name="useTimeIndependentNow">Use time independent now. If false, uses current temporal view date.</param>
        /// <returns>Where clause query expression.</returns>
        public string GetTemporalWhereClause(bool useTimeIndependentNow = false)
        {
            // The database CURRENT_TIMESTAMP is used only when no view date was supplied and the
            // caller asks for it; a fixed view date always wins.
            return !_temporalViewDate.HasValue && useTimeIndependentNow
                                     ? GenerateTimeIndependentWhereClause()
                                     : GenerateTimeDependentWhereClause();
        }

        /// <summary>
        /// Gets temporal where clause between dates.
        /// </summary>
        /// <param name="fromDate">From date value.</param>
        /// <param name="toDate">To date value.</param>
        /// <returns>Where clause.</returns>
        public string GetTemporalWhereClauseBetweenDates(DateTime? fromDate, DateTime? toDate)
        {
            // The builder is shared per instance, so clause generation is not reentrant; the
            // returned string must be taken before the next call.
            _sb.Length = 0;

            // Overlap test: a record qualifies if it starts before toDate and ends after fromDate,
            // and null bounds count as open-ended. Either side may be omitted, so the result can
            // be empty when both dates are null.
            if (toDate.HasValue && !string.IsNullOrEmpty(_fromDateFieldName))
            {
                _sb.Append("(").Append(_fromDateFieldName).Append(" is null or ");
                _sb.Append(_fromDateFieldName).Append("<").Append(toDate.Value.FormatDateTime(_dbmsType)).Append(")");
            }

            if (fromDate.HasValue && !string.IsNullOrEmpty(_toDateFieldName))
            {
                // Joins the two halves only when the first was written.
                if (_sb.Length > 0) _sb.Append(" and ");

                _sb.Append("(").Append(_toDateFieldName).Append(" is null or ");
                _sb.Append(_toDateFieldName).Append(">").Append(fromDate.Value.FormatDateTime(_dbmsType)).Append(")");
            }

            return _sb.ToString();
        }
        #endregion Public methods.

        #region Private implementation
        /// <summary>
        /// Generates temporal where clause.
        /// </summary>
        /// <returns>Where clause.</returns>
        private string GenerateTimeDependentWhereClause()
        {
            string timeStamp = GetTemporalViewDate().FormatDateTime(_dbmsType);
            return GenerateTimeClause(timeStamp);
        }

        /// <summary>
        /// Generates time independent where clause.
        /// </summary>
        /// <returns>Where clause.</returns>
        private string GenerateTimeIndependentWhereClause()
        {
            return GenerateTimeClause("CURRENT_TIMESTAMP");
        }

        /// <summary>
        /// Generates time clause.
        /// </summary>
        /// <param name="timeStamp">Time or time stamp string.</param>
        /// <returns>Where clause.</returns>
        private string GenerateTimeClause(string timeStamp)
        {
            // Range is half-open: from is inclusive and to is exclusive, so a record ending
            // exactly at the timestamp is excluded and its successor starting then is included.
            _sb.Length = 0;
            _sb.Append("(").Append(_fromDateFieldName).Append(" is null or ");
            _sb.Append(_fromDateFieldName).Append("<=").Append(timeStamp).Append(") and (");
            _sb.Append(_toDateFieldName).Append(" is null or ");
            _sb.Append(_toDateFieldName).Append(">").Append(timeStamp).Append(")");
            return _sb.ToString();
        }
        #endregion Private implementation.

        #region Private members
        private readonly string _fromDateFieldName;
        private readonly string _toDateFieldName;
        private readonly DateTime? _temporalViewDate;
        private readonly DBMSType _dbmsType;
        private readonly StringBuilder _sb = new StringBuilder(128);
        #endregion Private members.
    }
}

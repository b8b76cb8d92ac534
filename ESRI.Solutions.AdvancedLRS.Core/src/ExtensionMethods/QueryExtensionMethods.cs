/*
 * Helpers for building geodatabase queries. They add subfields, join where clauses, and add
 * DISTINCT or ORDER BY only when the workspace's SQL syntax reports support for that clause. They
 * also turn lists into comma-separated values and chunked IN clauses, and pass temporal filtering
 * on to TemporalViewDateImplementation. BuildSqlInClause calls AsCommaSeparatedString once for
 * each chunk of up to 1000 values and joins the chunks with OR.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using ESRI.ArcGIS.Geodatabase;

using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods
{
    public static class QueryExtensionMethods
    {

        #region IQueryFilter

        internal static IQueryFilter GetCloneOrDefault( this IQueryFilter queryFilter )
        {
            // Gives callers a filter they can change without a null check: the result of Clone
            // when one is passed, otherwise a new QueryFilterClass.
            return queryFilter != null ? queryFilter.Clone() : new QueryFilterClass();
        }

        /// <summary>
        /// Null or whitespace names are skipped, and a null filter or array makes this a no-op.
        /// </summary>
        public static void AddFields( this IQueryFilter queryFilter, params string[] fields )
        {
            if( queryFilter != null && fields != null ) {
                foreach( var i in fields ) {
                    if( !i.IsNullOrWhiteSpace() ) { queryFilter.AddField( i ); }
                }
            }
        }

        /// <summary>
        /// Both sides are wrapped in parentheses so an OR inside either one keeps its meaning: "A =
        /// 1 OR B = 2" plus "C = 3" gives "(A = 1 OR B = 2) AND (C = 3)". The conjunction is
        /// inserted as given.
        /// </summary>
        public static void AppendWhereClause( this IQueryFilter queryFilter, string whereClause, string conjunction = "AND" )
        {
            if( queryFilter == null || whereClause.IsNullOrWhiteSpace() ) { return; }

            if( queryFilter.WhereClause.IsNullOrWhiteSpace() ) {
                queryFilter.WhereClause = whereClause;
            } else {
                queryFilter.WhereClause = '(' + queryFilter.WhereClause + ") " + conjunction + " (" + whereClause + ')';
            }
        }

        /// <summary>
        /// A blank new clause returns the existing one unchanged, even when it is null.
        /// </summary>
        public static string AppendWhereClause( this string existingWhereClause, string whereClause, string conjunction = "AND" )
        {
            if( whereClause.IsNullOrWhiteSpace() ) { return existingWhereClause; }

            if( existingWhereClause.IsNullOrWhiteSpace() ) {
                existingWhereClause = whereClause;
            } else {
                existingWhereClause = '(' + existingWhereClause + ") " + conjunction + " (" + whereClause + ')';
            }

            return existingWhereClause;
        }

        /// <summary>
        /// The workspace is found through IDataset; a table that is not a dataset leaves the filter
        /// unchanged.
        /// </summary>
        public static void AddDistinctClause( this IQueryFilter queryFilter, ITable table )
        {
            IDataset dataset = table as IDataset;
            if( dataset != null ) { queryFilter.AddDistinctClause( dataset.Workspace ); }
        }

        public static void AddDistinctClause( this IQueryFilter queryFilter, IFeatureClass featureClass )
        {
            IDataset dataset = featureClass as IDataset;
            if( dataset != null ) { queryFilter.AddDistinctClause( dataset.Workspace ); }
        }

        public static void AddDistinctClause( this IQueryFilter queryFilter, IWorkspace workspace )
        {
            if( queryFilter == null || workspace == null ) { return; }

            ISQLSyntax sqlSyntax = workspace as ISQLSyntax;
            // GetSupportedClauses returns a bit mask, and the DISTINCT bit must be set. Setting
            // PrefixClause replaces any prefix already on the filter.
            if( sqlSyntax != null && ( (int)esriSQLClauses.esriSQLClause_Distinct & sqlSyntax.GetSupportedClauses() ) != 0 ) {
                IQueryFilterDefinition2 queryFilterDefinition = queryFilter as IQueryFilterDefinition2;
                if( queryFilterDefinition != null ) { queryFilterDefinition.PrefixClause = "DISTINCT"; }
            }
        }

        public static void AddOrderByClause( this IQueryFilter queryFilter, ITable table, string commaSeparatedOrderByFields )
        {
            IDataset dataset = table as IDataset;
            if( dataset != null ) { queryFilter.AddOrderByClause( dataset.Workspace, commaSeparatedOrderByFields ); }
        }

        public static void AddOrderByClause( this IQueryFilter queryFilter, IFeatureClass featureClass, string commaSeparatedOrderByFields )
        {
            IDataset dataset = featureClass as IDataset;
            if( dataset != null ) { queryFilter.AddOrderByClause( dataset.Workspace, commaSeparatedOrderByFields ); }
        }

        public static void AddOrderByClause( this IQueryFilter queryFilter, IWorkspace workspace, string commaSeparatedOrderByFields )
        {
            if( queryFilter == null || workspace == null || string.IsNullOrEmpty( commaSeparatedOrderByFields ) ) { return; }

            ISQLSyntax sqlSyntax = workspace as ISQLSyntax;
            if( sqlSyntax != null && ( (int)esriSQLClauses.esriSQLClause_OrderBy & sqlSyntax.GetSupportedClauses() ) != 0 ) {
                IQueryFilterDefinition2 queryFilterDefinition = queryFilter as IQueryFilterDefinition2;
                // The field list is inserted verbatim and replaces any existing postfix clause; an
                // unsupported clause leaves the filter unchanged.
                if( queryFilterDefinition != null ) { queryFilterDefinition.PostfixClause = "ORDER BY " + commaSeparatedOrderByFields; }
            }
        }

        /// <summary>Constructs a comma separated values string from a list</summary>
        /// <remarks>Useful for building the 'IN' part of SQL queries</remarks>
        public static string AsCommaSeparatedString<T>( this IList<T> list, int startIndex, int endIndex, bool isStringType = true, bool isEscapeSingleQuotes = true )
        {
            // Reads items in the range from startIndex up to but not including endIndex. Only
            // endIndex is clamped to the list size. Guid types are formatted as bracketed
            // upper-case strings, and null non-Guid items are skipped. Every other value, passed
            // through EscapeSingleQuotes when both flags are set and then through
            // Enquote(isStringType), is followed by a comma.
            if( endIndex > list.Count ) { endIndex = list.Count; }
            bool isGuid = ( ( typeof( T ) == typeof( Guid ) ) || ( typeof( T ) == typeof( Guid? ) ) );
            var builder = new StringBuilder();
            for( int i = startIndex; i < endIndex; i++ ) {
                if( isGuid ) {
                    builder.Append( list[i].ToGuid().ToBracketedUpperCaseString().Enquote( isStringType ) ).Append( ',' );
                } else {
                    T val = list[i];
                    if( val != null ) {
                        string value = val.ToString();
                        if( isStringType && isEscapeSingleQuotes ) { value = value.EscapeSingleQuotes(); }
                        builder.Append( value.Enquote( isStringType ) ).Append( ',' );
                    }
                }
            }

            //chop off last comma
            if( builder.Length > 1 ) { return builder.ToString( 0, builder.Length - 1 ); }
            // Reached when nothing, or only a lone comma, was appended.
            return string.Empty;
        }

        /// <summary>Constructs a comma separated values string from a list</summary>
        /// <remarks>Useful for building the 'IN' part of SQL queries</remarks>
        public static string AsCommaSeparatedString<T>( this IEnumerable<T> list, bool isStringType, bool isEscapeSingleQuotes = true )
        {
            // A null sequence gives an empty string; otherwise the rules of the indexed overload
            // apply to every item.
            if( list == null ) { return string.Empty; }

            bool isGuid = ( ( typeof( T ) == typeof( Guid ) ) || ( typeof( T ) == typeof( Guid? ) ) );
            var builder = new StringBuilder();
            foreach( T i in list ) {
                if( isGuid ) {
                    builder.Append( i.ToGuid().ToBracketedUpperCaseString().Enquote( isStringType ) ).Append( ',' );
                } else if( i != null ) {
                    string value = i.ToString();
                    if( isStringType && isEscapeSingleQuotes ) { value = value.EscapeSingleQuotes(); }
                    builder.Append( value.Enquote( isStringType ) ).Append( ',' );
                }
            }

            //chop off last comma
            if( builder.Length > 1 ) { return builder.ToString( 0, builder.Length - 1 ); }
            return string.Empty;
        }

        /// <summary>Constructs a query filter, with support for queries containing more than 1000 items (SQL server)</summary>
        /// <remarks>Single quotes are escaped - limits query size if list is large, may be unnecessary in some cases unless escaping is turned off</remarks>
        public static string BuildSqlInClause<T>( this IList<T> values, string fieldName, bool isStringType )
        {
            // A null list gives an empty string; otherwise the whole list is used.
            if( values == null ) { return string.Empty; }
            return values.BuildSqlInClause( 0, values.Count, fieldName, isStringType );
        }

        /// <summary>Constructs a query filter, with support for queries containing more than 1000 items (SQL server)</summary>
        /// <remarks>Single quotes are escaped - limits query size if list is large, may be unnecessary in some cases unless escaping is turned off</remarks>
        public static string BuildSqlInClause<T>( this IList<T> values, int startIndex, int endIndex, string fieldName, bool isStringType )
        {
            if( values.IsEmpty() ) { return string.Empty; }

            var sqlQuery = new StringBuilder();
            sqlQuery.Append( '(' );
            // Writes one IN list for each block of 1000 values: 2500 values starting at 0 give "(F
            // IN (...1000 values) OR F IN (...1000) OR F IN (...500))". Escaping stays on through
            // the default argument, and endIndex is clamped only inside AsCommaSeparatedString.
            for( int i = startIndex; i < endIndex; i += 1000 ) {
                if( i > startIndex ) { sqlQuery.Append( " OR " ); }

                sqlQuery.Append( fieldName ).Append( " IN (" );
                sqlQuery.Append( values.AsCommaSeparatedString( i, Math.Min( i + 1000, endIndex ), isStringType ) );
                sqlQuery.Append( ')' );
            }
            sqlQuery.Append( ')' );

            return sqlQuery.ToString();
        }

        /// <summary>Add a where clause component for temporal aspects of a query</summary>
        /// <param name="useTimeIndependentNow">Flag controlling use of the today's date and a NOW() return</param>
        public static void AppendTemporalFilter( this IQueryFilter queryFilter, TemporalViewDateImplementation tvdi, bool useTimeIndependentNow = false ) { if( tvdi != null ) { tvdi.AddTemporalFilter( queryFilter, useTimeIndependentNow ); } }

        /// <summary>Add a where clause component for temporal aspects of a query</summary>
        /// <param name="useTimeIndependentNow">Flag controlling use of the today's date and a NOW() return</param>
        public static void AppendTemporalFilter( this IQueryFilter queryFilter,
                                                 string fromDateFieldName, string toDateFieldName, DateTime? temporalViewDate, DBMSType dbmsType, bool useTimeIndependentNow = false )
        {
            // Builds a one-off TemporalViewDateImplementation from the field names, date and DBMS
            // type and applies it to the filter; the overload below does the same from a
            // workspace.
            var tvdi = new TemporalViewDateImplementation( fromDateFieldName, toDateFieldName, temporalViewDate, dbmsType );
            tvdi.AddTemporalFilter( queryFilter, useTimeIndependentNow );
        }

        /// <summary>Add a where clause component for temporal aspects of a query</summary>
        /// <param name="useTimeIndependentNow">Flag controlling use of the today's date and a NOW() return</param>
        public static void AppendTemporalFilter( this IQueryFilter queryFilter,
                                                 string fromDateFieldName, string toDateFieldName, DateTime? temporalViewDate, IWorkspace workspace, bool useTimeIndependentNow = false )
        {
            var tvdi = new TemporalViewDateImplementation( fromDateFieldName, toDateFieldName, temporalViewDate, workspace );
            tvdi.AddTemporalFilter( queryFilter, useTimeIndependentNow );
        }

        #endregion IQueryFilter
    }
}

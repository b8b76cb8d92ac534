/*
 * Builds ArcGIS query filters with WHERE clauses. They select calibration points by measure, or
 * centerline sequence rows by roadway, route and network. Column names come from the Lrs
 * field-name set, so the clauses follow that schema.
 */
using System;
using System.Globalization;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using NLog;

namespace ESRI.Solutions.RoadsAndHighways.Core.Helpers
{
	public static class QueryFilterGenerator
	{
		private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

		public static IQueryFilter CpByMeasureEquals(Lrs lrs, double measure)
		{
			// The measure is written with the invariant culture's double format, so the clause
			// compares against that exact text.
			QueryFilter queryFilter = new QueryFilterClass { WhereClause = $"{lrs.FieldNames.CalibrationPoint.Measure} = {measure.ToString(CultureInfo.InvariantCulture)}" };
			return queryFilter;
		}

		public static IQueryFilter QfAllCpsForRouteBasedOnM(Lrs lrs, double measure, SqlOperator sqlMeasureOperator)
		{
			// Each SqlOperator value handled below maps to its SQL comparison with spaces on both
			// sides. Any other value leaves mathOp empty, and the field name and the measure are
			// then joined with nothing between them.
			string mathOp = string.Empty;
			if (sqlMeasureOperator == SqlOperator.EqualTo) { mathOp = " = "; }
			if (sqlMeasureOperator == SqlOperator.GreaterThan) { mathOp = " > ";}
			if (sqlMeasureOperator == SqlOperator.EqualToOrGreaterThan) { mathOp = " >= "; }
			if (sqlMeasureOperator == SqlOperator.LessThan) { mathOp = " < ";}
			if (sqlMeasureOperator == SqlOperator.EqualToOrLessThan) { mathOp = " <= "; }
			// Example: a measure of 12.5 with GreaterThan gives the clause "<measure field> >
			// 12.5".
			QueryFilter queryFilter = new QueryFilterClass { WhereClause = $"{lrs.FieldNames.CalibrationPoint.Measure}{mathOp}{measure.ToString(CultureInfo.InvariantCulture)}" };
			return queryFilter;
		}

		public static IQueryFilter CenterlineSeqForRoadwayId(Lrs lrs, string clGuid, string routeId, int networkId)
		{
			IQueryFilter qf = new QueryFilterClass();
			// clGuid and routeId are written as quoted text literals. networkId is written as a
			// bare number.
			qf.WhereClause = $"{lrs.FieldNames.CenterlineSequence.RoadwayId} = '{EscapeSqlLiteral(clGuid)}' and {lrs.FieldNames.CenterlineSequence.RouteId} = '{EscapeSqlLiteral(routeId)}' and {lrs.FieldNames.CenterlineSequence.NetworkId} = {networkId}";
			return qf;
		}

		public static IQueryFilter CenterlineSeqUsedByOtherRoutes(Lrs lrs, string clGuid, string routeId, int networkId)
		{
			IQueryFilter qf = new QueryFilterClass();
			// This is the same clause as CenterlineSeqForRoadwayId except that the route must
			// differ. It finds rows for this roadway held by other routes in the same network. The
			// clause is logged at debug level.
			qf.WhereClause = $"{lrs.FieldNames.CenterlineSequence.RoadwayId} = '{EscapeSqlLiteral(clGuid)}' and {lrs.FieldNames.CenterlineSequence.RouteId} <> '{EscapeSqlLiteral(routeId)}' and {lrs.FieldNames.CenterlineSequence.NetworkId} = {networkId}";
			_logger.Debug(qf.WhereClause);
			return qf;
		}

		private static string EscapeSqlLiteral(string value)
		{
			// Doubling each single quote keeps it inside the quoted literal, so a'b becomes a''b.
			// A null value stays null.
			return value?.Replace("'", "''");
		}
	}
}

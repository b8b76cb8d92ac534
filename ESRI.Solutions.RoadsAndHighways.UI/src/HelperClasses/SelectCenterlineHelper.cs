/*
 * Builds DataTables of candidate features for selection lists, with object ID, display text and
 * shape columns. Centerline rows take their text from the layer's display expression, then its
 * display field, then the OID. Route and calibration point rows use a route ID plus from and to
 * dates joined by three spaces. ParseDisplayString splits that format back apart. Each method
 * catches its exceptions and logs them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Properties;

namespace ESRI.Solutions.RoadsAndHighways.UI.HelperClasses
{
    static class SelectCenterlineHelper
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Column names shared by every table built here, so callers can read rows by name.
        /// </summary>
        public const string OBJECT_ID_COLUMN = "OID";
        public const string DISPLAY_STRING_COLUMN = "DisplayString";
        public const string SHAPE_COLUMN = "Shape";

        /// <summary>
        /// Returns null if creating the columns throws; the callers then fail inside their own try
        /// and log the error.
        /// </summary>
        private static DataTable MakeDataTable()
        {
            DataTable dataTable = null;
            try
            {
                dataTable = new DataTable("Centerline");
                DataColumn column;

                column = new DataColumn();
                column.DataType = Type.GetType("System.Int32");
                column.ColumnName = OBJECT_ID_COLUMN;
                dataTable.Columns.Add(column);

                column = new DataColumn();
                column.DataType = Type.GetType("System.String");
                column.ColumnName = DISPLAY_STRING_COLUMN;
                dataTable.Columns.Add(column);

                column = new DataColumn();
                // Stored as Object so the raw geometry from feature.Shape can be kept in the row.
                column.DataType = Type.GetType("System.Object");
                column.ColumnName = SHAPE_COLUMN;
                dataTable.Columns.Add(column);
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
            }

            return dataTable;
        }

        /// <summary>
        /// Gets a DataTable that lists the given centerline features with a display string and shape
        /// </summary>
        /// <param name="centerlineFeatureLayer"></param>
        /// <param name="centerlineFeatures"></param>
        /// <returns></returns>
        public static DataTable GetCenterlineCandidates(IFeatureLayer centerlineFeatureLayer, List<IFeature> centerlineFeatures)
        {
            DataTable dataTable = null;
            try
            {
                dataTable = MakeDataTable();

                IDisplayString displayString = centerlineFeatureLayer as IDisplayString;
                // FindField gives -1 when the layer's display field is missing; the check at the
                // next fallback skips the field in that case.
                int displayField = centerlineFeatureLayer.FeatureClass.FindField(centerlineFeatureLayer.DisplayField);

                foreach (IFeature feature in centerlineFeatures)
                {
                    string displayValue = string.Empty;
                    // Failures in either display source are ignored so a single feature can still
                    // be listed by its OID.
                    try
                    {
                        displayValue = displayString.FindDisplayString(feature);
                    }
                    catch (Exception)
                    {
                        // No op, just use OID
                    }

                    if (string.IsNullOrEmpty(displayValue) && displayField >= 0)
                    {
                        try
                        {
                            displayValue = feature.Value[displayField].ToString();
                        }
                        catch (Exception)
                        {
                            // No op, just use OID
                        }
                    }

                    if (string.IsNullOrEmpty(displayValue))
                    {
                        displayValue = feature.OID.ToString();
                    }

                    DataRow row = dataTable.NewRow();
                    // The row is added to the table before its values are set.
                    dataTable.Rows.Add(row);
                    row[OBJECT_ID_COLUMN] = feature.OID;
                    row[DISPLAY_STRING_COLUMN] = displayValue;
                    row[SHAPE_COLUMN] = feature.Shape;
                }           
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
            }

            return dataTable;
        }

        /// <summary>
        /// The display text is the route ID, three spaces, the from date, three spaces and the to
        /// date, in the current culture's short date format. A missing date is shown with the Null
        /// resource text. Features the repository cannot map to a route show only their OID.
        /// </summary>
        public static DataTable GetRouteCandidates(Network network, List<IFeature> routeFeatures, NetworkRouteRepository networkRouteRepository)
        {
            DataTable dataTable = null;
            try
            {
                dataTable = MakeDataTable();

                foreach (IFeature feature in routeFeatures)
                {
                    string displayValue;
                    NetworkRoute route = networkRouteRepository.GetSingleFromRow(feature);
                    if (route != null)
                    {
                        displayValue = network.GetRouteId(route);

                        if (route.FromDate != null)
                        {
                            displayValue += "   " + route.FromDate.Value.ToString("d");
                        }
                        else
                        {
                            displayValue += "   " + Resources.Null;
                        }

                        if (route.ToDate != null)
                        {
                            displayValue += "   " + route.ToDate.Value.ToString("d");
                        }
                        else
                        {
                            displayValue += "   " + Resources.Null;
                        }
                    }
                    else
                    {
                        displayValue = feature.OID.ToString();
                    }

                    DataRow row = dataTable.NewRow();
                    dataTable.Rows.Add(row);
                    row[OBJECT_ID_COLUMN] = feature.OID;
                    row[DISPLAY_STRING_COLUMN] = displayValue;
                    row[SHAPE_COLUMN] = feature.Shape;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
            }

            return dataTable;
        }

        /// <summary>
        /// Same format as the network overload but built from calibration points; missing dates
        /// show the literal text "null", and unmapped features show their OID.
        /// </summary>
        public static DataTable GetRouteCandidates(List<IFeature> cpFeatures, CalibrationPointRepository calibrationPointRepository)
        {
            DataTable dataTable = null;
            try
            {
                dataTable = MakeDataTable();

                foreach (IFeature feature in cpFeatures)
                {
                    string displayValue;
                    CalibrationPoint calPoint = calibrationPointRepository.GetSingleFromRow(feature);
                    if (calPoint != null)
                    {
                        displayValue = calPoint.RouteId;

                        if (calPoint.FromDate != null)
                        {
                            displayValue += "   " + calPoint.FromDate.Value.ToString("d");
                        }
                        else
                        {
                            displayValue += "   null";
                        }

                        if (calPoint.ToDate != null)
                        {
                            displayValue += "   " + calPoint.ToDate.Value.ToString("d");
                        }
                        else
                        {
                            displayValue += "   null";
                        }
                    }
                    else
                    {
                        displayValue = feature.OID.ToString();
                    }

                    DataRow row = dataTable.NewRow();
                    dataTable.Rows.Add(row);
                    row[OBJECT_ID_COLUMN] = feature.OID;
                    row[DISPLAY_STRING_COLUMN] = displayValue;
                    row[SHAPE_COLUMN] = feature.Shape;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
            }

            return dataTable;
        }

        /// <summary>
        /// Splits a display string on its last two three-space separators, working from the right.
        /// Example: "R1   A   B" gives routeId "R1", fromDate "A" and toDate "B". A text with no
        /// separator, such as a bare OID, leaves all three outputs empty.
        /// </summary>
        public static void ParseDisplayString(string displayString, out string routeId, out string fromDate, out string toDate)
        {
            routeId = string.Empty;
            fromDate = string.Empty;
            toDate = string.Empty;
            try
            {
                // The last separator is found first, so a route ID that itself contains three
                // spaces stays intact in routeId.
                int last = displayString.LastIndexOf("   ");
                if (last >= 0)
                {
                    toDate = displayString.Substring(last + 3, displayString.Length - last - 3);
                    displayString = displayString.Substring(0, last);
                }

                // With only one separator, toDate is set but this search finds none, so routeId
                // and fromDate stay empty.
                last = displayString.LastIndexOf("   ");
                if (last >= 0)
                {
                    fromDate = displayString.Substring(last + 3, displayString.Length - last - 3);
                    routeId = displayString.Substring(0, last);
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
            }
        }

    }
}

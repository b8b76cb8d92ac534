/*
 * Writes a table's rows to a delimited text file as a COM-visible geoprocessing tool backed by
 * CsvConverterController. Execute checks the license, has a controller parse the table, a query
 * filter, the separator and the output file path, and passes them to ConvertIntoCsvFile.
 * ParameterInfo uses its own controller, so nothing but the parameter array connects the two.
 */
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.Transportation.DataValidation.UI.Controllers;
using ESRI.Solutions.Transportation.DataValidation.UI.Properties;
using System;
using System.Runtime.InteropServices;


namespace ESRI.Solutions.Transportation.DataValidation.UI
{
    [Guid("BF30A8B0-0466-4CFF-932D-87A282B32B0B")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.AdvancedLRS.UI.TableToCsvConverter")]
    [ComVisible(true)]
    public class TableToCsvConverter : BaseGPFunction, IGPFunction2
    {
        public static string GPName = "ConvertTableToCsvFile";
        public static string GPDisplayName = Resources.ConvertTableToCSVFile;

        public TableToCsvConverter() : base(GPName, GPDisplayName, 23000010)
        {

        }

       #region "IGPFunction2 Implementation"
        public static string Description { get { return Resources.ConvertTableToCSVFileDescription; } }

        public IArray ParameterInfo
        {
            get
            {
                // A new controller is built on every read.
                var controller = new CsvConverterController();
                return controller.CreateParameterInfo();
            }
        }

        public void Execute(IArray paramvalues, ITrackCancel trackCancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            if (!IsLicensed())
            {
                // Failing the license check ends the run before the table is opened or the file is
                // written.
                message.AddError(0, string.Format(Resources.ToolNameNotLicensedToRun, DisplayName));
                return;
            }
            var converter = new CsvConverterController();
            ITable layerTable;
            IQueryFilter queryFilter;
            string separator;
            string outFilePath;

            // The table, filter, separator and output path are used only when parsing returns
            // true.
            if (!converter.ParseParameters(paramvalues, message, out layerTable, out queryFilter, out separator, out outFilePath))
            {
                // Errors the controller added during parsing remain; this adds a generic one and
                // no file is written.
                message.AddError(0, Resources.CannotParseParameters);
                return;
            }

            // The query filter chooses which rows are written, and the separator string is used
            // between values; cancellation is handled inside ConvertIntoCsvFile through
            // trackCancel.
            var success = converter.ConvertIntoCsvFile(message, trackCancel, 
                                                        layerTable, queryFilter, separator, outFilePath);
            
            if (!success)
            {
                message.AddError(0, Resources.CannotConvertToCsvFile);
                return;
            }

            // Reached only when parsing and conversion both returned true.
            message.AddMessage(Resources.ToolCompletedSuccessfully);
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.Transportation.DataValidation.Core;
using ESRI.Solutions.Transportation.DataValidation.UI;
using ESRI.Solutions.Transportation.DataValidation.UI.Controllers;
using Xunit;

namespace ESRI.Solutions.Tests
{
    /// <summary>Part 002: the geoprocessing tools, found through the function factory, and their controllers.</summary>
    public class DataValidationToolTests : GdbTestBase
    {
        /// <summary>A tool from the factory, run as the host runs it, stops at the licence check (which the licence service refuses).</summary>
        [Fact]
        public void ToolFromTheFactoryRefusesToRunWithoutALicence()
        {
            var tool = (IGPFunction2)new GeoprocessingFunctionFactory().GetFunction("DetectMeasuresOutOfRange");
            var messages = new GPMessagesClass();
            // The parameters are passed as they come from the tool, with nothing filled in.
            tool.Execute(tool.ParameterInfo, new CancelTrackerClass(), new GPEnvironmentManagerClass(), messages);
            // A single message means the run stopped at the licence check, before its empty
            // parameters produced errors of their own.
            Assert.Equal(1, messages.Count);
            Assert.True(messages.GetMessage(0).IsError());
            Assert.Equal(tool.DisplayName + " is not licensed to run.", messages.GetMessage(0).Description);
        }

        #region CSV converter

        private static ITable NewTable(params IField[] fields)
        {
            IFieldsEdit edit = new FieldsClass();
            // OBJECTID is always field 0, so the caller's fields start at index 1; AddRow relies
            // on this.
            edit.AddField(Field("OBJECTID", esriFieldType.esriFieldTypeOID));
            foreach (var field in fields) edit.AddField(field);
            // A fresh workspace name per table keeps the tests from sharing tables.
            var workspace = new InMemoryWorkspace("csv-" + Guid.NewGuid().ToString("N"));
            return ((IFeatureWorkspace)workspace).CreateTable("Routes", edit, null, null, "");
        }

        private static IField Field(string name, esriFieldType type, string alias = null, bool editable = true)
        {
            IFieldEdit field = new FieldClass();
            field.Name_2 = name;
            field.Type_2 = type;
            if (alias != null) field.AliasName_2 = alias;
            field.Editable_2 = editable;
            return field;
        }

        private static void AddRow(ITable table, params object[] values)
        {
            IRow row = table.CreateRow();
            // Values go in by position after the OID; more values than fields fails on the index.
            for (int i = 0; i < values.Length; i++) row.set_Value(i + 1, values[i]);
            row.Store();
        }

        private static string TempCsv()
        {
            // A unique temp path per test; each test deletes it when done.
            return Path.Combine(Path.GetTempPath(), "csvtest-" + Guid.NewGuid().ToString("N") + ".csv");
        }

        /// <summary>
        /// Only editable attribute fields are written, headed by their aliases; a value holding the
        /// delimiter is quoted, a null one is empty; a second run appends rows without a header.
        /// </summary>
        [Fact]
        public void CsvConverterWritesEditableFieldsAndAppendsWithoutHeader()
        {
            ITable table = NewTable(Field("ROUTE_ID", esriFieldType.esriFieldTypeString, "Route"),
                Field("LANES", esriFieldType.esriFieldTypeInteger),
                Field("CALC", esriFieldType.esriFieldTypeString, editable: false));
            AddRow(table, "R1", 2, "x");
            // "A|B" holds the delimiter, so it is quoted; the null LANES leaves an empty value
            // after the last delimiter.
            AddRow(table, "A|B", null, "y");
            string file = TempCsv();
            try
            {
                var controller = new CsvConverterController();
                var messages = new GPMessagesClass();
                Assert.True(controller.ConvertIntoCsvFile(messages, null, table, null, "|", file));
                // ROUTE_ID is headed by its alias "Route"; LANES has no alias and keeps its name.
                Assert.Equal(new[] { "Route|LANES", "R1|2", "\"A|B\"|" }, File.ReadAllLines(file));

                // The same file again: rows are appended and the header is not repeated.
                Assert.True(controller.ConvertIntoCsvFile(messages, null, table, null, "|", file));
                Assert.Equal(new[] { "Route|LANES", "R1|2", "\"A|B\"|", "R1|2", "\"A|B\"|" }, File.ReadAllLines(file));
                // The messages are shared by both runs, so zero means neither run reported
                // anything.
                Assert.Equal(0, messages.Count);
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void CsvConverterFailsWithoutAWritableField()
        {
            ITable table = NewTable(Field("CALC", esriFieldType.esriFieldTypeString, editable: false));
            AddRow(table, "x");
            string file = TempCsv();
            var messages = new GPMessagesClass();
            Assert.False(new CsvConverterController().ConvertIntoCsvFile(messages, null, table, null, "|", file));
            Assert.True(messages.GetMessage(0).IsError());
            // A failed conversion leaves no file behind, which is why this test needs no cleanup.
            Assert.False(File.Exists(file));
        }

        /// <summary>
        /// The tool's steps past its licence check: its parameters parse (no table is an error; the file
        /// name gets .csv) and the table is written to that file with the default delimiter, also when
        /// the delimiter is left empty.
        /// </summary>
        [Fact]
        public void CsvConverterToolWritesTheTableOfItsParameters()
        {
            var controller = new CsvConverterController();
            IArray parameters = controller.CreateParameterInfo();
            ITable table;
            IQueryFilter filter;
            string separator, file;
            var messages = new GPMessagesClass();

            // Freshly created parameters hold no table, so parsing fails with an error.
            Assert.False(controller.ParseParameters(parameters, messages, out table, out filter, out separator, out file));
            Assert.True(messages.GetMessage(0).IsError());

            var routes = NewTable(Field("ROUTE_ID", esriFieldType.esriFieldTypeString), Field("LANES", esriFieldType.esriFieldTypeInteger));
            AddRow(routes, "R1", 2);
            ((GPTableViewClass)((IGPParameter)parameters.get_Element(0)).Value).DataObject = routes;
            string path = TempCsv();
            ((IGPParameter)parameters.get_Element(1)).Value.SetAsText(path.Substring(0, path.Length - 4));
            messages = new GPMessagesClass();
            try
            {
                Assert.True(controller.ParseParameters(parameters, messages, out table, out filter, out separator, out file));
                Assert.True(controller.ConvertIntoCsvFile(messages, null, table, filter, separator, file));
                // With no aliases the header uses the field names, and "|" is the default
                // delimiter.
                Assert.Equal(new[] { "ROUTE_ID|LANES", "R1|2" }, File.ReadAllLines(path));

                // A delimiter left empty falls back to the default.
                ((IGPParameter)parameters.get_Element(2)).Value.SetAsText("");
                Assert.True(controller.ParseParameters(parameters, messages, out table, out filter, out separator, out file));
                Assert.True(controller.ConvertIntoCsvFile(messages, null, table, filter, separator, file));
                // The file already exists, so the second run appends a row without a header.
                Assert.Equal(new[] { "ROUTE_ID|LANES", "R1|2", "R1|2" }, File.ReadAllLines(path));
            }
            finally { File.Delete(path); }
        }

        #endregion

    }
}

// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    /// <summary>
    /// The host's data-management tools that the parts run, done on the stand-in geodatabase:
    /// CopyFeatures, CopyRows, AddField, AlterField and Append. An input is a layer, a table view,
    /// a table or feature class, or a catalog path; an output is a catalog path
    /// ("workspace/name") into the in-memory workspace or one the workspace factory made. Every
    /// other tool is not available and throws, as the host does for a failing tool.
    /// </summary>
    internal static class ManagementTools
    {
        /// <summary>Runs the tool ("Tool" or "Tool_alias") with its arguments in the tool's order.</summary>
        public static IGeoProcessorResult Execute(string name, IList<object> args, bool overwriteOutput)
        {
            string tool = name == null ? string.Empty : name.Split('_')[0];
            Func<int, object> arg = i => i < args.Count ? args[i] : null;
            switch (tool)
            {
                case "CopyFeatures":
                case "CopyRows":
                    Copy(arg(0), Convert.ToString(arg(1), CultureInfo.InvariantCulture), overwriteOutput);
                    break;
                case "AddField":
                    AddField(OpenTable(arg(0)), (string)arg(1), (string)arg(2), arg(3));
                    break;
                case "AlterField":
                    AlterField(OpenTable(arg(0)), arg(1) is IField field ? field.Name : (string)arg(1), arg(2), (string)arg(3));
                    break;
                case "Append":
                    ITable target = OpenTable(arg(1));
                    foreach (object input in arg(0) is string paths ? paths.Split(';') : new[] { arg(0) })
                        AppendRows(input, target);
                    break;
                default:
                    throw new System.Runtime.InteropServices.COMException("The geoprocessing tool " + name + " is not available.");
            }
            return new Result(tool == "AddField" || tool == "AlterField" ? arg(0) : arg(1));
        }

        /// <summary>The table (or feature class) an argument names; throws when there is none.</summary>
        private static ITable OpenTable(object value)
        {
            ITable table;
            IQueryFilter filter;
            var utilities = new GPUtilitiesClass();
            utilities.DecodeTableView(utilities.MakeGPValueFromObject(value), out table, out filter);
            if (table == null)
                throw new System.Runtime.InteropServices.COMException("The dataset " + value + " does not exist.");
            return table;
        }

        /// <summary>The rows of an input: a layer's selection if it has one, else those its definition query shows.</summary>
        private static ICursor RowsOf(object input)
        {
            ITable table;
            IQueryFilter filter;
            var utilities = new GPUtilitiesClass();
            utilities.DecodeTableView(utilities.MakeGPValueFromObject(input), out table, out filter);
            if (table == null)
                throw new System.Runtime.InteropServices.COMException("The dataset " + input + " does not exist.");
            var selection = input as IFeatureSelection;
            if (selection != null && selection.SelectionSet != null && selection.SelectionSet.Count > 0)
            {
                ICursor selected;
                selection.SelectionSet.Search(filter, false, out selected);
                return selected;
            }
            return table.Search(filter, false);
        }

        private static void Copy(object input, string outputPath, bool overwriteOutput)
        {
            ITable source = OpenTable(input);
            string name = GPUtilitiesClass.NameOf(outputPath);
            IFeatureWorkspace workspace = WorkspaceOf(outputPath);
            if (((IWorkspace2)workspace).get_NameExists(esriDatasetType.esriDTAny, name))
            {
                if (!overwriteOutput)
                    throw new System.Runtime.InteropServices.COMException("The output " + outputPath + " already exists.");
                ((IDataset)workspace.OpenTable(name)).Delete();
            }
            var featureClass = source as IFeatureClass;
            ITable target = featureClass != null
                ? (ITable)workspace.CreateFeatureClass(name, source.Fields, null, null, featureClass.FeatureType, featureClass.ShapeFieldName, "")
                : workspace.CreateTable(name, source.Fields, null, null, "");
            AppendRows(input, target);
        }

        /// <summary>The workspace of a catalog path's folder (or of a dataset in it).</summary>
        private static IFeatureWorkspace WorkspaceOf(string catalogPath)
        {
            var inMemory = (InMemoryWorkspace)new GPUtilitiesClass().GetInMemoryWorkspace();
            var factory = new InMemoryWorkspaceFactoryClass();
            for (string dir = GPUtilitiesClass.ParentOf(catalogPath ?? string.Empty); !string.IsNullOrEmpty(dir); dir = GPUtilitiesClass.ParentOf(dir))
            {
                if (string.Equals(dir, inMemory.PathName, StringComparison.OrdinalIgnoreCase))
                    return inMemory;
                if (factory.IsWorkspace(dir))
                    return (IFeatureWorkspace)factory.OpenFromFile(dir, 0);
            }
            throw new System.Runtime.InteropServices.COMException("The workspace of " + catalogPath + " does not exist.");
        }

        /// <summary>Inserts the input's rows into the target, the values of the fields both have (object and global ids are new).</summary>
        private static void AppendRows(object input, ITable target)
        {
            ICursor rows = RowsOf(input);
            IRow row;
            while ((row = rows.NextRow()) != null)
            {
                IRow copy = target.CreateRow();
                for (int i = 0; i < target.Fields.FieldCount; i++)
                {
                    IField field = target.Fields.get_Field(i);
                    int index = row.Fields.FindField(field.Name);
                    if (index < 0 || field.Type == esriFieldType.esriFieldTypeOID || field.Type == esriFieldType.esriFieldTypeGlobalID)
                        continue;
                    object value = row.get_Value(index);
                    copy.set_Value(i, value is IClone clone ? clone.Clone() : value);
                }
                copy.Store();
            }
        }

        private static void AddField(ITable table, string name, string type, object length)
        {
            IFieldEdit field = new FieldClass();
            field.Name_2 = name;
            field.Type_2 = FieldType(type);
            if (length != null && !(length is string s && s.Length == 0))
                field.Length_2 = Convert.ToInt32(length, CultureInfo.InvariantCulture);
            table.AddField(field);
        }

        private static esriFieldType FieldType(string type)
        {
            switch ((type ?? string.Empty).ToUpperInvariant())
            {
                case "TEXT": return esriFieldType.esriFieldTypeString;
                case "DOUBLE": return esriFieldType.esriFieldTypeDouble;
                case "GUID": return esriFieldType.esriFieldTypeGUID;
                default: throw new System.Runtime.InteropServices.COMException("The field type " + type + " is not valid.");
            }
        }

        /// <summary>Changes the length or nullability of a field of an empty table.</summary>
        private static void AlterField(ITable table, string fieldName, object length, string nullable)
        {
            int index = table.FindField(fieldName);
            if (index < 0)
                throw new System.Runtime.InteropServices.COMException("The field " + fieldName + " does not exist.");
            var field = (IFieldEdit)table.Fields.get_Field(index);
            bool changesSchema = length != null || !string.IsNullOrEmpty(nullable);
            if (changesSchema && table.RowCount(null) > 0)
                throw new System.Runtime.InteropServices.COMException("The length or nullability of " + fieldName + " can only be altered in an empty table.");
            if (length != null)
                field.Length_2 = Convert.ToInt32(length, CultureInfo.InvariantCulture);
            if (!string.IsNullOrEmpty(nullable))
                field.IsNullable_2 = string.Equals(nullable, "NULLABLE", StringComparison.OrdinalIgnoreCase);
        }

        private class Result : IGeoProcessorResult2
        {
            public Result(object returnValue)
            {
                ReturnValue = returnValue;
            }

            public esriJobStatus Status { get { return esriJobStatus.esriJobSucceeded; } }
            public object ReturnValue { get; private set; }
            public int MessageCount { get { return 0; } }
            public string GetMessage(int index) { throw new ArgumentOutOfRangeException("index"); }
            public bool IsAsync { get { return false; } }
        }
    }
}

// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using System.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geoprocessing;
namespace ESRI.ArcGIS.Geoprocessor
{

    /// <summary>
    /// Runs geoprocessing tools. The tools belong to the host, which does not run here: the few
    /// data-management tools the parts run are done on the stand-in geodatabase; for any other
    /// tool Execute reports it as failed by throwing, as the host does for a failing tool.
    /// </summary>
    public class Geoprocessor
    {
        public bool AddOutputsToMap { get; set; }
        public bool OverwriteOutput { get; set; }
        public bool TemporaryMapLayers { get; set; }
        public bool LogHistory { get; set; }

        private readonly System.Collections.Generic.Dictionary<string, object> _environment = new System.Collections.Generic.Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Sets the value of a geoprocessing environment setting by its name.</summary>
        public void SetEnvironmentValue(string environmentName, object value)
        {
            _environment[environmentName] = value;
        }

        /// <summary>Clears the messages of the tools run so far. No tool runs here, so none are kept.</summary>
        public void ClearMessages()
        {
        }

        public event EventHandler<ToolExecutingEventArgs> ToolExecuting;
        public event EventHandler<ToolExecutedEventArgs> ToolExecuted;
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<MessagesCreatedEventArgs> MessagesCreated;

        public object Execute(IGPProcess process, ITrackCancel trackCancel)
        {
            if (process == null)
                throw new ArgumentNullException("process");
            return ManagementTools.Execute(process.ToolName, process.ParameterInfo, OverwriteOutput);
        }

        /// <summary>Runs a tool by name ("Tool_alias") with its arguments in order.</summary>
        public IGeoProcessorResult Execute(string name, IVariantArray parameters, ITrackCancel trackCancel)
        {
            return ManagementTools.Execute(name, Enumerable.Range(0, parameters.Count).Select(parameters.get_Element).ToList(), OverwriteOutput);
        }

        /// <summary>
        /// The given name made valid as a field name: characters other than letters, digits and
        /// underscores become underscores, a leading digit gets an underscore before it, and the
        /// name is cut to 64 characters.
        /// </summary>
        public object ValidateFieldName(string fieldName, string workspacePath)
        {
            var sb = new System.Text.StringBuilder();
            foreach (char c in fieldName ?? string.Empty)
                sb.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
            if (sb.Length == 0 || char.IsDigit(sb[0])) sb.Insert(0, '_');
            string name = sb.ToString();
            return name.Length > 64 ? name.Substring(0, 64) : name;
        }
    }
}

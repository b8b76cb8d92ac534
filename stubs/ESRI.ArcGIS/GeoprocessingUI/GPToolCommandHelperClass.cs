// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
namespace ESRI.ArcGIS.GeoprocessingUI
{

    /// <summary>
    /// Runs a geoprocessing tool as its dialog does once confirmed: the tool is found by name
    /// through the function factories of the loaded assemblies (as the host finds the parts'
    /// tools), takes the values given as text, in its parameters' order, and runs; its messages
    /// come back and, when it failed, are shown as the host's dialog shows them. A tool no factory
    /// hands out (the host's own, a native one) throws, as the host does for a tool that is not there.
    /// </summary>
    public class GPToolCommandHelperClass : IGPToolCommandHelper2
    {
        private string _toolName;

        public void SetToolByName(string toolboxPath, string toolName)
        {
            _toolName = toolName;
        }

        public void InvokeModal(int parentHWnd, IArray parameterValues, out bool result, out IGPMessages messages)
        {
            var factories = AppDomain.CurrentDomain.GetAssemblies().SelectMany(TypesOf)
                .Where(t => t.IsClass && !t.IsAbstract && !t.IsImport && typeof(IGPFunctionFactory).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null);
            var tool = factories.Select(t => ((IGPFunctionFactory)Activator.CreateInstance(t)).GetFunction(_toolName) as IGPFunction2).FirstOrDefault(f => f != null);
            if (tool == null)
                throw new COMException("The geoprocessing tool " + _toolName + " is not available.");
            var run = new GPMessagesClass();
            var report = (IGPMessage)run;
            IArray parameters = tool.ParameterInfo;
            var utilities = new GPUtilitiesClass();
            for (int i = 0; i < parameters.Count && i < parameterValues.Count; i++)
            {
                var parameter = (IGPParameterEdit)parameters.get_Element(i);
                IGPValue given = utilities.UnpackGPValue(parameterValues.get_Element(i));
                parameter.Value = parameter.Value ?? parameter.DataType.CreateValue(null);
                IGPMessage message = parameter.Value.SetAsText(given == null ? null : given.GetAsText());
                if (message.IsError())
                    run.AddError(-1, parameter.Name + ": " + message.Description);
            }
            result = !report.IsError();
            if (result)
                tool.Execute(parameters, new CancelTrackerClass(), new GPEnvironmentManagerClass(), run);
            if (report.IsError())
                System.Windows.Forms.MessageBox.Show(report.Description, tool.DisplayName);
            messages = run;
        }

        private static Type[] TypesOf(System.Reflection.Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (System.Reflection.ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null).ToArray(); }
        }
    }
}

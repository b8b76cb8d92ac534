// Stand-in for the host application (not the real program): the geoprocessing side. It finds the
// tools through the parts' function factories, builds a tool's parameters from the tool's own
// ParameterInfo, fills in the values given as name=value, calls Execute and prints the messages.
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;

namespace Host
{
    public static class GpRunner
    {
        public static int Run(string[] args, Action<string> log)
        {
            var factories = Plugins.FunctionFactories(log);
            if (args.Length == 0)
            {
                foreach (var factory in factories)
                {
                    log(string.Format("factory {0} (alias {1}) in {2}:", factory.Name, factory.Alias, factory.GetType().Assembly.GetName().Name));
                    var names = factory.GetFunctionNames();
                    for (var name = names?.Next(); name != null; name = names.Next())
                        log(string.Format("  {0,-32} {1}", name.Name, name.DisplayName));
                }
                return 0;
            }

            IGPFunction2 tool = null;
            foreach (var factory in factories)
                tool = tool ?? factory.GetFunction(args[0]) as IGPFunction2;
            if (tool == null)
            {
                log("no tool named " + args[0] + " (Host.exe gp lists them)");
                return 2;
            }
            log(tool.Name + ": " + tool.DisplayName);
            var parameters = tool.ParameterInfo;
            if (parameters == null)
            {
                log("the tool gave no parameters");
                return 2;
            }
            var byName = new Dictionary<string, IGPParameter>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < parameters.Count; i++)
            {
                var parameter = (IGPParameter)parameters.get_Element(i);
                byName[parameter.Name] = parameter;
                log(string.Format("  {0,-32} {1} ({2}, {3}, {4})", parameter.Name, parameter.DisplayName,
                    parameter.DataType?.Name, parameter.ParameterType, parameter.Direction));
            }
            for (int i = 1; i < args.Length; i++)
            {
                int eq = args[i].IndexOf('=');
                IGPParameter parameter;
                if (eq < 1 || !byName.TryGetValue(args[i].Substring(0, eq), out parameter))
                {
                    log("not a parameter of the tool: " + args[i]);
                    return 2;
                }
                var text = args[i].Substring(eq + 1);
                var value = parameter.Value;
                var message = value?.SetAsText(text);
                if (value == null)
                {
                    value = parameter.DataType?.CreateValue(text);
                    if (value != null) ((IGPParameterEdit)parameter).Value = value;
                }
                if (value == null || (message != null && message.IsError()))
                {
                    log(string.Format("{0}: not a value of type {1}: {2} {3}", parameter.Name, parameter.DataType?.Name, text, message?.Description));
                    return 2;
                }
                ((IGPParameterEdit)parameter).Altered = true;
            }

            IGPMessages messages = new GPMessagesClass();
            try
            {
                // Execute is called without the tool's Validate being called first, and the cancel
                // tracker and environment manager are new and empty, unlike the host's
                // geoprocessor, which validates the parameters before it runs a tool.
                tool.Execute(parameters, new CancelTrackerClass(), new GPEnvironmentManagerClass(), messages);
            }
            catch (Exception ex)
            {
                messages.AddError(-1, "Execute threw " + ex.GetType().Name + ": " + ex.Message);
            }
            for (int i = 0; i < messages.Count; i++)
            {
                var message = messages.GetMessage(i);
                log(string.Format("  [{0}] {1}", message.IsError() ? "error" : message.IsWarning() ? "warning" : "message", message.Description));
            }
            return messages.MaxSeverity == esriGPMessageType.esriGPMessageTypeError ? 1 : 0;
        }
    }
}

// Stand-in for the host application (not the real program): finds the parts' plug-ins as the host
// does. The installer runs each class's registration function, which puts the class into the
// host's component categories; the host then creates what each category holds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Geoprocessing;

namespace Host
{
    public static class Plugins
    {
        /// <summary>The part assemblies, in dependency order; they sit next to Host.exe.</summary>
        public static readonly string[] Parts =
        {
            "ESRI.Solutions.LocationReferencing.Core", "ESRI.Solutions.Transportation.DataValidation.Core",
            "ESRI.Solutions.AdvancedLRS.Core", "ESRI.Solutions.RoadsAndHighways.Core",
            "ESRI.Solutions.Transportation.DataValidation.UI", "ESRI.Solutions.AdvancedLRS.UI",
            "ESRI.Solutions.RoadsAndHighways.UI",
        };

        public static readonly string[] ExtensionCategories = { "MxExtension", "GxExtensions" };
        public static readonly string[] CommandCategories = { "MxCommands", "GxCommands", "ControlsCommands", "GxDatabaseNewMenuCommands" };
        public static readonly string[] CommandBarCategories = { "MxCommandBars", "GxCommandBars" };
        /// <summary>Categories whose classes the stand-in lists but does not open (pages, catalog extensions).</summary>
        public static readonly string[] OtherCategories = { "LayerPropertyPages", "GxDatabaseExtensions" };

        public static readonly List<Assembly> Loaded = new List<Assembly>();
        public static readonly List<Type> Types = new List<Type>();

        /// <summary>Loads the parts and runs every registration function, as the installer does.</summary>
        public static void LoadAndRegister(Action<string> log)
        {
            foreach (var name in Parts)
            {
                Assembly assembly;
                try { assembly = Assembly.Load(name); }
                catch (Exception ex) { log("load failed: " + name + ": " + ex.Message); continue; }
                Loaded.Add(assembly);
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); log("some types of " + name + " do not load: " + ex.LoaderExceptions.FirstOrDefault()?.Message); }
                Types.AddRange(types);
                int registered = 0;
                foreach (var type in types.Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition))
                {
                    var register = type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.IsDefined(typeof(ComRegisterFunctionAttribute), false));
                    if (register == null) continue;
                    try { register.Invoke(null, new object[] { type }); registered++; }
                    catch (Exception ex) { log("registration failed: " + type.FullName + ": " + (ex.InnerException ?? ex).Message); }
                }
                log("loaded " + name + ": " + registered + " classes registered");
            }
        }

        /// <summary>The classes registered in the given categories, each once, in registration order.</summary>
        public static List<Type> Registered(params string[] categories)
        {
            var result = new List<Type>();
            foreach (var key in categories.SelectMany(c => ComponentCategories.Keys(c)))
            {
                Guid id;
                int open = key.LastIndexOf('{');
                if (open < 0 || !Guid.TryParse(key.Substring(open), out id)) continue;
                var type = Types.FirstOrDefault(t => t.IsClass && t.GUID == id && t.IsDefined(typeof(GuidAttribute), false));
                if (type != null && !result.Contains(type)) result.Add(type);
            }
            return result;
        }

        /// <summary>Creates a managed plug-in class; a class that wraps a native one cannot be created here.</summary>
        public static object Create(Type type, Action<string> log)
        {
            try
            {
                if (type.IsImport) throw new NotSupportedException("a wrapper of a native class (no COM here)");
                return Activator.CreateInstance(type);
            }
            catch (Exception ex)
            {
                log("cannot create " + type.FullName + ": " + ((ex as TargetInvocationException)?.InnerException ?? ex).Message);
                return null;
            }
        }

        /// <summary>The function factories of the parts (the managed ones; native wrappers are reported and skipped).</summary>
        public static List<IGPFunctionFactory> FunctionFactories(Action<string> log)
        {
            return Types.Where(t => t.IsClass && !t.IsAbstract && typeof(IGPFunctionFactory).IsAssignableFrom(t))
                .Select(t => Create(t, log) as IGPFunctionFactory).Where(f => f != null).ToList();
        }

        public static string ProgId(Type type)
        {
            var attribute = (ProgIdAttribute)Attribute.GetCustomAttribute(type, typeof(ProgIdAttribute));
            return attribute != null ? attribute.Value : type.FullName;
        }
    }
}

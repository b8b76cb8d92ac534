// Stand-in for the host application (not the real program): what the map application and the
// catalog application share: the caption and window, the started extensions (the application is
// their extension manager) and the commands created with it.
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;

namespace Host
{
    public abstract class ApplicationBase : IExtensionManager
    {
        public readonly List<IExtension> Extensions = new List<IExtension>();
        public readonly List<ICommandItem> Commands = new List<ICommandItem>();
        public Func<int> WindowHandle = () => 0;

        public int hWnd { get { return WindowHandle(); } }
        public string Caption { get; set; }

        /// <summary>Starts each extension registered in the categories with this application, as the host does at start.</summary>
        public void StartExtensions(string[] categories, Action<string> log)
        {
            foreach (var type in Plugins.Registered(categories))
            {
                var extension = Plugins.Create(type, log) as IExtension;
                if (extension == null) continue;
                try
                {
                    object initializationData = this;
                    extension.Startup(ref initializationData);
                    Extensions.Add(extension);
                    log("started extension " + type.FullName);
                }
                catch (Exception ex) { log("extension " + type.FullName + " failed to start: " + ex.Message); }
            }
        }

        /// <summary>As the host does on closing: each started extension shuts down.</summary>
        public void ShutdownExtensions(Action<string> log)
        {
            foreach (var extension in Extensions)
            {
                try { extension.Shutdown(); }
                catch (Exception ex) { log("extension " + extension.GetType().FullName + " failed to shut down: " + ex.Message); }
            }
        }

        public IExtension FindExtensionByCLSID(UID extensionCLSID)
        {
            Guid id;
            if (extensionCLSID == null) return null;
            if (!Guid.TryParse(Convert.ToString(extensionCLSID.Value), out id))
                return Extensions.Find(e => Plugins.ProgId(e.GetType()) == Convert.ToString(extensionCLSID.Value)) ?? FindExtensionByName(Convert.ToString(extensionCLSID.Value));
            return Extensions.Find(e => e.GetType().GUID == id);
        }

        public IExtension FindExtensionByName(string extensionName)
        {
            return Extensions.Find(e => { try { return e.Name == extensionName; } catch { return false; } });
        }

        public int ExtensionCount { get { return Extensions.Count; } }
        public IExtension get_Extension(int index) { return Extensions[index]; }

        /// <summary>By UID (class id or ProgID) or by name.</summary>
        public IExtension FindExtension(object nameOrID)
        {
            var uid = nameOrID as UID;
            return uid != null ? FindExtensionByCLSID(uid) : FindExtensionByName(Convert.ToString(nameOrID));
        }

        /// <summary>A command by its name, ProgID or class id (a UID or a string).</summary>
        public ICommandItem Find(object identifier)
        {
            var uid = identifier as UID;
            var id = Convert.ToString(uid != null ? uid.Value : identifier);
            return Commands.Find(c => c.Name == id || Plugins.ProgId(c.Command.GetType()) == id
                || string.Equals(c.Command.GetType().GUID.ToString("B"), id, StringComparison.OrdinalIgnoreCase));
        }
    }
}

// Stand-in for the host application (not the real program): its catalog side.
//   Host.exe catalog PATH                   the catalog window over the geodatabase at PATH
//   Host.exe catalog PATH --list            the tree and the toolbar, printed, without a window
//   Host.exe catalog PATH --close-after N   the window, closed by itself after N seconds
// PATH names a workspace of the stand-in's in-memory geodatabase: the one opened under that path
// in this process (empty when nothing in the process has filled it; nothing is kept on disk).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.SystemUI;

namespace Host
{
    public static class CatalogProgram
    {
        public static readonly string[] ExtensionCategories = { "GxExtensions" };
        public static readonly string[] CommandCategories = { "GxCommands", "GxDatabaseNewMenuCommands" };
        public static readonly string[] CommandBarCategories = { "GxCommandBars" };
        public static readonly string[] DatabaseExtensionCategories = { "GxDatabaseExtensions" };

        public static int Run(string[] args, Action<string> log)
        {
            if (args.Length == 0 || args[0].StartsWith("--"))
            {
                log("usage: Host.exe catalog PATH [--list | --close-after N]");
                return 2;
            }
            var app = new CatalogApplication();
            var menus = Start(app, new InMemoryWorkspaceFactoryClass().OpenFromFile(args[0], 0), log);
            if (args.Contains("--list"))
            {
                List(app.Root, 0, log);
                foreach (var item in app.Commands)
                    log(string.Format("command  {0}: \"{1}\" Enabled={2}", item.Command.GetType().Assembly.GetName().Name,
                        Program.Safe(() => item.Command.Caption), Program.Safe(() => item.Command.Enabled)));
                foreach (var menu in menus)
                    log(string.Format("menu     {0}: \"{1}\" {2} items", menu.GetType().Assembly.GetName().Name, Program.Safe(() => menu.Caption), Program.Safe(() => menu.ItemCount)));
            }
            else
            {
                int closeAfter = 0;
                int at = System.Array.IndexOf(args, "--close-after");
                if (at > 0 && at + 1 < args.Length) int.TryParse(args[at + 1], out closeAfter);
                Application.EnableVisualStyles();
                Application.Run(new CatalogForm(app, menus, closeAfter));
            }
            Shutdown(app, log);
            return 0;
        }

        /// <summary>
        /// Starts the catalog's extensions, opens its database extensions, creates its own commands and the
        /// registered commands and menus with the catalog application, and puts the geodatabase at the top
        /// of the tree, selected.
        /// </summary>
        public static List<IMenuDef> Start(CatalogApplication app, IWorkspace workspace, Action<string> log)
        {
            app.StartExtensions(ExtensionCategories, log);
            foreach (var type in Plugins.Registered(DatabaseExtensionCategories))
            {
                var extension = Plugins.Create(type, log) as IGxDatabaseExtension;
                if (extension == null) continue;
                extension.Catalog = app;
                app.DatabaseExtensions.Add(extension);
                log("opened catalog database extension " + type.FullName);
            }
            foreach (var command in CatalogObjectCommand.Of(app))
                app.Commands.Add(new CommandItem(command));
            foreach (var type in Plugins.Registered(CommandCategories))
            {
                var command = Plugins.Create(type, log) as ICommand;
                if (command == null) continue;
                try
                {
                    command.OnCreate(app);
                    app.Commands.Add(command as ICommandItem ?? new CommandItem(command));
                }
                catch (Exception ex) { log("command " + type.FullName + " failed in OnCreate: " + ex.Message); }
            }
            var menus = Plugins.Registered(CommandBarCategories).Select(t => Plugins.Create(t, log) as IMenuDef).Where(m => m != null).ToList();
            app.Root = new CatalogDatabase(app, workspace, log);
            app.SetLocation(app.Root, null);
            return menus;
        }

        /// <summary>The tree, one object a line, indented by depth.</summary>
        private static void List(IGxObject obj, int depth, Action<string> log)
        {
            log(new string(' ', 2 * depth) + "- " + Program.Safe(() => obj.Name) + " (" + obj.GetType().Name + ")");
            foreach (var child in CatalogApplication.Children(obj))
                List(child, depth + 1, log);
        }

        /// <summary>As the host does on closing: the tree's objects are let go, each started extension shuts down.</summary>
        public static void Shutdown(CatalogApplication app, Action<string> log)
        {
            app.Root.Release();
            foreach (var extension in app.DatabaseExtensions)
                (extension as IDisposable)?.Dispose();
            app.ShutdownExtensions(log);
        }
    }
}

// Stand-in for the host application (not the real program): starts the parts as the host does.
//   Host.exe                     the main window: a toolbar with the registered commands and tools
//   Host.exe --close-after N     the same window, closed by itself after N seconds (for CI)
//   Host.exe --list              what the toolbar would show, printed, without a window
//   Host.exe gp                  the tools that the function factories hand out
//   Host.exe gp TOOL name=value  runs one tool and prints its messages
//   Host.exe catalog PATH        the catalog window over a geodatabase (see CatalogProgram.cs)
// The licence stays in force: the stand-in's licence service refuses every request.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.SystemUI;

namespace Host
{
    public static class Program
    {
        /// <summary>What the host reported while starting; the window shows it too.</summary>
        public static readonly List<string> Lines = new List<string>();

        [STAThread]
        public static int Main(string[] args)
        {
            Action<string> log = line => { Console.WriteLine(line); Lines.Add(line); };
            Plugins.LoadAndRegister(log);
            if (args.Length > 0 && args[0] == "gp")
                return GpRunner.Run(args.Skip(1).ToArray(), log);
            if (args.Length > 0 && args[0] == "catalog")
                return CatalogProgram.Run(args.Skip(1).ToArray(), log);

            var app = new HostApplication();
            var menus = Start(app, log);
            if (args.Length > 0 && args[0] == "--list")
            {
                foreach (var extension in app.Extensions)
                    log(string.Format("extension {0}: \"{1}\"", extension.GetType().Assembly.GetName().Name, Safe(() => extension.Name)));
                foreach (var item in app.Commands)
                    log(string.Format("{0,-8} {1}: \"{2}\" Enabled={3}", item.Command is ITool ? "tool" : "command",
                        item.Command.GetType().Assembly.GetName().Name, Safe(() => item.Command.Caption), Safe(() => item.Command.Enabled)));
                foreach (var menu in menus)
                    log(string.Format("menu     {0}: \"{1}\" {2} items", menu.GetType().Assembly.GetName().Name, Safe(() => menu.Caption), Safe(() => menu.ItemCount)));
                foreach (var toolBar in app.ToolBars)
                {
                    var items = ToolBarItems.Of(toolBar);
                    log(string.Format("toolbar  {0}: \"{1}\" {2} items", toolBar.GetType().Assembly.GetName().Name, Safe(() => toolBar.Caption), items.Count));
                    foreach (var entry in items)
                    {
                        var item = app.Find(entry.Key);
                        log(string.Format("  {0}{1,-7} \"{2}\"", entry.Value ? "| " : "  ", item == null ? "-" : item.Command is IComboBox ? "combo" : item.Command is ITool ? "tool" : "command",
                            item == null ? entry.Key + " (not here)" : Safe(() => item.Command.Caption)));
                    }
                }
                foreach (var window in app.DockableWindows)
                    log(string.Format("window   {0}: \"{1}\"", window.Definition.GetType().Assembly.GetName().Name, Safe(() => window.Caption)));
                app.ShutdownExtensions(log);
                return 0;
            }
            int closeAfter = 0;
            if (args.Length > 1 && args[0] == "--close-after") int.TryParse(args[1], out closeAfter);
            Application.EnableVisualStyles();
            Application.Run(new MainForm(app, menus, closeAfter));
            app.ShutdownExtensions(log);
            return 0;
        }

        /// <summary>Starts the registered extensions, then creates the registered commands, tools and menus.</summary>
        public static List<IMenuDef> Start(HostApplication app, Action<string> log)
        {
            app.StartExtensions(Plugins.ExtensionCategories, log);
            app.CreateDockableWindows(log);
            foreach (var type in Plugins.Registered(Plugins.CommandCategories))
            {
                var command = Plugins.Create(type, log) as ICommand;
                if (command == null) continue;
                try
                {
                    command.OnCreate(command is IComboBox ? new HostComboBoxHook(app, (IComboBox)command) : (object)app);
                    app.Commands.Add(command as ICommandItem ?? new CommandItem(command));
                }
                catch (Exception ex) { log("command " + type.FullName + " failed in OnCreate: " + ex.Message); }
            }
            var bars = Plugins.Registered(Plugins.CommandBarCategories).Select(t => Plugins.Create(t, log)).Where(b => b != null).ToList();
            app.ToolBars.AddRange(bars.OfType<IToolBarDef>());
            foreach (var toolBar in app.ToolBars)
                ToolBarItems.Of(toolBar).ForEach(item => app.FindOrCreate(item.Key, log));
            var menus = bars.OfType<IMenuDef>().ToList();
            foreach (var type in Plugins.Registered(Plugins.OtherCategories))
                log("registered (not opened by the stand-in): " + type.FullName);
            ((HostDocument)app.Document).OnNewDocument();
            return menus;
        }

        public static string Safe<T>(Func<T> get)
        {
            try { return Convert.ToString(get()); }
            catch (Exception ex) { return "error (" + ex.GetType().Name + ": " + ex.Message + ")"; }
        }
    }
}

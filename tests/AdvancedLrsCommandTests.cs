using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.UI;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.Solutions.AdvancedLRS.UI.Forms;
using Xunit;

namespace ESRI.Solutions.Tests
{
    /// <summary>Part 003: catalog commands, the setup forms and wizard, and event lock tracking.</summary>
    [Collection(PreserializedResources.Name)]
    public class AdvancedLrsCommandTests : GdbTestBase
    {
        // The catalog items free their bitmap handles through gdi32 when finalized, which Mono lacks;
        // the tests keep them from being finalized.

        private static T Find<T>(Control form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// LRS setup wizard: in an empty geodatabase the general page ticks "create minimal schema";
        /// a valid name then leads to the minimal schema page with default names, numbered step 2 of 7.
        /// </summary>
        [Fact]
        public void LrsSetupWizardGoesFromGeneralPropertiesToTheMinimalSchemaPage()
        {
            using (var form = new AlrsSetupForm(new AlrsSetupController(_ws)))
            {
                var wizard = Find<ESRI.Solutions.AdvancedLRS.UI.Wizard.Wizard>(form, "wizard1");
                wizard.Next();
                Assert.Equal(0, wizard.PageIndex);
                wizard.Next();
                Assert.Equal(1, wizard.PageIndex);
                Assert.True(Find<CheckBox>(form, "chkCreateMinimalSchema").Checked);

                Find<TextBox>(form, "txtName").Text = "Roads-A 1";
                wizard.Next();
                Assert.Equal(2, wizard.PageIndex);
                Assert.Equal("Centerline", Find<TextBox>(form, "txtCenterlineFeatureClass").Text);
                Assert.Equal("Step 2 of 7", Find<ESRI.Solutions.AdvancedLRS.UI.Wizard.Header>(form, "header3").Title);

                wizard.Back();
                Assert.Equal(1, wizard.PageIndex);
            }
        }

        /// <summary>
        /// LRS Properties of the LRS selected in the Host's catalog (Main, whose network Roads has id 1):
        /// the properties form opens for it; Add Network on its Networks tab runs the network wizard, in
        /// which a network on the new feature class Streets gets the next free id, 2, and is listed.
        /// (New ALRS Network in the catalog opens the same wizard, but its OnClick first asks
        /// GxHelper.IsEditingInArcMap, whose Activator.CreateInstance(Type.GetTypeFromCLSID(..)) at
        /// GxHelper.cs:239 aborts the process under Mono; the properties form's OK and Apply reach the same
        /// call through GxHelper.UpdateConflictPreventionProperties, so the form is cancelled here.)
        /// </summary>
        [Fact]
        public void LrsPropertiesAddNetworkGivesASecondNetworkItsOwnId()
        {
            var app = HostStart.Catalog(StoredLrs().FeatureWorkspace);
            app.SetLocation(Host.CatalogApplication.Children(app.Root)[0], null);
            string title = null, listed = null;

            var answered = Driving(() => ((IGxObjectEdit)app.SelectedObject).EditProperties(0), form =>
            {
                if (form is LrsPropertiesForm2)
                {
                    var networks = Find<ListView>(form, "lvLrsDatasets").Items.Cast<ListViewItem>().ToList();
                    if (title != null)
                    {
                        listed = string.Join(" ", networks.Select(item => item.Text + ":" + ((Network)item.Tag).NetworkId));
                        return Find<Button>(form, "btnCancel").PerformClick;
                    }
                    title = form.Text;
                    var tabs = Find<TabControl>(form, "tabsLrsProperties");
                    tabs.SelectedTab = tabs.TabPages["tabPageNetworks"];
                    return Find<Button>(form, "btnAddNetwork").PerformClick;
                }
                if (form.GetType().Name != "CreateNetworkWizard") return null;
                var wizard = Find<ESRI.Solutions.AdvancedLRS.UI.Wizard.Wizard>(form, "wizard1");
                if (wizard.PageIndex == 0) Find<TextBox>(form, "txtFCName").Text = "Streets";
                return wizard.Next;
            });

            Assert.Equal(string.Format(ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.ValueALRSProperties, "Main"), title);
            Assert.Equal(new[] { ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.Question }, answered);
            Assert.Equal("Roads:1 Streets:2", listed);
            Host.CatalogProgram.Shutdown(app, line => { });
        }

        /// <summary>
        /// LRS setup wizard on a geodatabase holding the minimal schema (whose RouteId fields are text):
        /// the field mapping page maps every Route ID and lets the wizard go on to the locking page.
        /// </summary>
        [Fact]
        public void LrsSetupWizardPassesTheFieldMappingPageOnTheMinimalSchema()
        {
            // A registered workspace, so the classes' names open them again.
            _ws = (InMemoryWorkspace)new InMemoryWorkspaceFactoryClass().OpenFromFile("test" + Guid.NewGuid().ToString("N"), 0);
            Assert.True(new AlrsSetupController(_ws).CreateMinimalSchema(new ESRI.ArcGIS.Geometry.UnknownCoordinateSystemClass(),
                "Centerline", "CalibrationPoint", "Redline", "CenterlineSequence", 0.001, 0.001));
            using (var form = new AlrsSetupForm(new AlrsSetupController(_ws)))
            using (var answer = new ModalAnswer(DialogResult.OK))
            {
                var wizard = Find<ESRI.Solutions.AdvancedLRS.UI.Wizard.Wizard>(form, "wizard1");
                wizard.Next();
                wizard.Next();
                Find<TextBox>(form, "txtName").Text = "Roads";
                Find<CheckBox>(form, "chkCreateMinimalSchema").Checked = false;
                wizard.Next();
                wizard.Next();
                Assert.Equal(4, wizard.PageIndex);
                wizard.Next();
                Assert.Equal(5, wizard.PageIndex);
                Assert.Empty(answer.Titles);
            }
        }

        /// <summary>
        /// An edited event is tracked under its own event table for the route it is on; a lock of
        /// the current user in the current version covers it only if it is for that event table
        /// (or the whole route).
        /// </summary>
        [Fact]
        public void EventEditTracksItsRouteAndNeedsALockForItsEventTable()
        {
            var events = CreateFeatureClass("Pavement", ESRI.ArcGIS.Geometry.esriGeometryType.esriGeometryPolyline, Text("RouteId"));
            var lrs = new Lrs();
            var network = new Network { NetworkId = 3 };
            network.EventTables.Add(new EventTable { FeatureClassName = "PAVEMENT", RouteIdFieldName = "RouteId" });
            lrs.Networks.Add(network);
            var feature = events.CreateFeature();
            feature.set_Value(events.FindField("RouteId"), "R1");
            feature.Store();

            var enforcement = new EventEditingLockEnforcement();
            Assert.False(enforcement.EditExists());
            enforcement.ProcessEvent(new LrsFeatureLayer { Lrs = lrs }, feature);
            Assert.True(enforcement.EditExists());
            Assert.Equal(new[] { new RouteIdentity(3, "R1") }, enforcement.RoutesToLock);

            Func<string, string, RouteLockState[]> lockFor = (eventClass, version) => new[] { new RouteLockState(new RouteIdentity(3, "R1"),
                new[] { new RouteLock { NetworkId = 3, RouteId = "R1", LockUser = RouteLockState.GetWindowsUser(), LockVersion = version, EventFeatureClass = eventClass } }) };
            Assert.True(enforcement.IsUserOwnsAllRequiredLocks(lockFor("Pavement", "v1"), "v1"));
            Assert.True(enforcement.IsUserOwnsAllRequiredLocks(lockFor(null, "v1"), "v1"));
            Assert.False(enforcement.IsUserOwnsAllRequiredLocks(lockFor("Signs", "v1"), "v1"));
            Assert.False(enforcement.IsUserOwnsAllRequiredLocks(lockFor("Pavement", "v2"), "v1"));
        }

        /// <summary>
        /// Answers each modal form (a message box or dialog) that opens while it is in use with the
        /// given result, and records the forms' titles.
        /// </summary>
        internal sealed class ModalAnswer : IDisposable
        {
            public readonly List<string> Titles = new List<string>();
            private readonly DialogResult _result;
            public ModalAnswer(DialogResult result) { _result = result; Application.Idle += Answer; }
            private void Answer(object sender, EventArgs e)
            {
                foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
                {
                    Titles.Add(form.Text);
                    form.DialogResult = _result;
                    form.Close();
                }
            }
            public void Dispose() { Application.Idle -= Answer; }
        }

        /// <summary>
        /// Runs the action, which shows a modal form, while a timer works the modal form on top: the step
        /// given for it runs after the tick (it may show a further modal form); a form given no step (a
        /// message box) is answered No and its title recorded. A dialog still open after 30 s is closed.
        /// Gives the recorded titles.
        /// </summary>
        internal static List<string> Driving(Action show, Func<Form, Action> stepFor)
        {
            var answered = new List<string>();
            int ticks = 0;
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                    if (form == null) return;
                    var step = ++ticks < 300 ? stepFor(form) : form.Close;
                    if (step != null)
                    {
                        form.BeginInvoke(step);
                        return;
                    }
                    answered.Add(form.Text);
                    form.DialogResult = DialogResult.No;
                    form.Close();
                };
                timer.Start();
                show();
            }
            return answered;
        }

        private IFeatureLayer AddLayer(Host.HostApplication app, string name)
        {
            var layer = new FeatureLayerClass { FeatureClass = _ws.OpenFeatureClass(name), Name = name };
            ((IMxDocument)app.Document).FocusMap.AddLayer(layer);
            return layer;
        }

        /// <summary>
        /// Set Date Filter clicked in the Host over the map's route and centerline layers of the stored LRS:
        /// a date picked in its form filters the route layer, and the command's message then reports that
        /// date as the common date (the centerline layer, which has no date filter, does not spoil it).
        /// </summary>
        [Fact]
        public void DateFilterMessageReportsTheCommonDateOfTheDatedLayers()
        {
            var app = HostStart.Map();
            StoredLrs();
            AddLayer(app, "Routes");
            AddLayer(app, "Centerline");
            var command = app.Find("ESRI.Solutions.AdvancedLRS.UI.SetDateFilterCommand").Command;
            var date = new DateTime(2005, 6, 1);

            var answered = Driving(command.OnClick, form => form is SetDateFilterForm ? () =>
            {
                Find<RadioButton>(form, "radConcreteDate").Checked = true;
                Find<DateTimePicker>(form, "dtpCurrentDate").Value = date;
                Find<Button>(form, "buttonOK").PerformClick();
            } : (Action)null);

            Assert.Empty(answered);
            Assert.Equal(string.Format(ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.SetDateFilter_CommonDate, date), command.Message);
        }

        /// <summary>
        /// An event made on the map's event layer in the Host editor, on a conflict-prevention LRS whose
        /// route has no locks yet: stopping the edit operation asks whether to take the lock; declining
        /// aborts the operation.
        /// </summary>
        [Fact]
        public void LockableEditWithoutLocksPromptsForTheLock()
        {
            var lrs = StoredLrs();
            lrs.ConflictPreventionEnabled = true;
            Assert.True(new LrsRepository(_ws, "").Update(lrs));
            var app = HostStart.Map();
            var events = AddLayer(app, "LRSE_Pavement").FeatureClass;
            app.Editor.StartEditing(_ws);
            app.Editor.StartOperation();
            var feature = events.CreateFeature();
            feature.set_Value(events.FindField("RouteId"), "R1");
            feature.Store();

            using (var answer = new ModalAnswer(DialogResult.No))
            {
                app.Editor.StopOperation("Edit");
                Assert.Equal(new[] { "Acquire Lock Prompt" }, answer.Titles);
            }
            Assert.Equal(0, events.FeatureCount(null));
            app.Editor.StopEditing(false);
        }

        /// <summary>
        /// Renaming an LRS whose workspace lost its LRS tables fails; the error is shown in an error
        /// box (with no owner window here) and the item's shown name stays.
        /// </summary>
        [Fact]
        public void FailedRenameShowsAnErrorBox()
        {
            var gxLrs = new LrsGxObject { Lrs = new Lrs { Name = "Roads", FeatureWorkspace = _ws } };
            GC.SuppressFinalize(gxLrs);
            gxLrs.Attach(new Host.CatalogDatabase(new Host.CatalogApplication(), _ws, line => { }), null);

            using (var answer = new ModalAnswer(DialogResult.OK))
            {
                gxLrs.Rename("Highways");
                Assert.Equal(new[] { "Roads and Highways Error" }, answer.Titles);
            }
            Assert.NotEqual("Highways", gxLrs.Name);
        }
    }

    /// <summary>The stand-in host program's two sides as Host.exe starts them, the parts registered once.</summary>
    internal static class HostStart
    {
        private static readonly Lazy<bool> Registered = new Lazy<bool>(() => { if (Host.Plugins.Loaded.Count == 0) Host.Plugins.LoadAndRegister(line => { }); return true; });

        /// <summary>The application of the map: extensions, dockable windows, commands, toolbars, a new document.</summary>
        internal static Host.HostApplication Map()
        {
            Assert.True(Registered.Value);
            var app = new Host.HostApplication();
            Host.Program.Start(app, line => { });
            return app;
        }

        /// <summary>The catalog over the workspace: its extensions and commands, the workspace at the top of the tree.</summary>
        internal static Host.CatalogApplication Catalog(IFeatureWorkspace workspace)
        {
            Assert.True(Registered.Value);
            var app = new Host.CatalogApplication();
            Host.CatalogProgram.Start(app, (IWorkspace)workspace, line => { });
            return app;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.CatalogUI;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.SystemUI;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.UI;
using ESRI.Solutions.AdvancedLRS.UI.Commands;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.Forms;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;
using Xunit;

namespace ESRI.Solutions.Tests
{
    /// <summary>Part 003: catalog commands, the setup forms and wizard, and event lock tracking.</summary>
    [Collection(PreserializedResources.Name)]
    public class AdvancedLrsCommandTests : GdbTestBase
    {
        // The catalog items free their bitmap handles through gdi32 when finalized, which Mono lacks;
        // the tests keep them from being finalized.

        private class ItemDef : IItemDef { public string ID { get; set; } public bool Group { get; set; } public int SubType { get; set; } }

        /// <summary>With no product registered, the LRS context menu keeps New, Add Networks and Properties.</summary>
        [Fact]
        public void LrsMenuKeepsNewAddNetworksAndPropertiesWithNoProductRegistered()
        {
            var menu = new LrsGxObjectMenu();
            var ids = Enumerable.Range(0, menu.ItemCount).Select(i => { var item = new ItemDef(); menu.GetItemInfo(i, item); return item.ID; }).ToList();
            Assert.Contains("esriCatalogUI.FileNewMenu", ids);
            Assert.Contains("{76789EC2-5E53-47BF-98EA-A22BFCD93DBB}", ids);
            Assert.Contains("esriCatalogUI.PropertiesMenuItem", ids);
        }

        /// <summary>
        /// LRS Properties with no product registered: the properties form opens for the LRS (it is
        /// closed here once shown). The catalog database parent is stood for by its cached workspace.
        /// </summary>
        [Fact]
        public void LrsPropertiesFormOpensWithNoProductRegistered()
        {
            new AlrsSetupController(_ws).CreateMinimalSchema(new ESRI.ArcGIS.Geometry.UnknownCoordinateSystemClass(), "Centerline", "CalibrationPoint", "Redline", "CenterlineSequence", 0.001, 0.001);
            var gxLrs = new LrsGxObject { Lrs = new Lrs { Name = "Roads", FeatureWorkspace = _ws, CenterlineFCName = "Centerline" } };
            GC.SuppressFinalize(gxLrs);
            typeof(LrsGxObject).GetField("_featureWorkspace", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(gxLrs, _ws);
            string shown = null;
            EventHandler closeShown = (sender, e) =>
            {
                foreach (var form in Application.OpenForms.Cast<Form>().ToList()) { shown = shown ?? form.GetType().Name + ": " + form.Text; form.Close(); }
            };
            Application.Idle += closeShown;
            try { gxLrs.EditProperties(0); }
            finally { Application.Idle -= closeShown; }
            Assert.Equal("LrsPropertiesForm2: " + string.Format(ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.ValueALRSProperties, "Roads"), shown);
        }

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
        /// Network wizard: the general page of a new network in an LRS that has network 1 gives the
        /// new network the next free id, 2.
        /// </summary>
        [Fact]
        public void NetworkWizardGivesASecondNetworkItsOwnId()
        {
            Assert.True(new AlrsSetupController(_ws).CreateMinimalSchema(new ESRI.ArcGIS.Geometry.UnknownCoordinateSystemClass(),
                "Centerline", "CalibrationPoint", "Redline", "CenterlineSequence", 0.001, 0.001));
            var lrs = new Lrs { FeatureWorkspace = _ws, CenterlineFCName = "Centerline" };
            lrs.Networks.Add(new Network { NetworkId = 1, Name = "Roads" });
            new DomainManager((IFeatureWorkspace)_ws).UpdateCodedValue("dLRSNetworks", 1, "Roads");
            var model = new NetworkPropertiesModel { IsNewNetwork = true, LRS = lrs, SiblingNetworks = lrs.Networks };
            const System.Reflection.BindingFlags nonPublic = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            var ui = typeof(NetworkPropertiesModel).Assembly;
            var controller = Activator.CreateInstance(ui.GetType("ESRI.Solutions.AdvancedLRS.UI.NetworkPropertiesController"), nonPublic, null, new object[] { model, null }, null);
            using (var form = (Form)Activator.CreateInstance(ui.GetType("ESRI.Solutions.AdvancedLRS.UI.CreateNetworkWizard"), nonPublic, null, new[] { controller }, null))
            {
                var wizard = Find<ESRI.Solutions.AdvancedLRS.UI.Wizard.Wizard>(form, "wizard1");
                wizard.Next();
                Find<TextBox>(form, "txtFCName").Text = "Streets";
                wizard.Next();

                Assert.Equal(1, wizard.PageIndex);
                Assert.Equal(2, model.ResultedNetwork.NetworkId);
            }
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

        /// <summary>The item ids of the menu the host finds (registered as a catalog command bar) for a menu id.</summary>
        private static List<string> MenuItems(UID menuId)
        {
            var type = typeof(LrsGxObject).Assembly.GetTypes().Single(t => t.GUID == new Guid((string)menuId.Value) && t.IsDefined(typeof(GuidAttribute), false));
            type.GetMethods(BindingFlags.Static | BindingFlags.NonPublic).Single(m => m.IsDefined(typeof(ComRegisterFunctionAttribute), false)).Invoke(null, new object[] { type });
            Assert.Contains(string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", type.GUID), ComponentCategories.Keys("GxCommandBars"));
            var menu = (IMenuDef)Activator.CreateInstance(type);
            var items = new List<string>();
            for (int i = 0; i < menu.ItemCount; i++)
            {
                var item = new CommandItemDef();
                menu.GetItemInfo(i, item);
                items.Add(item.ID.ToLowerInvariant());
            }
            return items;
        }

        private class CommandItemDef : IItemDef
        {
            public string ID { get; set; }
            public bool Group { get; set; }
            public int SubType { get; set; }
        }

        private static string IdOf(Type command) { return "{" + command.GUID.ToString() + "}"; }

        /// <summary>
        /// An LRS below schema 10 gets the upgrade menu, which holds Upgrade LRS (enabled in the
        /// catalog, with its caption); a network's New menu holds LRS Event and LRS Intersection Class,
        /// and the menu of a network without a schema version lists that New menu.
        /// </summary>
        [Fact]
        public void CatalogMenusHoldTheUpgradeAndNewNetworkItemCommands()
        {
            var gxLrs = new LrsGxObject { Lrs = new Lrs { SchemaVersion = "4" } };
            var gxNetwork = new LrsGxNetwork { LrsNetwork = new Network { NetworkId = 1 } };
            GC.SuppressFinalize(gxLrs);
            GC.SuppressFinalize(gxNetwork);

            Assert.Contains(IdOf(typeof(UpgradeLrsCommand)), MenuItems(gxLrs.ContextMenu));
            var upgrade = new UpgradeLrsCommand();
            upgrade.OnCreate(new Host.CatalogApplication());
            Assert.True(upgrade.Enabled);
            Assert.Equal("Upgrade ALRS", upgrade.Caption);

            Assert.Equal(new[] { IdOf(typeof(NewLrsEventCommand)), IdOf(typeof(NewIntersectionFeatureClassCommand)) }, MenuItems(gxNetwork.NewMenu));
            Assert.Contains("esricatalogui.filenewmenu", MenuItems(gxNetwork.ContextMenu));
        }

        private static IAdvancedLrsExtension StartExtension(Host.HostApplication app)
        {
            IExtension extension = new RoadsAndHighwaysExtension();
            object initializationData = app;
            extension.Startup(ref initializationData);
            app.Extensions.Add(extension);
            return (IAdvancedLrsExtension)extension;
        }

        /// <summary>
        /// Set Date Filter's message reports the date the route layer is filtered to; the centerline
        /// layer, which has no date filter, does not spoil the common date.
        /// </summary>
        [Fact]
        public void DateFilterMessageReportsTheCommonDateOfTheDatedLayers()
        {
            var app = new Host.HostApplication();
            var layers = StartExtension(app).MxDocumentEventsHandler.LrsLayers;
            var network = new Network { NetworkId = 1, FromDateFieldName = "FromDate", ToDateFieldName = "ToDate" };
            var routes = new LrsFeatureLayer { Network = network, EntityType = LrsEntityType.Network,
                FeatureLayer = new FeatureLayerClass { FeatureClass = Routes() } };
            var date = new DateTime(2005, 6, 1);
            HelperMethods.SetDateFilter(routes, date);
            layers.Add(routes);
            layers.Add(new LrsFeatureLayer { EntityType = LrsEntityType.Centerline,
                FeatureLayer = new FeatureLayerClass { FeatureClass = CreateFeatureClass("Centerline", ESRI.ArcGIS.Geometry.esriGeometryType.esriGeometryPolyline) } });

            var command = new SetDateTimeFilterCommand();
            command.OnCreate(app);
            Assert.Equal(string.Format("Common date: {0}", date), command.Message);
        }

        /// <summary>
        /// An edit of an event on a conflict-prevention LRS whose route has no locks yet asks whether
        /// to take the lock; declining aborts the edit operation.
        /// </summary>
        [Fact]
        public void LockableEditWithoutLocksPromptsForTheLock()
        {
            new AdvancedLrsDataset(_ws).CreateLrsTables();
            var events = CreateFeatureClass("Pavement", ESRI.ArcGIS.Geometry.esriGeometryType.esriGeometryPolyline, Text("RouteId"));
            var network = new Network { NetworkId = 3, Name = "Roads" };
            network.EventTables.Add(new EventTable { Name = "Pavement", FeatureClassName = "Pavement", RouteIdFieldName = "RouteId" });
            var lrs = new Lrs { Name = "L", FeatureWorkspace = _ws, SchemaVersion = "10", ConflictPreventionEnabled = true };
            lrs.Networks.Add(network);
            Assert.True(new LrsRepository(_ws, "").Add(lrs));
            var app = new Host.HostApplication();
            StartExtension(app).MxDocumentEventsHandler.LrsLayers.Add(new LrsFeatureLayer { Lrs = lrs, Network = network, EventTable = network.EventTables[0],
                EntityType = LrsEntityType.Event, FeatureLayer = new FeatureLayerClass { FeatureClass = events } });
            app.Editor.StartEditing(_ws);
            app.Editor.StartOperation();
            var feature = events.CreateFeature();
            feature.set_Value(events.FindField("RouteId"), "R1");
            feature.Store();

            using (var answer = new ModalAnswer(DialogResult.No))
            {
                app.Editor.StopOperation("Edit");
                Assert.Single(answer.Titles);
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
}

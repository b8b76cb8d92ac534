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

        /// <summary>The stand-in host as a catalog application that lists its extensions.</summary>
        private class CatalogHost : Host.HostApplication, IGxApplication, IExtensionManager
        {
            public IGxObject Selected;
            public IGxCatalog Catalog { get { return null; } }
            public IGxObject SelectedObject { get { return Selected; } }
            public IGxView View { get { return null; } }
            public int ExtensionCount { get { return Extensions.Count; } }
            public IExtension get_Extension(int index) { return Extensions[index]; }
            public IExtension FindExtension(object nameOrID) { return null; }
        }

        /// <summary>
        /// The LRS commands that need the extension stay disabled in a catalog host whose LRS
        /// extension is started but unlicensed, even with a base network selected.
        /// </summary>
        [Fact]
        public void ExtensionGatedCommandsStayDisabledWhileTheLicenceIsRefused()
        {
            var app = new CatalogHost();
            IExtension extension = new RoadsAndHighwaysExtension();
            object initializationData = app;
            extension.Startup(ref initializationData);
            app.Extensions.Add(extension);
            app.Selected = new LrsGxNetwork { LrsNetwork = new Network { NetworkId = 1 } };
            GC.SuppressFinalize(app.Selected);
            try
            {
                foreach (ICommand command in new ICommand[] { new NewLrsCommand(), new NewAlrsNetworkCommand(), new NewLrsEventCommand(),
                    new NewIntersectionFeatureClassCommand(), new LoadRoutesCommand(), new RegenerateShapesCommand(),
                    new IdentifyMeasuresTool(), new SetDateTimeFilterCommand() })
                {
                    command.OnCreate(app);
                    Assert.False(command.Enabled, command.GetType().Name);
                }
            }
            finally { extension.Shutdown(); }
        }

        /// <summary>Regenerate Event Shapes is offered for a selected event that cannot span routes, and only for that.</summary>
        [Fact]
        public void RegenerateEventShapesIsEnabledOnlyForAnEventThatCannotSpanRoutes()
        {
            var app = new CatalogHost();
            var command = new RegenerateEventShapesCommand();
            command.OnCreate(app);
            Assert.False(command.Enabled);

            var gxEvent = new LrsGxEvent { LrsEventTable = new EventTable { Name = "Pavement", IsLocal = true } };
            GC.SuppressFinalize(gxEvent);
            app.Selected = gxEvent;
            Assert.True(command.Enabled);
            gxEvent.LrsEventTable.CanSpanRoutes = true;
            Assert.False(command.Enabled);

            command = new RegenerateEventShapesCommand();
            command.OnCreate(new Host.HostApplication());
            Assert.False(command.Enabled);
        }

        /// <summary>
        /// The 003 setup forms and pages build from their designer code and per-form resources
        /// (a missing .resx entry throws MissingManifestResourceException here).
        /// </summary>
        [Fact]
        public void SetupFormsConstructWithTheirResources()
        {
            var types = new[] { typeof(NetworkPropertiesForm), typeof(EditLogPropertiesForm),
                typeof(RouteDuplicatesForm), typeof(DynSegLayerWarningForm), typeof(FieldMappingForm),
                typeof(EventBehaviorRulesPropertyPage), typeof(EventDefinitionNamePropertyPage), typeof(EventDerivedNetworkFieldsPropertyPage),
                typeof(EventFeatureClassFieldsPropertyPage), typeof(EventLateralOffsetPropertyPage), typeof(EventReferentLocationFieldsPropertyPage),
                typeof(EventStationingFieldsPropertyPage), typeof(IntersectionClassGeneralPropertyPage), typeof(IntersectionIntersectionPropertyPage) };
            foreach (var type in types)
                using ((IDisposable)Activator.CreateInstance(type)) { }

            using (new AlrsSetupForm(new AlrsSetupController(_ws))) { }
            using (new SetDateFilterForm(new System.Collections.Generic.List<LrsFeatureLayer>(), null)) { }
            var wizardType = typeof(AlrsSetupForm).Assembly.GetType("ESRI.Solutions.AdvancedLRS.UI.CreateNetworkWizard");
            using ((IDisposable)Activator.CreateInstance(wizardType, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
                null, new object[] { null }, null)) { }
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
            upgrade.OnCreate(new CatalogHost());
            Assert.True(upgrade.Enabled);
            Assert.Equal("Upgrade ALRS", upgrade.Caption);

            Assert.Equal(new[] { IdOf(typeof(NewLrsEventCommand)), IdOf(typeof(NewIntersectionFeatureClassCommand)) }, MenuItems(gxNetwork.NewMenu));
            Assert.Contains("esricatalogui.filenewmenu", MenuItems(gxNetwork.ContextMenu));
        }

        /// <summary>The stand-in host as a map application that lists its extensions.</summary>
        private class MapHost : Host.HostApplication, IExtensionManager
        {
            public int ExtensionCount { get { return Extensions.Count; } }
            public IExtension get_Extension(int index) { return Extensions[index]; }
            public IExtension FindExtension(object nameOrID) { return null; }
        }

        private static IAdvancedLrsExtension StartExtension(MapHost app)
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
            var app = new MapHost();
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

        /// <summary>The editor as the listener sees it: its edit workspace, feature and operation events.</summary>
        private class Editor : IEditor, IEditEvents_Event, IEditEvents2_Event
        {
            public IWorkspace EditWorkspace { get; set; }
            public bool Aborted;
            public esriEditState EditState { get { return esriEditState.esriStateEditing; } }
            public void StartOperation() { }
            public void StopOperation(string menuText) { BeforeStopOperation(); }
            public void AbortOperation() { Aborted = true; }
            public ESRI.ArcGIS.Display.IScreenDisplay Display { get { return null; } }
            public int SelectionCount { get { return 0; } }
            public IEnumFeature EditSelection { get { return null; } }
            public void InvertAgent(ESRI.ArcGIS.Geometry.IPoint location, int hdc) { }
            public void Change(IObject obj) { OnChangeFeature(obj); }
            public event IEditEvents_OnStartEditingEventHandler OnStartEditing;
            public event IEditEvents_OnStopEditingEventHandler OnStopEditing;
            public event IEditEvents_OnChangeFeatureEventHandler OnChangeFeature;
            public event IEditEvents_OnCreateFeatureEventHandler OnCreateFeature;
            public event IEditEvents_OnDeleteFeatureEventHandler OnDeleteFeature;
            public event IEditEvents_OnUndoEventHandler OnUndo;
            public event IEditEvents_OnRedoEventHandler OnRedo;
            public event IEditEvents_OnSelectionChangedEventHandler OnSelectionChanged;
            public event IEditEvents2_BeforeStopOperationEventHandler BeforeStopOperation;
            public event IEditEvents2_OnStartOperationEventHandler OnStartOperation;
            public event IEditEvents2_OnStopOperationEventHandler OnStopOperation;
            public event IEditEvents2_OnSaveEditsEventHandler OnSaveEdits;
            public event IEditEvents2_BeforeStopEditingEventHandler BeforeStopEditing;
            public event IEditEvents2_OnVertexMovedEventHandler OnVertexMoved;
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
            var app = new MapHost();
            StartExtension(app).MxDocumentEventsHandler.LrsLayers.Add(new LrsFeatureLayer { Lrs = lrs, Network = network, EventTable = network.EventTables[0],
                EntityType = LrsEntityType.Event, FeatureLayer = new FeatureLayerClass { FeatureClass = events } });
            var editor = new Editor { EditWorkspace = _ws };
            new FeatureEditListener(editor, app.GetAdvancedLrsExtension()).Start();
            var feature = events.CreateFeature();
            feature.set_Value(events.FindField("RouteId"), "R1");
            feature.Store();

            editor.Change(feature);
            using (var answer = new ModalAnswer(DialogResult.No))
            {
                editor.StopOperation("Edit");
                Assert.Single(answer.Titles);
            }
            Assert.True(editor.Aborted);
        }

        /// <summary>The catalog's database item an LRS item hangs under.</summary>
        private class GxDatabase : IGxObject, IGxDatabase
        {
            public IWorkspace Workspace { get; set; }
            public IWorkspaceName WorkspaceName { get; set; }
            public bool IsConnected { get { return true; } }
            public bool IsRemoteDatabase { get { return false; } }
            public void Attach(IGxObject Parent, IGxCatalog pCatalog) { }
            public string BaseName { get { return Name; } }
            public string Category { get { return "File Geodatabase"; } }
            public UID ClassID { get { return null; } }
            public void Detach() { }
            public string FullName { get { return Name; } }
            public IName InternalObjectName { get { return null; } }
            public bool IsValid { get { return true; } }
            public string Name { get { return "test.gdb"; } }
            public IGxObject Parent { get { return null; } }
            public void Refresh() { }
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
            gxLrs.Attach(new GxDatabase { Workspace = _ws }, null);

            using (var answer = new ModalAnswer(DialogResult.OK))
            {
                gxLrs.Rename("Highways");
                Assert.Equal(new[] { "Roads and Highways Error" }, answer.Titles);
            }
            Assert.NotEqual("Highways", gxLrs.Name);
        }
    }
}

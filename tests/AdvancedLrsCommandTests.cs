using System;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.CatalogUI;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.SystemUI;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.UI;
using ESRI.Solutions.AdvancedLRS.UI.Commands;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.Solutions.AdvancedLRS.UI.Forms;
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
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.UI;
using ESRI.Solutions.AdvancedLRS.UI.Forms;
using System.Windows.Forms;
using Xunit;

namespace ESRI.Solutions.Tests
{
    /// <summary>Part 003: the setup controllers' creation jobs (minimal schema, intersection class, event feature class).</summary>
    [Collection(PreserializedResources.Name)]
    public class AdvancedLrsSetupTests : GdbTestBase
    {
        private bool Exists(string name, esriDatasetType type)
        {
            return ((IWorkspace2)_ws).get_NameExists(type, name);
        }

        private bool CreateSchema(AlrsSetupController controller)
        {
            return controller.CreateMinimalSchema(new UnknownCoordinateSystemClass(), "Centerline", "CalibrationPoint", "Redline", "CenterlineSequence", 0.001, 0.001);
        }

        /// <summary>
        /// Network setup: the minimal schema is a Z-enabled centerline with a GUID CenterlineId, calibration
        /// points with measures, a redline class and a plain centerline sequence table, plus the two LRS domains.
        /// </summary>
        [Fact]
        public void MinimalSchemaCreatesTheFourLrsDatasetsAndDomains()
        {
            Assert.True(CreateSchema(new AlrsSetupController(_ws)));

            var centerline = _ws.OpenFeatureClass("Centerline");
            Assert.Equal(esriFieldType.esriFieldTypeGUID, centerline.Fields.get_Field(centerline.FindField("CenterlineId")).Type);
            Assert.True(centerline.Fields.get_Field(centerline.FindField(centerline.ShapeFieldName)).GeometryDef.HasZ);
            var calibration = _ws.OpenFeatureClass("CalibrationPoint");
            Assert.Equal(esriGeometryType.esriGeometryPoint, calibration.ShapeType);
            Assert.True(calibration.FindField("Measure") >= 0);
            Assert.True(_ws.OpenFeatureClass("Redline").FindField("ActivityType") >= 0);
            Assert.True(Exists("CenterlineSequence", esriDatasetType.esriDTTable));
            var domains = new DomainManager((IFeatureWorkspace)_ws);
            Assert.True(domains.IsDomainExists("dLRSNetworks"));
            Assert.True(domains.IsDomainExists("dActivityType"));
        }

        /// <summary>Undoing the minimal schema deletes only what it created: a centerline class that was there before stays.</summary>
        [Fact]
        public void DeletingTheMinimalSchemaKeepsAPreexistingDataset()
        {
            CreateFeatureClass("Centerline", esriGeometryType.esriGeometryPolyline);
            var controller = new AlrsSetupController(_ws);
            Assert.True(CreateSchema(controller));

            Assert.True(controller.DeleteMinimalSchema());
            Assert.True(Exists("Centerline", esriDatasetType.esriDTFeatureClass));
            Assert.False(Exists("CalibrationPoint", esriDatasetType.esriDTFeatureClass));
            Assert.False(Exists("CenterlineSequence", esriDatasetType.esriDTTable));
            Assert.False(new DomainManager((IFeatureWorkspace)_ws).IsDomainExists("dLRSNetworks"));
        }

        private Network RoutesNetwork(Lrs lrs)
        {
            var network = new Network { NetworkId = 1, Name = "Roads", PersistedFeatureClassName = "Routes", PersistedFeatureClassRouteIdFieldName = "RouteId",
                FromDateFieldName = "FromDate", ToDateFieldName = "ToDate",
                RouteFieldNames = new List<NetworkFieldName> { new NetworkFieldName { Name = "RouteId" } } };
            lrs.Networks.Add(network);
            return network;
        }

        /// <summary>
        /// Intersection class setup with deferred generation: the point feature class is created under the
        /// validated class name with the default field names (and a measure field), and left empty.
        /// </summary>
        [Fact]
        public void IntersectionClassSetupCreatesAnEmptyPointClassWithDefaultFields()
        {
            // A street crosses the route: generation, if not deferred, would intersect the two.
            Routes("R1", Measured(0, 0, 100), Y2000, null);
            Insert(CreateFeatureClass("Streets", esriGeometryType.esriGeometryPolyline, Text("Name")), AdvancedLrsCoreTests.Polyline(new double[] { 50, -50, 50, 50 }), "Name", "Main St");
            var lrs = new Lrs { FeatureWorkspace = _ws, SchemaVersion = "10" };
            RoutesNetwork(lrs);
            var controller = new IntersectionClassSetupController(lrs, null, null) { DeferIntersectionPointGeneration = true };
            controller.IntersectionClass.Name = "Crossings";
            controller.IntersectionClass.IntersectingFeatureClassNames.Add(new IntersectingFeatureClassProperties { FeatureClassName = "Streets", IdFieldName = "OBJECTID", DescriptionFieldName = "Name" });

            Assert.True(controller.CreateIntersectionFeatureClass(true, null));

            var ic = controller.IntersectionClass;
            var fc = _ws.OpenFeatureClass(ic.FeatureClassName);
            Assert.Equal(esriGeometryType.esriGeometryPoint, fc.ShapeType);
            Assert.Equal(0, fc.FeatureCount(null));
            foreach (var name in new[] { ic.IntersectionIdFieldName, ic.RouteIdFieldName, ic.FromDateFieldName, ic.ToDateFieldName, ic.MeasureFieldName })
                Assert.True(fc.FindField(name) >= 0, name);
            Assert.Equal("Measure", ic.MeasureFieldName);
            Assert.Equal(esriFieldType.esriFieldTypeString, fc.Fields.get_Field(fc.FindField(ic.RouteIdFieldName)).Type);
        }

        /// <summary>An intersection feature class name already taken is not overwritten: a name is derived from the class name instead.</summary>
        [Fact]
        public void IntersectionClassSetupDoesNotReuseATakenFeatureClassName()
        {
            Routes("R1", Measured(0, 0, 100), Y2000, null);
            var lrs = new Lrs { FeatureWorkspace = _ws, SchemaVersion = "10" };
            RoutesNetwork(lrs);
            var controller = new IntersectionClassSetupController(lrs, null, null) { DeferIntersectionPointGeneration = true };
            controller.IntersectionClass.Name = "Crossings";
            controller.IntersectionClass.FeatureClassName = "Routes";

            Assert.True(controller.CreateIntersectionFeatureClass(false, null));

            Assert.NotEqual("Routes", controller.IntersectionClass.FeatureClassName);
            Assert.Equal("", controller.IntersectionClass.MeasureFieldName);
            Assert.Equal(1, _ws.OpenFeatureClass("Routes").FeatureCount(null));
        }

        /// <summary>
        /// New LRS Event on network Roads selected in the Host's catalog, as a line event on a new feature
        /// class: Next through the event wizard creates the class, an empty M-aware polyline class with the
        /// event's id, route id, date, measure and location error fields. The test starts with the steps of
        /// NewLrsEventCommand.OnClick just past its GxHelper.IsEditingInArcMap, whose
        /// Activator.CreateInstance(Type.GetTypeFromCLSID(..)) (GxHelper.cs:239) aborts the process under
        /// Mono. The wizard then saves the LRS with the event, which serializes the event's table name
        /// through PersistStream.Save; its Marshal.ReleaseComObject (PersistStream.cs:212) throws here, so
        /// the save ends in an error box, which is answered.
        /// </summary>
        [Fact]
        public void EventSetupCreatesTheEventFeatureClass()
        {
            var app = HostStart.Catalog(StoredLrs().FeatureWorkspace);
            app.SetLocation(Host.CatalogApplication.Children(Host.CatalogApplication.Children(app.Root)[0])[0], null);
            var gxNetwork = (LrsGxNetwork)app.SelectedObject;
            var lrs = ((LrsGxObject)gxNetwork.Parent).Lrs;
            var form = new EventSetupForm(new EventSetupController(lrs, gxNetwork.LrsNetwork, new LrsRepository(_ws, lrs.UserSchemaPrefix), null));

            AdvancedLrsCommandTests.Driving(() => form.ShowDialog(), shown =>
            {
                if (shown != form) return null;
                var wizard = (ESRI.Solutions.AdvancedLRS.UI.Wizard.Wizard)form.Controls.Find("wizard1", true).Single();
                if (wizard.Page.Name == "wizardPageNormalEvent")
                    ((TextBox)form.Controls.Find("txtNewFeatureClassName", true).Single()).Text = "LRSE_Surface";
                if (wizard.Page.Name == "wizardPageEventFields")
                    ((RadioButton)form.Controls.Find("rbLineEvent", true).Single()).Checked = true;
                return wizard.Next;
            });

            var fc = _ws.OpenFeatureClass("LRSE_Surface");
            Assert.Equal(0, fc.FeatureCount(null));
            Assert.Equal(esriGeometryType.esriGeometryPolyline, fc.ShapeType);
            Assert.True(fc.Fields.get_Field(fc.FindField(fc.ShapeFieldName)).GeometryDef.HasM);
            Assert.Equal(new[] { "OBJECTID", "SHAPE", "FromDate", "ToDate", "EventId", "RouteId", "FromMeasure", "ToMeasure", "LocError" },
                Enumerable.Range(0, fc.Fields.FieldCount).Select(i => fc.Fields.get_Field(i).Name));
            Host.CatalogProgram.Shutdown(app, line => { });
        }

        private IFeatureClass ZRoutesClass(string name)
        {
            var geometryDef = new GeometryDefClass();
            geometryDef.GeometryType_2 = esriGeometryType.esriGeometryPolyline;
            geometryDef.HasM_2 = true;
            geometryDef.HasZ_2 = true;
            geometryDef.SpatialReference_2 = ((IGeoDataset)_ws.OpenFeatureClass("Centerline")).SpatialReference;
            var fields = Fields(Text("RouteId"), Date("FromDate"), Date("ToDate"));
            fields.AddField(GenericUtils.CreateField("SHAPE", esriFieldType.esriFieldTypeGeometry, 0, geometryDef));
            return _ws.CreateFeatureClass(name, fields, null, null, esriFeatureType.esriFTSimple, "SHAPE", "");
        }

        private LoadRoutesController LoadRoutesSetup(out Network network, params object[] routeIdAndShape)
        {
            // A registered workspace, so the browse dialog lists its classes.
            _ws = (InMemoryWorkspace)new InMemoryWorkspaceFactoryClass().OpenFromFile("test" + Guid.NewGuid().ToString("N"), 0);
            new AdvancedLrsDataset(_ws).CreateLrsTables();
            Assert.True(CreateSchema(new AlrsSetupController(_ws)));
            ZRoutesClass("Routes");
            var source = ZRoutesClass("Source");
            for (int i = 0; i < routeIdAndShape.Length; i += 2)
                Insert(source, (IGeometry)routeIdAndShape[i + 1], "RouteId", routeIdAndShape[i], "FromDate", Y2000);
            var lrs = new Lrs { FeatureWorkspace = _ws, SchemaVersion = "10", CenterlineFCName = "Centerline", CalibrationPointFCName = "CalibrationPoint",
                RedlineFCName = "Redline", CenterlineSequenceTableName = "CenterlineSequence" };
            network = RoutesNetwork(lrs);
            return new LoadRoutesController(lrs);
        }

        /// <summary>
        /// Load Routes as the user runs it: the browse button's dialog picks Source, the form fills its
        /// field lists from it, Load is pressed. Message boxes are answered with their first button (Yes,
        /// OK); their texts are returned.
        /// The calibration options dialog is confirmed with OK.
        /// </summary>
        private List<string> LoadThroughTheForm(BasicLoadRoutesController controller, Network network)
        {
            var shown = new List<string>();
            using (var form = new LoadRoutesForm(controller, network))
            using (var timer = new Timer { Interval = 100 })
            {
                form.Show();
                timer.Tick += (s, e) =>
                {
                    foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
                    {
                        if (dialog is CalibrationOptionsForm)
                            ((Button)dialog.Controls.Find("btnOK", true).Single()).PerformClick();
                        else if (dialog.Name == "GxDialog")
                        {
                            var list = (ListBox)dialog.Controls.Find("lstObjects", true).Single();
                            list.SelectedItem = list.Items.Cast<object>().Single(i => i.ToString() == System.IO.Path.Combine(_ws.PathName, "Source"));
                            ((Button)dialog.Controls.Find("btnOpen", true).Single()).PerformClick();
                        }
                        else
                        {
                            shown.Add((string)dialog.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(dialog));
                            dialog.Controls.OfType<Button>().First().PerformClick();
                        }
                    }
                };
                timer.Start();
                var buttonsOf = form.Controls[0].Controls.OfType<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.OfType<Control>())).OfType<Button>().ToList();
                buttonsOf.Single(b => b.Text == "...").PerformClick();
                Assert.Equal("RouteId", form.Controls[0].Controls.OfType<ComboBox>().First().SelectedItem);
                ((Button)form.Controls.Find("btnLoad", true).Single()).PerformClick();
            }
            return shown;
        }

        /// <summary>
        /// Load Routes into a network that has routes (the update controller the command picks then):
        /// the calibration options are confirmed, the calibration joins the load's edit operation, and
        /// the reloaded route is kept with its calibration points and calibrated by them (measures 0..100
        /// along its length) before its events would be placed on it again. (With events on the route,
        /// placing them stops at a Marshal.ReleaseComObject of a cursor: no COM here.)
        /// </summary>
        [Fact]
        public void LoadRoutesIntoANetworkWithRoutesKeepsThemWithCalibrationPoints()
        {
            Network network;
            var controller = LoadRoutesSetup(out network, "R1", Measured(0, 0, 100));
            LoadThroughTheForm(controller, network);
            bool empty;
            string error;
            Assert.False(BasicLoadRoutesController.NetworkIsEmpty(controller.Lrs, network, out empty, out error), error);

            var shown = LoadThroughTheForm(new UpdateRoutesController(controller.Lrs), network);

            Assert.Empty(shown);
            var routes = _ws.OpenFeatureClass("Routes");
            Assert.Equal(1, routes.FeatureCount(null));
            Assert.Equal(2, _ws.OpenFeatureClass("CalibrationPoint").FeatureCount(null));
            var route = (IPolyline)routes.Search(null, false).NextFeature().Shape;
            Assert.Equal(new[] { 0.0, 100.0 }, new[] { route.FromPoint.M, route.ToPoint.M });
        }

        /// <summary>
        /// Load routes: each source polyline picked in the form becomes a network route (with its dates),
        /// a centerline and a centerline sequence row tying the two together; the Update Calibration
        /// Points tool then offered runs and reports that it is not licensed.
        /// </summary>
        [Fact]
        public void LoadRoutesWritesRoutesCenterlinesAndSequences()
        {
            Network network;
            var controller = LoadRoutesSetup(out network, "R1", Measured(0, 0, 100), "R2", Measured(0, 0, 50));

            var shown = LoadThroughTheForm(controller, network);

            Assert.Equal(new[] { ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.UpdateCalibrationPointsYesNo,
                string.Format(ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.ToolNameNotLicensedToRun, ESRI.Solutions.Transportation.DataValidation.UI.CalibrationPointUpdater.GPDisplayName) }, shown);
            var routes = _ws.OpenFeatureClass("Routes");
            Assert.Equal(2, routes.FeatureCount(null));
            Assert.Equal(Y2000, routes.Search(null, false).NextFeature().get_Value(routes.FindField("FromDate")));
            Assert.Equal(2, _ws.OpenFeatureClass("Centerline").FeatureCount(null));
            Assert.Equal(2, _ws.OpenTable("CenterlineSequence").RowCount(null));
        }

        /// <summary>A source polyline without a route id stops the load before anything is written, and the error names it.</summary>
        [Fact]
        public void LoadRoutesRefusesASourceWithANullRouteId()
        {
            Network network;
            var controller = LoadRoutesSetup(out network, "R1", Measured(0, 0, 100), null, Measured(0, 0, 50));

            var shown = LoadThroughTheForm(controller, network);

            Assert.Equal(new[] { string.Format(ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.NullRouteID, 1) + Environment.NewLine
                + string.Format(ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.OffendingObjectIDs, "2.") }, shown);
            Assert.Equal(0, _ws.OpenFeatureClass("Routes").FeatureCount(null));
            Assert.Equal(0, _ws.OpenFeatureClass("Centerline").FeatureCount(null));
        }

        /// <summary>The event behavior rules list a row per route activity but Create Route and Retire Event, Load Route included.</summary>
        [Fact]
        public void EventBehaviorRulesListTheRouteActivities()
        {
            using (var control = new ESRI.Solutions.AdvancedLRS.UI.Controls.EventBehaviorRulesControl { LRS = new Lrs { FeatureWorkspace = _ws } })
            {
                control.LoadControl();
                var list = (System.Windows.Forms.ListView)control.Controls.Find("behaviorRulesList", true).Single();
                Assert.Equal(new[] { "CalibrateRoute", "ReverseRoute", "RetireRoute", "ExtendRoute", "ReassignRoute", "RealignRoute", "RealignOverlap", "CartoRealignRoute", "LoadRoute" },
                    list.Items.Cast<System.Windows.Forms.ListViewItem>().Select(item => item.Text));
            }
        }

        /// <summary>
        /// The rules asked for a table other than the one shown are that table's own: the row the user
        /// changed on screen (Calibrate Route to Move, first table) goes into the shown table only.
        /// </summary>
        [Fact]
        public void EventBehaviorRulesOfAnotherTableKeepTheirOwnRules()
        {
            new AdvancedLrsDataset(_ws).CreateLrsTables();
            var lrs = new Lrs { FeatureWorkspace = _ws, Networks = { new Network { NetworkId = 1, Name = "Roads",
                EventTables = new List<EventTable> { new EventTable { EventId = Guid.NewGuid(), Name = "Shown" }, new EventTable { EventId = Guid.NewGuid(), Name = "Other" } } } } };
            using (var form = new Form())
            using (var control = new ESRI.Solutions.AdvancedLRS.UI.Controls.EventBehaviorRulesControl { LRS = lrs, StoreReferentEvents = true })
            {
                form.Controls.Add(control);
                form.Show();
                control.LoadControl();
                var list = (ListView)control.Controls.Find("behaviorRulesList", true).Single();
                var row = list.Items.Cast<ListViewItem>().Single(item => item.Text == "CalibrateRoute").Bounds;
                typeof(Control).GetMethod("OnMouseUp", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(list, new object[] { new MouseEventArgs(MouseButtons.Left, 1, row.X + 200, row.Y + 2, 0) });
                ((ComboBox)control.Controls.Find("cbListViewCombo", true).Single()).SelectedItem = ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.Move;

                Assert.Equal(EventBehaviorType.StayPut, control.GetEventBehaviorRules(1)[ActivityTypes.CalibrateRoute]);
                Assert.Equal(EventBehaviorType.Move, control.GetEventBehaviorRules(0)[ActivityTypes.CalibrateRoute]);
            }
        }
    }
}

using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Windows.Forms;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.RoadsAndHighways.UI.HelperClasses;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using Xunit;

namespace ESRI.Solutions.Tests
{
    /// <summary>Part 005: the extension as the host starts it. The licence service refuses, so it cannot be enabled.</summary>
    [Collection(PreserializedResources.Name)]
    public class RoadsAndHighwaysUiTests : GdbTestBase
    {
        /// <summary>The Host's application (the extension manager) with the extension started in it.</summary>
        private static Host.HostApplication HostWithTheExtension(out IExtension extension)
        {
            var app = new Host.HostApplication();
            extension = new RoadsAndHighwaysExtension();
            object initializationData = app;
            extension.Startup(ref initializationData);
            app.Extensions.Add(extension);
            return app;
        }

        /// <summary>
        /// The 005 tools' shared object is built once on the started extension (its centerline
        /// edit listener reads no initialized product as none) and handed out again after.
        /// </summary>
        [Fact]
        public void HighwaysToolsSharedObjectIsBuiltOnceForTheExtension()
        {
            IExtension extension;
            var app = HostWithTheExtension(out extension);

            var shared = ApplicationExtensionMethods.GetHighwaysToolsSharedExt(app);
            Assert.IsType<HighwayDataManagementExtension>(shared);
            Assert.Same(shared, ApplicationExtensionMethods.GetHighwaysToolsSharedExt(app));
            extension.Shutdown();
        }

        /// <summary>
        /// On a named version of an enterprise geodatabase a route lock is taken in Lrs_Locks and
        /// View Locks lists it with its user and version.
        /// </summary>
        [Fact]
        public void RouteLockTakenOnAVersionIsListedByViewLocks()
        {
            var connection = new PropertySetClass();
            connection.SetProperty("INSTANCE", "sde:test" + Guid.NewGuid().ToString("N"));
            connection.SetProperty("VERSION", "EDITOR.Work");
            var workspace = (IFeatureWorkspace)new SdeWorkspaceFactoryClass().Open(connection, 0);
            new AdvancedLrsDataset(workspace).CreateLrsTables();
            var network = new Network { NetworkId = 1, Name = "Routes" };
            var lrs = new Lrs { FeatureWorkspace = workspace, Networks = { network } };
            RouteLock routeLock;
            Assert.True(new RouteLockRepository(workspace, lrs.UserSchemaPrefix).TryAcquireRouteLock(network, "R1", out routeLock));
            Assert.Equal("EDITOR.Work", routeLock.LockVersion);

            var grid = new DataGridView();
            foreach (var column in new[] { "Network", "RouteId", "Event", "User", "Date", "Version", "ObjectId", "Lrs" }) grid.Columns.Add(column, column);
            var view = new ViewRouteLocksImpl(null, lrs);
            view.PopulateDataGridView(grid, new Label(), new ComboBox(), new Button(), new Button());

            Assert.Equal(1, view.LockCount);
            object listed = ((IList)grid.DataSource)[0];
            Func<string, object> value = name => listed.GetType().GetProperty(name).GetValue(listed);
            Assert.Equal(new object[] { "R1", RouteLockState.GetWindowsUser(), "EDITOR.Work" }, new[] { value("RouteId"), value("User"), value("Version") });
        }

        /// <summary>
        /// Editing options: "keep centerlines selected", saved under the LRS registry key as the
        /// editing options command saves it, is on again in the shared object made for a new session.
        /// </summary>
        [Fact]
        public void SavedEditingOptionIsReadBackByTheSharedObject()
        {
            IExtension extension;
            var app = HostWithTheExtension(out extension);
            var saved = RegistryHelper.GetRegistryKey(CommonConstants.KeepCenterlinesSelectedRegistryKey, CommonConstants.KeepCenterlinesSelectedRegistrySubkey);
            try
            {
                RegistryHelper.SetRegistryKey(CommonConstants.KeepCenterlinesSelectedRegistryKey, CommonConstants.KeepCenterlinesSelectedRegistrySubkey, 1);
                Assert.True(app.GetHighwaysToolsSharedExt().KeepCenterlinesSelected);
            }
            finally
            {
                RegistryHelper.SetRegistryKey(CommonConstants.KeepCenterlinesSelectedRegistryKey, CommonConstants.KeepCenterlinesSelectedRegistrySubkey, saved ?? 0);
                extension.Shutdown();
            }
        }

        /// <summary>
        /// A Create Route that fails after its edit log was written (its centerline is gone) is
        /// aborted by the apply command; its edit log and operation leave the shared lists with it,
        /// so Apply Updates has nothing to relocate for it.
        /// </summary>
        [Fact]
        public void AFailedRouteEditLeavesNoEditLogToApply()
        {
            var lrs = StoredLrs();
            var network = lrs.Networks[0];
            IExtension extension;
            var app = HostWithTheExtension(out extension);
            try
            {
                var shared = (HighwayDataManagementExtension)app.GetHighwaysToolsSharedExt();
                typeof(HighwayDataManagementExtension).GetProperty("Lrs").SetValue(shared, lrs);
                typeof(HighwayDataManagementExtension).GetProperty("Network").SetValue(shared, network);
                shared.ActivityKey = 1;
                shared.RedlineSelected = new RoadsAndHighways.Core.Classes.Redline(null, lrs, null) { RouteId = "R3" };
                shared.SelectedCenterlines = new List<Centerline> { new Centerline { ObjectId = 99 } };

                Assert.ThrowsAny<System.Exception>(() => new TransCoreApply().Apply(shared, new ActivityDataObject()));

                Assert.Empty(shared.EditLogs);
                Assert.Empty(shared.EditOperations);
            }
            finally
            {
                extension.Shutdown();
            }
        }
    }
}

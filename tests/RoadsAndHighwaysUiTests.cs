/*
 * Builds a named-version enterprise geodatabase with LRS tables, registers an LRS with conflict
 * prevention and one network, and takes a route lock on it. It then starts the catalog host, fires
 * the View Locks command and reads that command's form. A timer started before the click polls the
 * open forms, copies the grid's rows and closes the form. The rows are checked only after the host
 * is shut down.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.RoadsAndHighways.UI.Forms;
using Xunit;

namespace ESRI.Solutions.Tests
{
    /// <summary>Part 005 in the Host's catalog. The licence service refuses, so its extension cannot be enabled.</summary>
    [Collection(PreserializedResources.Name)]
    public class RoadsAndHighwaysUiTests : GdbTestBase
    {
        /// <summary>
        /// On a named version of an enterprise geodatabase holding LRS Main (conflict prevention on) a route lock
        /// is taken in Lrs_Locks; View Locks of the Host's catalog, clicked with Main selected, lists it in its
        /// form's grid with its user and version.
        /// </summary>
        [Fact]
        public void RouteLockTakenOnAVersionIsListedByViewLocks()
        {
            var connection = new PropertySetClass();
            // The GUID makes the instance string different on each run.
            connection.SetProperty("INSTANCE", "sde:test" + Guid.NewGuid().ToString("N"));
            connection.SetProperty("VERSION", "EDITOR.Work");
            var workspace = (IFeatureWorkspace)new SdeWorkspaceFactoryClass().Open(connection, 0);
            new AdvancedLrsDataset(workspace).CreateLrsTables();
            var network = new Network { NetworkId = 1, Name = "Routes" };
            var lrs = new Lrs { FeatureWorkspace = workspace, Name = "Main", ConflictPreventionEnabled = true, Networks = { network } };
            new LrsRepository(workspace, lrs.UserSchemaPrefix).Add(lrs);
            RouteLock routeLock;
            Assert.True(new RouteLockRepository(workspace, lrs.UserSchemaPrefix).TryAcquireRouteLock(network, "R1", out routeLock));
            // The lock must carry the connection's VERSION, which the grid's Version column is
            // later expected to show.
            Assert.Equal("EDITOR.Work", routeLock.LockVersion);

            // Plugins are loaded only while none are loaded, so a second test in the process does
            // not register them again.
            if (Host.Plugins.Loaded.Count == 0) Host.Plugins.LoadAndRegister(line => { });
            var app = new Host.CatalogApplication();
            Host.CatalogProgram.Start(app, (IWorkspace)workspace, line => { });
            // Single throws unless the root has exactly one child, and that child becomes the
            // selected location.
            app.SetLocation(Host.CatalogApplication.Children(app.Root).Single(), null);
            var command = app.Find("ESRI.Solutions.RoadsAndHighways.UI.Tools.ViewRouteLocksCmd2").Command;
            // OnClick is still called below even though Enabled is false.
            Assert.False(command.Enabled);
            string[][] rows = null;
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    var form = Application.OpenForms.OfType<ViewRouteLocksForm>().FirstOrDefault();
                    // Each tick returns early until the form is open.
                    if (form == null) return;
                    timer.Stop();
                    var grid = (DataGridView)form.Controls.Find("dgvRouteLocks", true).Single();
                    // Each row becomes its RouteId, User and Version texts, in the order of the
                    // expected array.
                    rows = grid.Rows.Cast<DataGridViewRow>().Select(r => new[] { "RouteId", "User", "Version" }.Select(c => Convert.ToString(r.Cells[c].FormattedValue)).ToArray()).ToArray();
                    form.Close();
                };
                timer.Start();
                command.OnClick();
            }
            Host.CatalogProgram.Shutdown(app, line => { });

            // Single fails unless the grid held exactly one row.
            Assert.Equal(new[] { "R1", RouteLockState.GetWindowsUser(), "EDITOR.Work" }, rows.Single());
        }
    }
}

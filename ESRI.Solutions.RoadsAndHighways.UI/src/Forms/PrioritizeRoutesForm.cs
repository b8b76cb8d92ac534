/*
 * Shows a dialog where the user picks which route takes priority for each measure range where
 * routes overlap, and writes each choice back into the model. Setting Model fills the grid:
 * GetRouteLabels queries the network feature class to turn route IDs into "id - display name"
 * labels, and each overlap that has sections becomes a row whose combo box lists those labels.
 * Changing a combo maps the label back to its route ID and stores it on the overlap. Entering a
 * row draws that range of the model's route on the map as a pink graphic, which is cleared on each
 * row change and when the form closes. OK closes the dialog only after route locks are acquired.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using NLog;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    public class PrioritizeRoutesForm : System.Windows.Forms.Form
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Column positions must match the order of the columns added in InitializeComponent:
        /// FromMeasure, ToMeasure, PriorityRoute.
        /// </summary>
        private const int FromMeasureColumnIndex = 0;
        private const int ToMeasureColumnIndex = 1;
        private const int RouteIdColumnIndex = 2;
        private PrioritizeRoutesModel _model;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.DataGridView dgvOverlappingRoutes;
        private System.Windows.Forms.Label lblGridTitle;
        private System.Windows.Forms.DataGridViewTextBoxColumn FromMeasure;
        private System.Windows.Forms.DataGridViewTextBoxColumn ToMeasure;
        private System.Windows.Forms.DataGridViewComboBoxColumn PriorityRoute;

        /// <summary>
        /// The getter is private, so the form only consumes the model. Assigning a different
        /// instance repopulates the grid, while reassigning the same reference does nothing.
        /// </summary>
        public PrioritizeRoutesModel Model
        {
            private get
            {
                return _model;
            }
            set
            {
                if (!ReferenceEquals(_model, value))
                {
                    _model = value;
                    InitializeControls();
                }
            }
        }

        private IApplication Application { get; set; }
        /// <summary>
        /// Maps a route ID to the text shown in the combo boxes. CellValueChanged searches it in
        /// reverse to turn a chosen label back into an ID.
        /// </summary>
        private Dictionary<string, string> _routeLabels = new Dictionary<string, string>();

        public PrioritizeRoutesForm(IApplication application)
        {
            Application = application;
            // Controls must exist before Model is set, because the Model setter fills the grid.
            InitializeComponent();
        }

        private void InitializeControls()
        {
            // populate grid with overlaps and route ids
            dgvOverlappingRoutes.Rows.Clear();

            // Labels are rebuilt before any row is added, because the rows' combo items and
            // selected values are taken from them.
            _routeLabels = GetRouteLabels();

            // Counts every overlap, including those that get no row. It is stored in each row's
            // Tag, so a row can be mapped back to its overlap. For example, if overlap 0 has no
            // sections, overlap 1 lands in row 0 with Tag 1.
            var overlapIndex = -1;
            _model.IfNotNull(m => m.Overlaps).Do(overlappingRoutes =>
            {
                overlapIndex++;
                var routeIds = new List<string>();
                overlappingRoutes.IfNotNull(routes => routes.OverlappingRouteSections).Do(os =>
                {
                    routeIds.Add(os.RouteId);
                });

                // Overlaps with no sections are left out of the grid entirely.
                if (routeIds.Count > 0)
                {
                    var rowIndex = dgvOverlappingRoutes.Rows.Add(new object[]{
                        overlappingRoutes.FromMeasure.ToString(),
                        overlappingRoutes.ToMeasure.ToString()});
                    dgvOverlappingRoutes.Rows[rowIndex].Tag = overlapIndex;

                    // If the route cell is not a combo box, the half-built row is removed and this
                    // overlap is skipped.
                    if (!(dgvOverlappingRoutes.Rows[rowIndex].Cells[RouteIdColumnIndex] is System.Windows.Forms.DataGridViewComboBoxCell ceRouteId))
                    {
                        dgvOverlappingRoutes.Rows.RemoveAt(rowIndex);
                        return;
                    }

                    // Items are added in section order. An ID with no label falls back to the raw
                    // ID, so every section stays selectable.
                    foreach (var routeId in routeIds)
                    {
                        // get label
                        if (!_routeLabels.TryGetValue(routeId, out var value))
                        {
                            value = routeId;
                        }

                        ceRouteId.Items.Add(value);
                    }

                    // When no priority has been chosen yet, the first section's route is the
                    // default, and yellow measure cells flag the rows that were defaulted rather
                    // than chosen.
                    if (string.IsNullOrEmpty(overlappingRoutes.PriorityRouteId))
                    {
                        overlappingRoutes.PriorityRouteId = overlappingRoutes.OverlappingRouteSections[0].RouteId;
                        // highlight the range - this was set to the first OverlappingRouteSection
                        dgvOverlappingRoutes.Rows[rowIndex].Cells[FromMeasureColumnIndex].Style.BackColor = Color.Yellow;
                        dgvOverlappingRoutes.Rows[rowIndex].Cells[ToMeasureColumnIndex].Style.BackColor = Color.Yellow;
                    }

                    // update the grid with the priority route id
                    if (_routeLabels.TryGetValue(overlappingRoutes.PriorityRouteId, out var label))
                    {
                        ceRouteId.Value = label;
                    }
                }
            });
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Sets the result explicitly, so Cancel and the Esc key both report Cancel.
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // If locks cannot be acquired, the dialog stays open and the result is not set to OK.
            if (AcquireRouteLocks())
            {
                DialogResult = System.Windows.Forms.DialogResult.OK;
                Close();
            }
        }

        private void dgvOverlappingRoutes_CellValueChanged(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
        {
            try
            {
                // Acts only on edits to the route column, and only while the model still has at
                // least as many overlaps as the edited row's index.
                _model.IfNotNull(m => m.Overlaps).If(overlaps => // source was already cleared
                    e.ColumnIndex == 2 && overlaps.Count > e.RowIndex && _routeLabels != null)
                    .Do(overlaps => // check for routeID
                {
                    var newValue = (dgvOverlappingRoutes.Rows[e.RowIndex].Cells[RouteIdColumnIndex] as System.Windows.Forms.DataGridViewComboBoxCell)
                        .IfNotNull(routeIdCell => routeIdCell.Value.ToString());

                    // The Tag, not the row index, selects which overlap is updated, because rows
                    // and overlaps can differ when overlaps were skipped.
                    if (!string.IsNullOrEmpty(newValue) && dgvOverlappingRoutes.Rows[e.RowIndex].Tag is int overlapIndex)
                    {
                        // Reverse lookup from label to ID, where the first key whose label matches
                        // wins. For example, a chosen "R1 - Main St" stores "R1" as the priority
                        // route ID.
                        foreach(var key in _routeLabels.Keys)
                        {
                            if (_routeLabels.TryGetValue(key, out var value) 
                                && value == newValue)
                            {
                                overlaps[overlapIndex].PriorityRouteId = key;
                                return;
                            }
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                // Any exception during the update is shown to the user rather than thrown out of
                // the grid event.
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
            }
        }

        private void dgvOverlappingRoutes_RowEnter(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
        {
            // The previous highlight is cleared first, so a row that cannot be drawn leaves no
            // stale graphic behind. The same tag string is used when adding and removing graphics.
            Application.GetMap().RemoveGraphics("5E4F5983-EE38-4A8C-B700-9A6B79833637", true);

            if (_model == null
                || _model.Overlaps == null
                || e == null
                || e.RowIndex < 0 || e.RowIndex >= dgvOverlappingRoutes.Rows.Count
                || !(dgvOverlappingRoutes.Rows[e.RowIndex].Tag is int overlapIndex))
            {
                return;
            }

            // The shape always comes from the model's single RouteId, not from the overlapping
            // routes listed in the row.
            if (!(GetRouteShape(_model.RouteId) is IPolyline polyline) || polyline.IsNullOrEmpty())
            {
                return;
            }

            // use the current grid range to pan and zoom and highlight
            var fromMeasure = _model.Overlaps[overlapIndex].FromMeasure;
            var toMeasure = _model.Overlaps[overlapIndex].ToMeasure;

            LocatingError errorCode;
            // Cuts the part of the polyline between the row's from and to measures.
            EventGeometry.LocateLineEvent(polyline, fromMeasure, toMeasure, out IGeometry shape, out errorCode);
            
            // Exact and partial matches are drawn. Any other error draws nothing, since the old
            // graphic was already removed.
            switch (errorCode)
            {
                case LocatingError.NoError:
                case LocatingError.PartialMatchForFromMeasure:
                case LocatingError.PartialMatchForToMeasure:
                case LocatingError.PartialMatchForFromAndToMeasures:
                case LocatingError.PartialMatchWithGaps:
                    // highlight
                    Application.GetMap().AddGraphic(
                        shape,
                        ArcObjectsColor.RgbColorPink,
                        ArcObjectsColor.RgbColorPink,
                        "5E4F5983-EE38-4A8C-B700-9A6B79833637",
                        true);
                    break;
            }
        }

        /// <summary>
        /// Looks up the route by ID at the model's temporal view date and returns the first match's
        /// shape, or null if none is found.
        /// </summary>
        private IGeometry GetRouteShape(string routeId)
        {
            // get the route shape from the network using the network FeatureClassRouteIdFieldName

            using (var comReleaser = new ComReleaser())
            {
                var queryFilter = new QueryFilterClass();
                comReleaser.ManageLifetime(queryFilter);
                // use the route id in its native format
                queryFilter.WhereClause = Model.Network.PersistedFeatureClassRouteIdFieldName + "='" + (routeId ?? string.Empty).Replace("'", "''") + "'";

                var repository = new NetworkRouteRepository(Model.LRS, Model.Network.NetworkId);
                repository.TemporalViewDate = Model.TemporalViewDate;
                var routes = repository.GetMultipleAsList(queryFilter);
                if (routes == null || routes.Count == 0)
                {
                    return null;
                }

                return routes[0].Shape;
            }
        }

        private void PrioritizeRoutesForm_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            // Removes the highlight so it does not stay on the map after the dialog is gone.
            Application.GetMap().RemoveGraphics("5E4F5983-EE38-4A8C-B700-9A6B79833637", true);
        }

        /// <summary>
        /// Builds an ID to label map for every route ID that appears in any overlap section. IDs
        /// whose display name could not be read keep the ID itself as their label.
        /// </summary>
        private Dictionary<string, string> GetRouteLabels()
        {
            var results = new Dictionary<string, string>();
            var uniqueRouteIds = new HashSet<string>();

            // get all unique routeIDs
            _model.IfNotNull(m => m.Overlaps).Do(overlappingRoutes =>
            {
                overlappingRoutes.IfNotNull(routes => routes.OverlappingRouteSections).Do(os =>
                {
                    uniqueRouteIds.Add(os.RouteId);
                });

                // This block runs once per overlap, each time querying with all IDs gathered so
                // far. Any exception is swallowed, leaving the IDs to the raw-ID fallback below.
                try
                {
                    var networkDisplayField = PrioritizeRoutesController.GetNetworkDisplayField(Application);

                    // The display-name query is made only when there is a display field and it
                    // differs from the route ID field. Otherwise the label would just repeat the
                    // ID.
                    if (!string.IsNullOrEmpty(networkDisplayField)
                        && !string.IsNullOrEmpty(Model.Network.PersistedFeatureClassRouteIdFieldName)
                        && !networkDisplayField.Equals(Model.Network.PersistedFeatureClassRouteIdFieldName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        var routeIdFieldIndex = GetNetworkFieldIndex(Model.Network.PersistedFeatureClassRouteIdFieldName);
                        var networkDisplayFieldIndex = GetNetworkFieldIndex(networkDisplayField);

                        // FindField returns -1 for an unknown field, and GetNetworkFieldIndex
                        // returns -1 when the class cannot be opened. Either one skips the query.
                        if (routeIdFieldIndex > -1 && networkDisplayFieldIndex > -1)
                        {
                            using (var comReleaser = new ComReleaser())
                            {
                                var queryFilter = new QueryFilterClass();
                                comReleaser.ManageLifetime(queryFilter);
                                queryFilter.WhereClause = Model.Network.PersistedFeatureClassRouteIdFieldName + 
                                    " in (" + uniqueRouteIds.AsCommaSeparatedString(true) + ")";
                                // Only the ID and display fields are requested, and the field
                                // indexes found above are used to read them from each route's
                                // Values.
                                queryFilter.SubFields = Model.Network.PersistedFeatureClassRouteIdFieldName + 
                                    "," + networkDisplayField;

                                var repository = new NetworkRouteRepository(Model.LRS, Model.Network.NetworkId);
                                repository.TemporalViewDate = Model.TemporalViewDate;
                                var routes = repository.GetMultipleAsList(queryFilter);
                                if (routes != null && routes.Count > 0)
                                {
                                    foreach (var route in routes)
                                    {
                                        var routeId = route.Values[routeIdFieldIndex].ToNullableString();
                                        var displayName = route.Values[networkDisplayFieldIndex].ToNullableString();
                                        // Routes with an empty ID or display name are skipped, and
                                        // the first label found for an ID is kept.
                                        if (!string.IsNullOrEmpty(routeId) && !string.IsNullOrEmpty(displayName)
                                            && !results.ContainsKey(routeId))
                                        {
                                            results.Add(routeId, routeId + " - " + displayName);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                }

                // Guarantees every gathered ID has an entry, so the combo and reverse lookups
                // always have a label to use.
                foreach (string routeId in uniqueRouteIds)
                {
                    if (!results.ContainsKey(routeId))
                    {
                        results.Add(routeId, routeId);
                    }
                }
            });

            return results;
        }

        /// <summary>
        /// Returns the position of a field in the network feature class, or -1 when the LRS is
        /// missing, opening the class fails (the error is logged), or the field does not exist.
        /// </summary>
        private int GetNetworkFieldIndex(string fieldName)
        {
            IFeatureClass fc = null;

            if (Model.LRS != null)
            {
                try
                {
                    fc = Model.LRS.FeatureWorkspace.OpenFeatureClass(
                        Model.LRS.UserSchemaPrefix + Model.Network.PersistedFeatureClassName.GetLocalTableName());

                }
                catch (Exception ex)
                {
                    Logger.ErrorException(ex.Message, ex);
                }
            }

            if (fc == null)
            {
                return -1;
            }

            return fc.Fields.FindField(fieldName);
        }

        private bool AcquireRouteLocks()
        {
            // Returns false when the locks for the model's concurrent routes are not obtained.
            // btnOk_Click then keeps the dialog open.
            return UserInputForActivityFormHelper.AcquireLocksForConcurrentRoutes(this, _model);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls, applies localized resources, and wires the click, cell-change,
        /// row-enter and close handlers. EditOnEnter makes the route combo editable as soon as its
        /// cell is entered.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(PrioritizeRoutesForm));
            btnOk = new System.Windows.Forms.Button();
            btnCancel = new System.Windows.Forms.Button();
            dgvOverlappingRoutes = new System.Windows.Forms.DataGridView();
            FromMeasure = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ToMeasure = new System.Windows.Forms.DataGridViewTextBoxColumn();
            PriorityRoute = new System.Windows.Forms.DataGridViewComboBoxColumn();
            lblGridTitle = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)dgvOverlappingRoutes).BeginInit();
            SuspendLayout();
            // 
            // btnOk
            // 
            resources.ApplyResources(btnOk, "btnOk");
            btnOk.Name = "btnOk";
            btnOk.UseVisualStyleBackColor = true;
            btnOk.Click += new EventHandler(btnOk_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.Name = "btnCancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += new EventHandler(btnCancel_Click);
            // 
            // dgvOverlappingRoutes
            // 
            dgvOverlappingRoutes.AllowUserToAddRows = false;
            dgvOverlappingRoutes.AllowUserToDeleteRows = false;
            resources.ApplyResources(dgvOverlappingRoutes, "dgvOverlappingRoutes");
            dgvOverlappingRoutes.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvOverlappingRoutes.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { FromMeasure, ToMeasure, PriorityRoute });
            dgvOverlappingRoutes.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            dgvOverlappingRoutes.Name = "dgvOverlappingRoutes";
            dgvOverlappingRoutes.RowHeadersVisible = false;
            dgvOverlappingRoutes.ShowEditingIcon = false;
            dgvOverlappingRoutes.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(dgvOverlappingRoutes_CellValueChanged);
            dgvOverlappingRoutes.RowEnter += new System.Windows.Forms.DataGridViewCellEventHandler(dgvOverlappingRoutes_RowEnter);
            // 
            // FromMeasure
            // 
            resources.ApplyResources(FromMeasure, "FromMeasure");
            FromMeasure.Name = "FromMeasure";
            FromMeasure.ReadOnly = true;
            // 
            // ToMeasure
            // 
            resources.ApplyResources(ToMeasure, "ToMeasure");
            ToMeasure.Name = "ToMeasure";
            ToMeasure.ReadOnly = true;
            // 
            // PriorityRoute
            // 
            PriorityRoute.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(PriorityRoute, "PriorityRoute");
            PriorityRoute.Name = "PriorityRoute";
            // 
            // lblGridTitle
            // 
            resources.ApplyResources(lblGridTitle, "lblGridTitle");
            lblGridTitle.Name = "lblGridTitle";
            // 
            // PrioritizeRoutesForm
            // 
            AcceptButton = btnOk;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = btnCancel;
            Controls.Add(lblGridTitle);
            Controls.Add(dgvOverlappingRoutes);
            Controls.Add(btnCancel);
            Controls.Add(btnOk);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "PrioritizeRoutesForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            FormClosed += new System.Windows.Forms.FormClosedEventHandler(PrioritizeRoutesForm_FormClosed);
            ((System.ComponentModel.ISupportInitialize)dgvOverlappingRoutes).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}

/*
 * Collects the user's choices of source feature class, route id and date fields, and field
 * mapping, and hands them to the controller. The controller runs the check or the load and reports
 * back through its ErrorMsg and Duplicates properties. Browsing refreshes the three field combo
 * boxes, and every change of field selection rebuilds the extra columns grid. The duplicate check
 * and the load both turn that grid into a mapping array and have the controller validate it first.
 * While a load runs, _loading disables the inputs and keeps the form open. The controller reports
 * progress through the two callbacks that drive the label and the progress bar.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.UI.Forms
{
    /// <summary>
    /// View of a load routes controller: the user picks the source polyline feature class, its
    /// route id and date fields and the mapping of its other fields onto the network feature
    /// class, then checks the source for duplicates or loads the routes into the network.
    /// With a LoadRoutesController the routes are loaded into an empty network (and the update
    /// calibration points tool can be run afterwards); with an UpdateRoutesController the routes
    /// of the network are replaced.
    /// </summary>
    public partial class LoadRoutesForm : Form
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds state between calls: SourcePolylineFC decides which controls are enabled, and
        /// ErrorMsg and Duplicates are read after each controller call.
        /// </summary>
        private readonly BasicLoadRoutesController _controller;
        private readonly Network _network;
        /// <summary>
        /// True only while LoadRoutes is running. EnableControls, the Cancel button and FormClosing
        /// all read it.
        /// </summary>
        private bool _loading;

        public LoadRoutesForm(BasicLoadRoutesController controller, Network network)
        {
            _controller = controller;
            _network = network;

            InitializeComponent();
            // Without a network, the title is the plain resource text with no " - " suffix.
            Text = (controller is UpdateRoutesController ? Resources.LoadRouteUpdates : Resources.LoadRoutes) +
                   (network != null ? " - " + network.Name : string.Empty);
            btnLoad.Text = controller is UpdateRoutesController ? Resources.LoadRouteUpdates : Resources.LoadRoutes;

            GlobalizationHelper.SetRightToLeft(this);
            EnableControls();
        }

        private string RouteIdField
        {
            // Gives null when nothing is selected, while the date fields below give an empty
            // string; PopulateExtraColumns skips both.
            get { return cboRouteIdField.SelectedItem as string; }
        }

        private string FromDateField
        {
            get { return cboFromDateField.SelectedItem as string ?? string.Empty; }
        }

        private string ToDateField
        {
            get { return cboToDateField.SelectedItem as string ?? string.Empty; }
        }

        private void EnableControls()
        {
            // The two check boxes stay enabled without a source; only the controls that need a
            // source's fields wait for one.
            bool hasSource = _controller.SourcePolylineFC != null;
            btnBrowse.Enabled = !_loading;
            cboRouteIdField.Enabled = !_loading && hasSource;
            cboFromDateField.Enabled = !_loading && hasSource;
            cboToDateField.Enabled = !_loading && hasSource;
            dgvExtraColumns.Enabled = !_loading && hasSource;
            chkAllowOverlaps.Enabled = !_loading;
            chkCheckMalformedRouteIds.Enabled = !_loading;
            btnCheckDuplicates.Enabled = !_loading && hasSource;
            btnLoad.Enabled = !_loading && hasSource;
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            // A false result with an empty ErrorMsg shows no message, and the form is left as it
            // was apart from EnableControls.
            if (_controller.ChangePolylineFC())
            {
                txtPolylineFC.Text = _controller.SourcePolylineFCFullName;

                // The handlers are detached so that filling the three combo boxes does not rebuild
                // the grid once per change; PopulateExtraColumns runs once afterwards.
                cboRouteIdField.SelectedIndexChanged -= fieldSelection_Changed;
                cboFromDateField.SelectedIndexChanged -= fieldSelection_Changed;
                cboToDateField.SelectedIndexChanged -= fieldSelection_Changed;
                _controller.PopulateRouteIDCombobox(cboRouteIdField);
                // The names are passed to the controller as the preferred date fields to
                // preselect.
                _controller.PopulateDateCombobox(cboFromDateField, new[] { "FromDate", "From_Date" });
                _controller.PopulateDateCombobox(cboToDateField, new[] { "ToDate", "To_Date" });
                cboRouteIdField.SelectedIndexChanged += fieldSelection_Changed;
                cboFromDateField.SelectedIndexChanged += fieldSelection_Changed;
                cboToDateField.SelectedIndexChanged += fieldSelection_Changed;

                PopulateExtraColumns();
            }
            else if (!string.IsNullOrEmpty(_controller.ErrorMsg))
            {
                MessageBox.Show(this, _controller.ErrorMsg, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            EnableControls();
        }

        private void fieldSelection_Changed(object sender, EventArgs e)
        {
            PopulateExtraColumns();
        }

        /// <summary>
        /// Lists the source fields other than the chosen route id and date fields, each with the
        /// network fields it can be loaded into.
        /// </summary>
        private void PopulateExtraColumns()
        {
            // For example, route id "RID", no from date and to date "TO" gives the exclude list
            // ["RID", "TO"].
            var excludeList = new List<string>();
            foreach (var fieldName in new[] { RouteIdField, FromDateField, ToDateField })
            {
                if (!string.IsNullOrEmpty(fieldName))
                    excludeList.Add(fieldName);
            }
            _controller.PopulateExtraColumnsDataGridView(dgvExtraColumns, excludeList, _network);
        }

        /// <summary>
        /// The mapped rows of the grid: source field name in column 0, network field name in
        /// column 1. A field to be added to the network keeps its source name. Null when no field
        /// is mapped.
        /// </summary>
        private string[,] GetExtraColumnsMapping()
        {
            // Commits a cell that is still being edited, so that its new value is read below.
            dgvExtraColumns.EndEdit();
            var rows = new List<string[]>();
            foreach (DataGridViewRow row in dgvExtraColumns.Rows)
            {
                var source = row.Cells[0].Value as string;
                var target = row.Cells[1].Value as string;
                if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(target) || target == BasicLoadRoutesController.DO_NOT_MAP)
                    continue;
                if (target == BasicLoadRoutesController.ADD_TO_NETWORK)
                    target = source;
                rows.Add(new[] { source, target });
            }

            // Callers pass this null straight on to the controller instead of an empty array.
            if (rows.Count == 0)
                return null;

            // For example, rows A→B and C→C give a 2×2 array {{A,B},{C,C}}.
            var mapping = new string[rows.Count, 2];
            for (int i = 0; i < rows.Count; i++)
            {
                mapping[i, 0] = rows[i][0];
                mapping[i, 1] = rows[i][1];
            }
            return mapping;
        }

        private bool ValidateInputs(string[,] mapping)
        {
            if (!_controller.ValidateUserInputs(this, _network, txtPolylineFC, cboRouteIdField, mapping))
            {
                // A false result without a message simply stops the action.
                if (!string.IsNullOrEmpty(_controller.ErrorMsg))
                    MessageBox.Show(this, _controller.ErrorMsg, Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }

        private void btnCheckDuplicates_Click(object sender, EventArgs e)
        {
            var mapping = GetExtraColumnsMapping();
            if (!ValidateInputs(mapping))
                return;

            // The finally block restores the cursor even if CheckForDuplicates throws; the
            // exception is not caught here.
            Cursor = Cursors.WaitCursor;
            try
            {
                if (!_controller.CheckForDuplicates(_network, RouteIdField, FromDateField, ToDateField, mapping))
                {
                    if (!string.IsNullOrEmpty(_controller.ErrorMsg))
                        MessageBox.Show(this, _controller.ErrorMsg, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            finally
            {
                Cursor = Cursors.Default;
            }

            // True, so an explicit check with no findings tells the user nothing was found.
            ShowDuplicates(true);
        }

        /// <summary>Shows the duplicates found by the last check or load, if any.</summary>
        private void ShowDuplicates(bool reportNone)
        {
            string duplicates = _controller.Duplicates;
            if (!string.IsNullOrEmpty(duplicates))
            {
                using (var duplicatesForm = new RouteDuplicatesForm())
                {
                    duplicatesForm.SetDuplicateList(duplicates);
                    duplicatesForm.ShowDialog(this);
                }
            }
            else if (reportNone)
            {
                MessageBox.Show(this, Resources.DuplicatesNotFound, Resources.Info, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void btnLoad_Click(object sender, EventArgs e)
        {
            var mapping = GetExtraColumnsMapping();
            if (!ValidateInputs(mapping))
                return;

            // Network fields left unmapped are loaded empty; the user decides whether to go on.
            if (_controller.FindUnmappedFields(_network, mapping))
            {
                // The controller's ErrorMsg describes the unmapped fields, and the question is
                // appended below it.
                if (MessageBox.Show(this, _controller.ErrorMsg + Environment.NewLine + Resources.ProceedYesNo, Resources.Question,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    return;
            }

            // Read once so that the load and the later calibration points dialog get the same
            // field names.
            string routeIdField = RouteIdField;
            string fromDateField = FromDateField;
            string toDateField = ToDateField;
            bool loaded = false;
            bool loadReturned = false;

            // Set before EnableControls so every input is disabled; Cancel is not handled by
            // EnableControls and stays usable.
            _loading = true;
            EnableControls();
            Cursor = Cursors.WaitCursor;
            try
            {
                // UpdateProgress and ResetProgress are given to the controller as callbacks to
                // report its progress.
                loaded = _controller.LoadRoutes(_network, routeIdField, fromDateField, toDateField, mapping,
                    chkAllowOverlaps.Checked, chkCheckMalformedRouteIds.Checked, UpdateProgress, ResetProgress);
                // Reached only when LoadRoutes returns, which separates a false result from an
                // exception.
                loadReturned = true;
            }
            catch (Exception ex)
            {
                // The exception is logged and shown, and loaded stays false, so the failure branch
                // below also runs.
                Logger.ErrorException(ex.Message, ex);
                MessageBox.Show(this, string.Format(Resources.LoadRoutesError, ex.Message), Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor = Cursors.Default;
                // The flag is cleared, the progress display reset and the inputs re-enabled on
                // every path, so the form can close again.
                _loading = false;
                lblProgress.Text = string.Empty;
                progressBar.Value = progressBar.Minimum;
                EnableControls();
            }

            if (!loaded)
            {
                if (!string.IsNullOrEmpty(_controller.ErrorMsg))
                    MessageBox.Show(this, _controller.ErrorMsg, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The duplicate lists are built by the check or load itself; a load that threw
                // before building them has none to show.
                if (loadReturned)
                    ShowDuplicates(false);
                return;
            }

            // False, because a successful load shows the duplicate list only if there is one.
            ShowDuplicates(false);

            // Loading into a new network creates no calibration points; the update calibration
            // points tool can be run on the loaded routes.
            if (_controller is LoadRoutesController &&
                MessageBox.Show(this, Resources.UpdateCalibrationPointsYesNo, Resources.Question, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // The form is hidden while the tool runs, so the error box below uses Owner as its
                // parent.
                Hide();
                if (!_controller.LaunchUpdateCPsDialog(_network, routeIdField, fromDateField, toDateField) && !string.IsNullOrEmpty(_controller.ErrorMsg))
                {
                    MessageBox.Show(Owner, _controller.ErrorMsg, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            // OK is returned even if the calibration points dialog reported an error.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void UpdateProgress(string message)
        {
            if (message != null)
                lblProgress.Text = message;
            // Stepping stops at Maximum, so extra progress reports do not push the bar past the
            // top.
            if (progressBar.Value < progressBar.Maximum)
                progressBar.PerformStep();
            // Repaints at once, because the load runs inside btnLoad_Click and normal painting
            // waits until it returns.
            lblProgress.Refresh();
            progressBar.Refresh();
        }

        private void ResetProgress(string message, int? newMin = null, int? newMax = null)
        {
            if (message != null)
                lblProgress.Text = message;
            if (newMin.HasValue || newMax.HasValue)
            {
                // Setting Minimum to 0 first keeps the old minimum from interfering while Maximum
                // changes. For example, newMin 5 and newMax 3 give Maximum 3 and Minimum
                // Math.Min(5, 3) = 3; newMax -2 gives Maximum 0.
                progressBar.Minimum = 0;
                progressBar.Maximum = Math.Max(newMax ?? progressBar.Maximum, 0);
                progressBar.Minimum = Math.Min(newMin ?? progressBar.Minimum, progressBar.Maximum);
            }
            // Runs whether or not the range changed, so each reset starts the bar over from its
            // minimum.
            progressBar.Value = progressBar.Minimum;
            lblProgress.Refresh();
            progressBar.Refresh();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // During a load, Cancel never closes the form; it can only ask the controller to stop.
            if (_loading)
            {
                // The controller stops at its next check of the cancel flag.
                if (MessageBox.Show(this, Resources.CancelYesNo, Resources.Question, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    _controller.CancelLoading();
                return;
            }

            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Both DialogResult-and-Close paths run only when _loading is false, so this guard matters
        /// for other ways of closing, such as the title bar.
        /// </summary>
        private void LoadRoutesForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The form stays open while routes are loading; Cancel stops the load first.
            if (_loading)
                e.Cancel = true;
        }
    }
}

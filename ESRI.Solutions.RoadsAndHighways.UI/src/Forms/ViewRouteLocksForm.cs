using System;
using System.Drawing;
using System.Windows.Forms;

using ESRI.ArcGIS.Framework;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.HelperClasses;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    public partial class ViewRouteLocksForm : Form
    {
        #region Properties

        //Add Route Lock fields
        private enum ActiveTool
        {
            /// <summary>
            /// All four values use the same map tool. This records which action
            /// RouteLockSelectionChanged should apply to the envelope the tool returns.
            /// </summary>
            LockRouteTool, LockCenterlineTool, UnlockRouteTool, UnlockCenterlineTool
        }

        private readonly ViewRouteLocksImpl _vrli; //Controller for this form
        private readonly IApplication _application; //ArcMap Application
        private readonly HighwayDataManagementExtension _ext;
        private readonly bool _runningInArcMap;
        /// <summary>
        /// Stays true while the grid and combo boxes are being filled or rows are being removed in
        /// bulk. While it is set, FilterAndSortTheGrid returns at once, and the handlers skip map
        /// highlighting, showing the transfer buttons and refreshing autocomplete. This keeps the
        /// SelectionChanged and SelectedIndexChanged events raised by that work from re-running the
        /// filter or redrawing the map for every change.
        /// </summary>
        private bool _formLoading;
        private ActiveTool _activeTool;

        private Control _currentToolTipControl;
        /// <summary>
        /// Stays null until a column header is first clicked. After that, FilterAndSortTheGrid
        /// re-applies this column and _sortOrder each time it filters.
        /// </summary>
        private int? _sortedColumnIndex;
        private SortOrder _sortOrder;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public ViewRouteLocksForm(ViewRouteLocksImpl vrli, IApplication application, bool runningInArcMap)
        {
            InitializeComponent();
            // Must be set before the Populate calls below, because filling the combo boxes raises
            // SelectedIndexChanged.
            _formLoading = true;

            //If not running in ArcMap disable controls that require ArcMap.
            if (!runningInArcMap)
            {
                // The map-dependent buttons stay disabled outside ArcMap. The form's MouseMove
                // handler still shows their tooltips, because disabled controls do not raise mouse
                // events themselves.
                btnZoom.Enabled = false;
                btnCenter.Enabled = false;
                btnLockRouteTool.Enabled = false;
                btnLockSelectedRoutes.Enabled = false;
                btnLockCenterlineTool.Enabled = false;
                btnLockSelectedCenterlines.Enabled = false;
                btnUnlockRouteTool.Enabled = false;
                btnUnlockSelectedRoutes.Enabled = false;
                btnUnlockCenterlineTool.Enabled = false;
                btnUnlockSelectedCenterlines.Enabled = false;
                menuZoom.Enabled = false;
                menuCenter.Enabled = false;
            }

            // The columns come from the designer. SortDataGridView and the sort glyph code look
            // columns up by their designer Name.
            dgvRouteLocks.AutoGenerateColumns = false;
            txtRoute.AutoCompleteMode = AutoCompleteMode.Suggest;
            txtRoute.AutoCompleteSource = AutoCompleteSource.CustomSource;
            // Starts empty. RefreshAutoCompleteList fills it as the user types.
            txtRoute.AutoCompleteCustomSource = null;

            //Assign the View Route Locks Implementation and process the Route Locks Table
            _vrli = vrli;
            _vrli.PopulateDataGridView(dgvRouteLocks, lblLrs, cboLrs, btnTransferHighlightedLocks, btnTransferAllLocks);
            _vrli.PopulateComboboxes(cboUser, cboVersion, cboEvent, cboLrs);

            //Process information needed by "Add Route Lock" logic
            if (runningInArcMap)
            {
                // This state is set once here. MapSelectionChanged, ContentsChanged, ItemAdded and
                // ItemDeleted keep it current afterwards.
                btnLockSelectedRoutes.Enabled = !_vrli.NoRouteSelected();
                btnUnlockSelectedRoutes.Enabled = !_vrli.NoRouteSelected();
                btnLockSelectedCenterlines.Enabled = !_vrli.NoCenterlineSelected();
                btnUnlockSelectedCenterlines.Enabled = !_vrli.NoCenterlineSelected();
                btnLockRouteTool.Enabled = !_vrli.NoNetworkLayer();
                btnUnlockRouteTool.Enabled = !_vrli.NoNetworkLayer();
                btnLockCenterlineTool.Enabled = !_vrli.NoCenterlineLayer();
                btnUnlockCenterlineTool.Enabled = !_vrli.NoCenterlineLayer();
            }

            // The event handlers read _runningInArcMap, so it is assigned before
            // InitEventListeners subscribes them.
            _runningInArcMap = runningInArcMap;
            _application = application;  //Assign parameter fields to local fields
            _ext = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;
            // Paired with InitEventListeners(false) in FormClosed.
            InitEventListeners(true);

            // From here on, combo box and text changes filter the grid.
            _formLoading = false;
        }

        #endregion Constructor

        #region Initialize Map Event Listeners

        /// <summary>
        /// The map and document whose events are listened to; kept so that detaching reaches the
        /// same objects that were attached.
        /// </summary>
        private ESRI.ArcGIS.Carto.IActiveViewEvents_Event _activeViewEvents;
        private ESRI.ArcGIS.ArcMapUI.IDocumentEvents_Event _documentEvents;

        /// <summary>
        /// Attaches (true) or detaches (false) the handlers of the focus map's selection and
        /// content changes, of the document closing and of the route lock tool's envelope.
        /// Outside ArcMap there is no map document, so only the extension is listened to.
        /// </summary>
        private void InitEventListeners(bool attach)
        {
            if (attach)
            {
                var mxDocument = _application.Document as ESRI.ArcGIS.ArcMapUI.IMxDocument;
                _documentEvents = mxDocument as ESRI.ArcGIS.ArcMapUI.IDocumentEvents_Event;
                _activeViewEvents = mxDocument == null ? null : mxDocument.FocusMap as ESRI.ArcGIS.Carto.IActiveViewEvents_Event;

                if (_activeViewEvents != null)
                {
                    _activeViewEvents.SelectionChanged += MapSelectionChanged;
                    _activeViewEvents.ContentsChanged += ContentsChanged;
                    _activeViewEvents.ItemAdded += ItemAdded;
                    _activeViewEvents.ItemDeleted += ItemDeleted;
                }
                if (_documentEvents != null)
                    _documentEvents.BeforeCloseDocument += BeforeMxDocumentClosed;
                if (_ext != null)
                    _ext.RouteLockSelectionChanged += RouteLockSelectionChanged;
            }
            else
            {
                if (_activeViewEvents != null)
                {
                    _activeViewEvents.SelectionChanged -= MapSelectionChanged;
                    _activeViewEvents.ContentsChanged -= ContentsChanged;
                    _activeViewEvents.ItemAdded -= ItemAdded;
                    _activeViewEvents.ItemDeleted -= ItemDeleted;
                    _activeViewEvents = null;
                }
                if (_documentEvents != null)
                {
                    _documentEvents.BeforeCloseDocument -= BeforeMxDocumentClosed;
                    _documentEvents = null;
                }
                if (_ext != null)
                    _ext.RouteLockSelectionChanged -= RouteLockSelectionChanged;
            }
        }

        /// <summary>
        /// Set when the map selection changes for route selectability.
        /// </summary>
        private void MapSelectionChanged()
        {
            if (!_runningInArcMap)
            {
                return;
            }

            btnLockSelectedRoutes.Enabled = !_vrli.NoRouteSelected();
            btnUnlockSelectedRoutes.Enabled = !_vrli.NoRouteSelected();
            btnLockSelectedCenterlines.Enabled = !_vrli.NoCenterlineSelected();
            btnUnlockSelectedCenterlines.Enabled = !_vrli.NoCenterlineSelected();
        }

        private void ContentsChanged()
        {
            if (!_runningInArcMap)
            {
                return;
            }

            btnLockRouteTool.Enabled = !_vrli.NoNetworkLayer();
            btnUnlockRouteTool.Enabled = !_vrli.NoNetworkLayer();
            btnLockCenterlineTool.Enabled = !_vrli.NoCenterlineLayer();
            btnUnlockCenterlineTool.Enabled = !_vrli.NoCenterlineLayer();
        }

        private void ItemAdded(object item)
        {
            if (!_runningInArcMap)
            {
                return;
            }

            btnLockRouteTool.Enabled = !_vrli.NoNetworkLayer();
            btnUnlockRouteTool.Enabled = !_vrli.NoNetworkLayer();
            btnLockCenterlineTool.Enabled = !_vrli.NoCenterlineLayer();
            btnUnlockCenterlineTool.Enabled = !_vrli.NoCenterlineLayer();
        }

        private void ItemDeleted(object item)
        {
            if (!_runningInArcMap)
            {
                return;
            }

            btnLockRouteTool.Enabled = !_vrli.NoNetworkLayer();
            btnUnlockRouteTool.Enabled = !_vrli.NoNetworkLayer();
            btnLockCenterlineTool.Enabled = !_vrli.NoCenterlineLayer();
            btnUnlockCenterlineTool.Enabled = !_vrli.NoCenterlineLayer();
        }

        /// <summary>
        /// Set for closing.
        /// </summary>
        /// <returns></returns>
        private bool BeforeMxDocumentClosed()
        {
            // Closing the form runs FormClosed, which unsubscribes the map listeners and clears
            // the lock graphic.
            Close();
            return false;
        }

        #endregion Initialize Map Event Listeners

        #region Form Events

        /// <summary>
        /// Called when the form is loaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void ViewRouteLocksForm_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Called when the form is closed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void ViewRouteLocksForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Clears the map highlight, unsubscribes from map events, then returns keyboard focus
            // to the ArcMap main window.
            _vrli.ToggleRouteLockGraphic(false);
            InitEventListeners(false);
            SafeNativeMethods.SetFocus(new IntPtr(_application.hWnd));
        }

        /// <summary>
        /// Called when the mouse is moved.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Mouse event args.</param>
        private void ViewRouteLocksForm_MouseMove(object sender, MouseEventArgs e)
        {
            // GetChildAtPoint returns only direct children under the pointer. Only a disabled
            // child shows a tip here, and only one tip is open at a time. The tip is centred on
            // the control and lasts AutoPopDelay, which is 3000 ms.
            Control childControl = GetChildAtPoint(e.Location);
            if (childControl != null)
            {
                if (!childControl.Enabled && _currentToolTipControl == null)
                {
                    string message = toolTip.GetToolTip(childControl);
                    toolTip.Show(message, childControl, childControl.Width / 2, childControl.Height / 2, toolTip.AutoPopDelay);
                    _currentToolTipControl = childControl;
                }
            }
            else if (_currentToolTipControl != null)
            {
                toolTip.Hide(_currentToolTipControl);
                _currentToolTipControl = null;
            }
        }

        /// <summary>
        /// Called when the column header is clicked to sort the grid.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Data grid view cell mouse event args.</param>
        private void dgvRouteLocks_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // The column and order are kept so a later filter can re-sort the same way.
            _sortedColumnIndex = e.ColumnIndex;
            string columnName = dgvRouteLocks.Columns[e.ColumnIndex].Name;
            _sortOrder = GetSortOrder(e.ColumnIndex);

            _vrli.SortDataGridView(dgvRouteLocks, columnName, _sortOrder);
            // The glyph holds the current direction. GetSortOrder reads it on the next click to
            // decide the toggle.
            dgvRouteLocks.Columns[e.ColumnIndex].HeaderCell.SortGlyphDirection = _sortOrder;
        }

        /// <summary>
        /// Get the current sort order
        /// </summary>
        /// <param name="columnIndex">The column index.</param>
        /// <returns>The sort order.</returns>
        private SortOrder GetSortOrder(int columnIndex)
        {
            SortOrder sortOrder;
            // Each click on the same column toggles the order: None→Ascending,
            // Ascending→Descending, Descending→Ascending. Clicking another column starts that
            // column at Ascending, because the loop below resets every other glyph to None.
            if (dgvRouteLocks.Columns[columnIndex].HeaderCell.SortGlyphDirection == SortOrder.None ||
                dgvRouteLocks.Columns[columnIndex].HeaderCell.SortGlyphDirection == SortOrder.Descending)
            {
                sortOrder = SortOrder.Ascending;
            }
            else
            {
                sortOrder = SortOrder.Descending;
            }

            for (int i = 0; i < dgvRouteLocks.Columns.Count; i++)
            {
                dgvRouteLocks.Columns[i].HeaderCell.SortGlyphDirection = i == columnIndex ? sortOrder : SortOrder.None;
            }

            return sortOrder;
        }

        /// <summary>
        /// Filter and sorts the grid.
        /// </summary>
        private void FilterAndSortTheGrid()
        {
            if (_formLoading)
            {
                return;
            }

            _vrli.FilterDataGridView(dgvRouteLocks, cboUser, cboVersion, cboEvent, txtRoute, cboLrs);
            // Filtering rebuilds the visible rows, so the remembered sort is applied again on top
            // of the new rows.
            if (_sortedColumnIndex != null)
            {
                string columnName = dgvRouteLocks.Columns[(int)_sortedColumnIndex].Name;
                _vrli.SortDataGridView(dgvRouteLocks, columnName, _sortOrder);
                dgvRouteLocks.Columns[(int)_sortedColumnIndex].HeaderCell.SortGlyphDirection = _sortOrder;
            }

            // The transfer buttons are only considered when PopulateDataGridView or
            // ShowTransferLockButtons has made them visible.
            if (!btnTransferHighlightedLocks.Visible)
            {
                return;
            }

            // Transfer needs a version beyond the first entry of cboVersion. It also needs an LRS
            // beyond the first entry of cboLrs, unless the LRS combo is hidden. "Highlighted" also
            // needs at least one selected row, and "all" needs at least one visible row.
            btnTransferHighlightedLocks.Enabled = (cboLrs.SelectedIndex > 0 || !cboLrs.Visible) && cboVersion.SelectedIndex > 0 && dgvRouteLocks.SelectedRows.Count > 0;
            btnTransferAllLocks.Enabled = (cboLrs.SelectedIndex > 0 || !cboLrs.Visible) && cboVersion.SelectedIndex > 0 && dgvRouteLocks.RowCount > 0;
        }

        /// <summary>
        /// Updates the status bar with the number of items in the grid and the total route locks.
        /// </summary>
        private void UpdateStatusBar()
        {
            if (_vrli != null)
            {
                // Argument 0 is the number of rows passing the filters, and argument 1 is the
                // total lock count. For example, 12 and 40 when 12 of 40 locks are shown.
                statusLabel.Text = string.Format(Resources.NumberOutOfTotalLocks, dgvRouteLocks.RowCount, _vrli.LockCount);
            }
        }

        /// <summary>
        /// Called when the user combo selected index has changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void cboUser_SelectedIndexChanged(object sender, EventArgs e)
        {
            FilterAndSortTheGrid();
        }

        /// <summary>
        /// Called when the version combo selected index has changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void cboVersion_SelectedIndexChanged(object sender, EventArgs e)
        {
            FilterAndSortTheGrid();
        }

        /// <summary>
        /// Called when the event combo selected index has changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void cboEvent_SelectedIndexChanged(object sender, EventArgs e)
        {
            FilterAndSortTheGrid();
        }

        /// <summary>
        /// Called when the linear reference schema has changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void cboLrs_SelectedIndexChanged(object sender, EventArgs e)
        {
            // During construction, PopulateDataGridView already sets the transfer buttons, so this
            // call is skipped then.
            if (!_formLoading)
            {
                _vrli.ShowTransferLockButtons(cboLrs, btnTransferHighlightedLocks, btnTransferAllLocks);
            }
            FilterAndSortTheGrid();
        }

        /// <summary>
        /// Called when the route text has changed and refreshes the auto complete list.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void txtRoute_TextChanged(object sender, EventArgs e)
        {
            // Typing only refreshes the suggestions. The grid is filtered on Enter (KeyUp) or when
            // the box loses focus (Validating).
            if (!_formLoading)
            {
                _vrli.RefreshAutoCompleteList(txtRoute);
            }
        }

        /// <summary>
        /// Called when the user presses the enter key.  This filters the grid.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Key event args.</param>
        private void txtRoute_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Return)
            {
                FilterAndSortTheGrid();
            }
        }

        /// <summary>
        /// Called when the route text is validated
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Cancel event args.</param>
        private void txtRoute_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            FilterAndSortTheGrid();
        }

        /// <summary>
        /// Called when the grid selection changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void dgvRouteLocks_SelectionChanged(object sender, EventArgs e)
        {
            // Skipped while _formLoading so bulk row removals do not redraw the map. Callers that
            // set the flag call this handler again afterwards.
            if (!_formLoading)
            {
                _vrli.HighlightLockedRoutes(dgvRouteLocks);
            }

            btnClear.Enabled = dgvRouteLocks.SelectedRows.Count > 0;
            btnUnlockHighlightedRoutes.Enabled = dgvRouteLocks.SelectedRows.Count > 0;
            if (btnTransferHighlightedLocks.Visible)
            {
                btnTransferHighlightedLocks.Enabled = (cboLrs.SelectedIndex > 0 || !cboLrs.Visible) && (cboVersion.SelectedIndex > 0 && dgvRouteLocks.RowCount > 0) && dgvRouteLocks.SelectedRows.Count > 0;
            }
            if (_runningInArcMap)
            {
                btnZoom.Enabled = dgvRouteLocks.SelectedRows.Count > 0;
                btnCenter.Enabled = dgvRouteLocks.SelectedRows.Count > 0;
            }
        }

        /// <summary>
        /// Called when the user selects the grid with the mouse.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Data grid view cell mouse event args.</param>
        private void dgvRouteLocks_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            // The menu opens only on a right-click over a row that is already selected, because
            // its items act on the highlighted rows. e.X and e.Y are relative to the cell, so the
            // cell's display rectangle offset is added to get grid coordinates.
            if (e.Button == MouseButtons.Right && e.ColumnIndex >= 0 && e.RowIndex >= 0 && dgvRouteLocks.Rows[e.RowIndex].Selected)
            {
                Rectangle r = dgvRouteLocks.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
                Point p = new Point(r.X + e.X, r.Y + e.Y);
                cmsMenu.Show(dgvRouteLocks, p);
            }
        }

        /// <summary>
        /// Called when rows added to the grid to update the status bar.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Data grid view rows added event args.</param>
        private void dgvRouteLocks_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            // Keeps the count and the "transfer all" button in step with every row change,
            // including those made by the controller.
            UpdateStatusBar();
            if (btnTransferHighlightedLocks.Visible)
            {
                btnTransferAllLocks.Enabled = (cboLrs.SelectedIndex > 0 || !cboLrs.Visible) && cboVersion.SelectedIndex > 0 && dgvRouteLocks.RowCount > 0;
            }
        }

        /// <summary>
        /// Called when rows removed to from the grid to update the status bar.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Data grid view rows removed event args.</param>
        private void dgvRouteLocks_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            UpdateStatusBar();
            if (btnTransferHighlightedLocks.Visible)
            {
                btnTransferAllLocks.Enabled = (cboLrs.SelectedIndex > 0 || !cboLrs.Visible) && cboVersion.SelectedIndex > 0 && dgvRouteLocks.RowCount > 0;
            }
        }

        /// <summary>
        /// Called when the zoom to routes button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void btnZoom_Click(object sender, EventArgs e)
        {
            _vrli.ZoomToHighlightedRoutes();
        }

        /// <summary>
        /// Called when the center on routes button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void btnCenter_Click(object sender, EventArgs e)
        {
            _vrli.CenterOnHighlightedRoutes();
        }

        /// <summary>
        /// Called when the highlight all button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void btnHighlightAll_Click(object sender, EventArgs e)
        {
            // SelectAll raises SelectionChanged, which highlights every listed lock on the map and
            // can take a while.
            Cursor = Cursors.WaitCursor;
            dgvRouteLocks.SelectAll();
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Called when the clear highlights button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void btnClear_Click(object sender, EventArgs e)
        {
            dgvRouteLocks.ClearSelection();
        }

        /// <summary>
        /// Called when the route tool button is clicked to activate the route tool.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void btnLockRouteTool_Click(object sender, EventArgs e)
        {
            // The shared tool reports its envelope through RouteLockSelectionChanged.
            _activeTool = ActiveTool.LockRouteTool;
            //activate route tool
            _application.ActivateTool("ESRI.Solutions.RoadsAndHighways.UI.Tools.SelectRouteLockTool");
        }

        /// <summary>
        /// Called when the lock selected routes button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void btnLockSelectedRoutes_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            // The flag is not set here, so rows added by the lock are highlighted as they change.
            // The grid is then re-filtered and re-sorted so new locks obey the current filters.
            _vrli.LockSelectedRoutes(this, dgvRouteLocks, tsProgressBar);
            FilterAndSortTheGrid();
            UpdateStatusBar();
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Called when the Add Centerline Lock Tool button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void btnLockCenterlineTool_Click(object sender, EventArgs e)
        {
            _activeTool = ActiveTool.LockCenterlineTool;
            //activate route tool
            _application.ActivateTool("ESRI.Solutions.RoadsAndHighways.UI.Tools.SelectRouteLockTool");
        }

        /// <summary>
        /// Called when the add selected locks button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void btnLockSelectedCenterlines_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            _vrli.LockSelectedCenterlines(this, dgvRouteLocks, tsProgressBar);
            FilterAndSortTheGrid();
            UpdateStatusBar();
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Called when the remove highlighted locks button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void btnUnlockHighlightedRoutes_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            // Suppresses per-row highlighting and filtering while the unlocked rows are removed.
            _formLoading = true;

            _vrli.UnlockHighlightedRoutes(this, dgvRouteLocks);
            
            UpdateStatusBar();
            _formLoading = false;
            Cursor = Cursors.Default;
            // Run once after clearing the flag to refresh the buttons and the map highlight. The
            // handler does not use its arguments, so null is passed.
            dgvRouteLocks_SelectionChanged(null, null);
        }

        /// <summary>
        /// Called when the Remove Route Lock Tool button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void btnUnlockRouteTool_Click(object sender, EventArgs e)
        {
            _activeTool = ActiveTool.UnlockRouteTool;
            //activate route tool
            _application.ActivateTool("ESRI.Solutions.RoadsAndHighways.UI.Tools.SelectRouteLockTool");
        }

        /// <summary>
        /// Called when the remove selected locks button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void btnUnlockSelectedRoutes_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            _formLoading = true;
            _vrli.UnlockSelectedRoutes(this, dgvRouteLocks);
            UpdateStatusBar();
            _formLoading = false;
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Called when the Remove Centerline Lock Tool button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void btnUnlockCenterlineTool_Click(object sender, EventArgs e)
        {
            _activeTool = ActiveTool.UnlockCenterlineTool;
            //activate route tool
            _application.ActivateTool("ESRI.Solutions.RoadsAndHighways.UI.Tools.SelectRouteLockTool");
        }

        /// <summary>
        /// Called when the remove selected locks button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void btnUnlockSelectedCenterlines_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            _formLoading = true;
            _vrli.UnlockSelectedCenterlines(this, dgvRouteLocks);
            UpdateStatusBar();
            _formLoading = false;
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Called when the refresh button is clicked to reload the locks from the database.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void btnRefresh_Click(object sender, EventArgs e)
        {
            _formLoading = true;
            // The highlighted rows are about to be replaced, so their graphic is cleared first.
            _vrli.ToggleRouteLockGraphic(false);
            _vrli.PopulateDataGridView(dgvRouteLocks, lblLrs, cboLrs, btnTransferHighlightedLocks, btnTransferAllLocks);
            _vrli.PopulateComboboxes(cboUser, cboVersion, cboEvent, cboLrs);
            // One filter after repopulating re-applies the user's filters and sort, instead of one
            // filter per combo box change.
            _formLoading = false;
            FilterAndSortTheGrid();
        }

        /// <summary>
        /// Called when the transfer highlighted locks button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void btnTransferHighlightedLocks_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            _formLoading = true;

            // true limits the transfer to highlighted rows. false, in the handler below, transfers
            // all listed rows.
            _vrli.TransferLocks(this, dgvRouteLocks, true);
            
            UpdateStatusBar();
            _formLoading = false;
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Called when the transfer all locks button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void btnTransferAllLocks_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            _formLoading = true;

            _vrli.TransferLocks(this, dgvRouteLocks, false);

            UpdateStatusBar();
            _formLoading = false;
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Called when the context menu zoom to item is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void menuZoom_Click(object sender, EventArgs e)
        {
            _vrli.ZoomToHighlightedRoutes();
        }

        /// <summary>
        /// Called when the context menu center on item is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void menuCenter_Click(object sender, EventArgs e)
        {
            _vrli.CenterOnHighlightedRoutes();
        }

        /// <summary>
        /// Called when the context menu unlock item is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void menuUnlock_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;

            _vrli.UnlockHighlightedRoutes(this, dgvRouteLocks);
            
            Cursor = Cursors.Default;
        }

        #endregion Form Events

        #region Tools

        /// <summary>
        /// Called when the route lock is changed.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Event args.</param>
        private void RouteLockSelectionChanged(object sender, RouteLockSelectionChangedEventArgs e)
        {
            //Remove current tool
            _application.CurrentTool = null;
            // Clearing the current tool makes each tool activation one-shot. The user must press
            // the button again for another envelope.
            Cursor = Cursors.WaitCursor;
            _formLoading = true;

            if (_activeTool == ActiveTool.UnlockRouteTool)
            {
                _vrli.UnlockRoutesSelectedByEnvelope(this, dgvRouteLocks, e.Envelope);
            }
            else if (_activeTool == ActiveTool.UnlockCenterlineTool)
            {
                _vrli.UnlockCenterlinesSelectedByEnvelope(this, dgvRouteLocks, e.Envelope);
            }
            else if (_activeTool == ActiveTool.LockRouteTool)
            {
                _vrli.LockRoutesSelectedByEnvelope(this, dgvRouteLocks, tsProgressBar, e.Envelope);
                // The flag is cleared before filtering because FilterAndSortTheGrid does nothing
                // while it is set. Only the lock branches re-filter, so that new rows match the
                // filters.
                _formLoading = false;
                FilterAndSortTheGrid();
            }
            else if (_activeTool == ActiveTool.LockCenterlineTool)
            {
                _vrli.LockCenterlinesSelectedByEnvelope(this, dgvRouteLocks, tsProgressBar, e.Envelope);
                _formLoading = false;
                FilterAndSortTheGrid();
            }
            UpdateStatusBar();
            // Resets the flag for the unlock branches, which leave it set up to here.
            _formLoading = false;
            Cursor = Cursors.Default;
        }

        #endregion Tools
    }
}

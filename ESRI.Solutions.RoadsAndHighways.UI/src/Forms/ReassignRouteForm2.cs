/*
 * Shows a grid of route attributes for a route being reassigned, filled in from route id values
 * and a network feature. It saves the edited values onto the extension's selected redline. The
 * constructor takes its state from the shared highways extension and builds a CreateRouteImpl
 * helper, and that helper does all filling and checking of the grid. Back stores the values in
 * column 1 by row index into UserDefinedSettings and closes with Retry, and
 * RestoreUserDefinedSettings writes such a list back into the grid. Handlers for stopping an edit
 * session and for a change of route selection are attached at the end of the constructor and
 * detached in Dispose. While the user types, key presses in numeric cells are filtered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.HelperClasses;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    public partial class ReassignRouteForm2 : Form, IRouteEditForm
    {
        /// <summary>
        /// Taken from the shared extension in the constructor and used by every handler; the
        /// selected redline that OK writes to also comes from the extension.
        /// </summary>
        private readonly IApplication _application;
        private readonly HighwayDataManagementExtension _ext;
        private readonly Lrs _lrs;
        private readonly IFeatureClass _mres;
        private readonly Network _network;

        /// <summary>
        /// Builds, fills, reads and checks the attribute grid; every grid operation in this form
        /// goes through this helper.
        /// </summary>
        private CreateRouteImpl _cri;

        /// <summary>
        /// One formatted value from column 1 for each grid row, with index i matching row i. Back
        /// fills it and RestoreUserDefinedSettings reads it, so the grid must list its rows in the
        /// same order when the values are restored.
        /// </summary>
        public List<string> UserDefinedSettings { get; set; }

        public ReassignRouteForm2(
            IApplication application,
            IFeature networkFeature,
            string routeId,
            List<string> routeIds)
        {
            // Must run first, because every following step uses the designer's controls.
            InitializeComponent();

            // Turn on Right to left
            GlobalizationHelper.SetRightToLeft(this);

            // Starts with no stored values, so a restore has nothing to write until Back fills the
            // list.
            this.UserDefinedSettings = null;

            // set the read only fields
            txtRouteId.Text = routeId;

            // set default dialog result
            this.DialogResult = DialogResult.Cancel;

            // When the data grid gets focus anywhere an edit cell must be current.                        
            dgvRouteFields.EditMode = DataGridViewEditMode.EditOnEnter;

            // loop thru the columns
            foreach (DataGridViewColumn col in dgvRouteFields.Columns)
            {
                // Sorting is turned off so rows keep their order; Back and
                // RestoreUserDefinedSettings pair values with rows only by index.
                col.SortMode = DataGridViewColumnSortMode.NotSortable;
            }
            _application = application;
            _ext =
                _application.GetHighwaysToolsSharedExt() as
                HighwayDataManagementExtension;
            _mres = _ext.PersistedNetworkFeatureClass;
            _lrs = _ext.Lrs;
            _network = _ext.Network;

            // Created after the extension's LRS, network and feature class are read, because the
            // helper needs all three before it can set up the grid.
            _cri = new CreateRouteImpl(_lrs, _network, _mres);

            // Setup the control cells
            _cri.SetupRouteAttributesDataGridView(this.dgvRouteFields, true);

            // If subtypes, setup the remaining cells
            // if multi-part and no routeIds then parse
            ICollection<IField> routeIdFields = _ext.GetRouteIdFields();
            if (routeIdFields != null)
            {
                // An empty list from the caller counts as no values, which lets the lookup or the
                // parse below supply them.
                List<string> routeIdValues = routeIds.IsEmpty() ? null : routeIds;
                // The caller's values win. A lookup by route id runs only when none are given and
                // the network has more than one route field name. Parsing runs only when routeIdValues is
                // still null after that.
                if (routeIdValues.IsEmpty() && _network.GetRouteFieldNames().Count > 1)
                {
                    // Passes the extension's temporal date along with the route id, so the lookup
                    // runs against the same date the extension uses.
                    routeIdValues = RouteUtils.GetRouteIds(_lrs, _network, _ext.PersistedNetworkFeatureClass, _ext.TemporalDate, routeId);
                }
                if (routeIdValues == null)
                {
                    routeIdValues = _network.ParseRouteId(routeId, routeIdFields);
                }

                // Pairs each route id field with its value. The route id cells are updated first
                // and the subtype-dependent cells second, both from these same pairs.
                var routeIdFieldsAndValues = LrsRouteUtils.GetRouteIdFieldNamesAndValues(routeIdFields, routeIdValues);
                _cri.UpdateRouteIdCells(this.dgvRouteFields, routeIdFieldsAndValues);
                _cri.ResetSubtypeDependentCells(this.dgvRouteFields, routeIdFieldsAndValues);
            }

            // Runs whether or not the network has route id fields. Listeners are attached only
            // after the grid is filled, so a selection change cannot arrive while the grid is
            // still being built.
            _cri.UpdateOptionalCells(this.dgvRouteFields, networkFeature);
            ManageEventListeners(true);
        }

        /// <summary>
        /// Writes stored values back into column 1, row by row. Text cells take the string as it
        /// is. Combo cells take it only when a coded value has that Name, because Back stored the
        /// display text. Any exception, such as having fewer stored values than rows, is caught,
        /// and the rows already written keep their new values.
        /// </summary>
        public void RestoreUserDefinedSettings()
        {
            try
            {
                if (this.UserDefinedSettings.IsEmpty()) return;

                for (int i = 0; i < this.dgvRouteFields.RowCount; i++)
                {
                    DataGridViewCell dgvc = this.dgvRouteFields[1, i];
                    if (dgvc is DataGridViewTextBoxCell)
                    {
                        dgvc.Value = this.UserDefinedSettings[i];
                    }
                    else if (dgvc is DataGridViewComboBoxCell)
                    {
                        var cbc = dgvc as DataGridViewComboBoxCell;
                        var cvs = cbc.DataSource as List<CodedValue>;
                        if (cvs != null)
                        {
                            // For example, a stored "North" sets the cell only if some coded value
                            // is named "North"; if none is, the cell keeps its current value.
                            var cv = cvs.Find(cd => cd.Name == this.UserDefinedSettings[i]);
                            if (cv != null)
                                dgvc.Value = cv.Name;
                        }
                    }
                }
            }
            catch (Exception)
            {                
            }
        }

        /// <summary>
        /// Closes the form whenever the edit session stops; the save flag is not looked at.
        /// </summary>
        private void OnStopEditing(bool save)
        {
            this.Close();
        }

        /// <summary>
        /// Attaches (true) or detaches (false) the handlers of the editor's stop editing and of the
        /// extension's route selection change. Detaching twice does no harm.
        /// </summary>
        private void ManageEventListeners(bool attach)
        {
            // When no editor is found, only the extension's route selection event gets wired or
            // unwired.
            var editEvents = ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods.ApplicationExtensionMethods.GetEditor(_application) as ESRI.ArcGIS.Editor.IEditEvents_Event;
            if (attach)
            {
                if (editEvents != null)
                    editEvents.OnStopEditing += OnStopEditing;
                _ext.RouteSelectionChanged += RouteSelectionChanged;
            }
            else
            {
                if (editEvents != null)
                    editEvents.OnStopEditing -= OnStopEditing;
                _ext.RouteSelectionChanged -= RouteSelectionChanged;
            }
        }

        #region Overrides

        /// <summary>
        /// Listeners are detached before anything else, even when disposing is false, so neither
        /// the editor nor the extension keeps calling into this form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            ManageEventListeners(false);
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Stores the current cell values and returns to the previous step
        /// </summary>
        private void btnBack_Click(object sender, EventArgs e)
        {
            // A new list each time, so values from an earlier Back are replaced.
            // EditedFormattedValue includes an edit not yet committed in the current cell. For a
            // combo cell it gives the display name, which is what RestoreUserDefinedSettings
            // matches against.
            this.UserDefinedSettings = new List<string>();
            for (int i = 0; i < this.dgvRouteFields.RowCount; i++)
            {
                DataGridViewCell dgvc = this.dgvRouteFields[1, i];
                this.UserDefinedSettings.Add(dgvc.EditedFormattedValue.ToString());
            }
            this.DialogResult = DialogResult.Retry;
            this.Close();
        }

        private void toolSelectRoute_Click(object sender, EventArgs e)
        {
            // Activates the map tool by its full type name string; the form itself stays open.
            _application.ActivateTool("ESRI.Solutions.RoadsAndHighways.UI.Tools.SelectRouteTool");
        }

        /// <summary>
        /// Resets column 1. A text cell takes its field's default value, or null when no field is
        /// tagged. A combo cell first takes the first coded value's name, then the name of the
        /// coded value whose Value converts to the same string as the field default. For example,
        /// default 2 with values 1:"A" and 2:"B" gives "B". An empty or missing list clears the
        /// cell.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e)
        {
            // Reset the dgv to the default values
            for (int i = 0; i < this.dgvRouteFields.RowCount; i++)
            {
                DataGridViewCell dgvc = this.dgvRouteFields[1, i];
                var fld = dgvc.Tag as IField;
                if (dgvc is DataGridViewTextBoxCell)
                {
                    var tbc = dgvc as DataGridViewTextBoxCell;
                    if (fld != null)
                    {
                        tbc.Value = fld.DefaultValue;
                    }
                    else
                    {
                        tbc.Value = null;
                    }
                }
                else if (dgvc is DataGridViewComboBoxCell)
                {
                    var cbc = dgvc as DataGridViewComboBoxCell;
                    var cvs = cbc.DataSource as List<CodedValue>;
                    if (cvs != null && cvs.Count > 0)
                    {
                        cbc.Value = cvs[0].Name;
                        if (fld != null && fld.DefaultValue != null)
                        {
                            var v = Convert.ToString(fld.DefaultValue);

                            foreach (var cv in cvs)
                            {
                                if (Convert.ToString(cv.Value) == v)
                                {
                                    cbc.Value = cv.Name;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        cbc.Value = null;
                    }
                }
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Validates the cells and stores the route attributes on the selected redline
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            // The route name is checked first, then each cell in column 1. The first failure shows
            // its message in the status strip and in a message box, and the form stays open.
            string emsg;
            if (!_cri.ValidateRouteName(this.dgvRouteFields, this.txtRouteId.Text, out emsg))
            {
                this.toolStripStatusLabel1.Text = emsg;
                MsgHelper.ShowInfoMesssage(emsg, Resources.Reassign);
                return;
            }

            // Need all cells validated before we create the route
            for (int i = 0; i < this.dgvRouteFields.RowCount; i++)
            {
                if (!_cri.ValidateCellValue(this.dgvRouteFields, 1, i, out emsg))
                {
                    this.toolStripStatusLabel1.Text = emsg;
                    MsgHelper.ShowInfoMesssage(emsg, Resources.Reassign);
                    return;
                }
            }

            var redline = this._ext.RedlineSelected;
            // A new dictionary each time, so attributes stored by an earlier OK on this redline
            // are replaced.
            redline.OptionalRouteAttributes = new Dictionary<string, object>();
            for (int i = 0; i < dgvRouteFields.RowCount; i++)
            {
                DataGridViewCell dgvc = this.dgvRouteFields[1, i];
                if (!dgvc.ReadOnly)
                {
                    object cellValue = _cri.GetCellValue(dgvc);
                    var fld = dgvc.Tag as IField;
                    // Only editable cells with a tagged field are stored, keyed by field name; if
                    // a name repeats, the value from the first row is kept.
                    if (fld != null && !redline.OptionalRouteAttributes.ContainsKey(fld.Name))
                    {
                        redline.OptionalRouteAttributes.Add(fld.Name, cellValue);
                    }
                }
            }
            // The redline read from RedlineSelected is handed back through RedlineSelected2.
            this._ext.RedlineSelected2 = redline;

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Refills the grid when another route is picked. If the id is not found at the extension's
        /// temporal date, nothing changes. Unlike the constructor, only the subtype-dependent cells
        /// are reset, so the route id cells and txtRouteId keep the route being reassigned.
        /// </summary>
        private void RouteSelectionChanged(object sender, RouteSelectionChangedEventArgs e)
        {
            if (e != null && e.RouteId != null)
            {                
                var rid = e.RouteId;

                // Get the route using the history mode
                var networkRouteRepository =
                    new NetworkRouteRepository(_lrs, _network.NetworkId, false)
                    { TemporalViewDate = _ext.TemporalDate };
                var nr = networkRouteRepository.GetSingleByRouteId(rid);
                if (nr != null)
                {
                    // We need a list of the route id values.
                    ICollection<IField> routeIdFields = _ext.GetRouteIdFields();
                    if (routeIdFields != null)
                    {
                        var routeIdValues = e.RouteIdValues;
                        // Values carried by the event win. Otherwise the same order as in the
                        // constructor applies, and parsing runs only when the lookup left the
                        // values null.
                        if (routeIdValues.IsEmpty())
                        {
                            if (_network.GetRouteFieldNames().Count > 1)
                            {
                                routeIdValues = RouteUtils.GetRouteIds(_lrs, _network, _ext.PersistedNetworkFeatureClass, _ext.TemporalDate, rid);
                            }
                            if (routeIdValues == null)
                            {
                                routeIdValues = _network.ParseRouteId(rid, routeIdFields);
                            }
                        }

                        var routeIdFieldsAndValues = LrsRouteUtils.GetRouteIdFieldNamesAndValues(routeIdFields, routeIdValues);
                        _cri.ResetSubtypeDependentCells(this.dgvRouteFields, routeIdFieldsAndValues);
                    }
                    // Optional cells are filled from the picked route's feature, found by its
                    // object id in the persisted network feature class.
                    var fc = this._mres.GetFeature(nr.ObjectId);
                    _cri.UpdateOptionalCells(this.dgvRouteFields, fc);
                }
            }
 
        }

        #endregion

        #region Interface Properties

        public ActivityDataObject EditActivityData { get; set; }

        #endregion

        private void ReassignRouteForm2_Load(object sender, EventArgs e)
        {
            
        }

        private void ReassignRouteForm2_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        /// <summary>
        /// Checks only editable text cells. The message goes to both the status strip and the
        /// cell's error icon and is cleared on success. The edit is not cancelled, so OK checks
        /// every cell again.
        /// </summary>
        private void dgvRouteFields_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            DataGridViewCell dgvc = this.dgvRouteFields.Rows[e.RowIndex].Cells[e.ColumnIndex];
            // Validate if editable cell
            if (dgvc.ReadOnly || !(dgvc is DataGridViewTextBoxCell)) return;

            string emsg;
            if (_cri.ValidateCellValue(this.dgvRouteFields, e.ColumnIndex, e.RowIndex, out emsg))
            {
                emsg = string.Empty;
            }
            this.toolStripStatusLabel1.Text = emsg;
            dgvc.ErrorText = emsg;
        }

        private void dgvRouteFields_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            // Remove an existing event-handler, if present, to avoid adding multiple handlers when the editing control is reused.            
            e.Control.KeyPress -= TextBoxCell_KeyPress;

            // Only value cells in column 1 get the key filter, and only when their editing control
            // is a TextBox.
            if (this.dgvRouteFields.CurrentCell != null && this.dgvRouteFields.CurrentCell.ColumnIndex == 1)
            {
                var tb = e.Control as TextBox;
                if (tb != null)
                    tb.KeyPress += TextBoxCell_KeyPress;                
            }
        }

        /// <summary>
        /// Filters typed characters by the type of the current cell's tagged field; fields of other
        /// types, and cells with no field, accept any key.
        /// </summary>
        private void TextBoxCell_KeyPress(object sender, KeyPressEventArgs e)
        {
            DataGridViewTextBoxCell dgvc = this.dgvRouteFields.CurrentCell as DataGridViewTextBoxCell;
            if (dgvc == null) return;
            else if (dgvc.ReadOnly) return;

            var fld = dgvc.Tag as IField;
            if (fld == null) return;

            // Integer fields accept control keys, digits and a single sign typed at the start. For
            // example, with "12" entered, a '-' typed at position 2 is rejected. A sign is also
            // rejected once the text already holds one.
            if (fld.Type == esriFieldType.esriFieldTypeSmallInteger || fld.Type == esriFieldType.esriFieldTypeInteger)
            {
                if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && (e.KeyChar != '+') && (e.KeyChar != '-'))
                {
                    e.Handled = true;
                }
                if (e.KeyChar == '+' || e.KeyChar == '-')
                {                    
                    var tbec = this.dgvRouteFields.EditingControl as DataGridViewTextBoxEditingControl;
                    if (tbec != null && (tbec.SelectionStart > 0 || tbec.Text.Contains("+") || tbec.Text.Contains("-")))
                    {
                        e.Handled = true;
                        return;
                    }
                }
            }
            else if (fld.Type == esriFieldType.esriFieldTypeSingle || fld.Type == esriFieldType.esriFieldTypeDouble)
            {
                // Single and double fields follow the same sign rule and also allow one decimal
                // point. For example, with "3.1" entered, a second '.' is rejected.
                if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && (e.KeyChar != '+') && (e.KeyChar != '-') && (e.KeyChar != '.'))
                {
                    e.Handled = true;
                }
                if (e.KeyChar == '+' || e.KeyChar == '-')
                {
                    var tbec = this.dgvRouteFields.EditingControl as DataGridViewTextBoxEditingControl;
                    if (tbec != null)
                    {
                        if (tbec.SelectionStart > 0 || tbec.Text.Contains("+") || tbec.Text.Contains("-"))
                        {
                            e.Handled = true;
                        }
                    }
                }
                if (e.KeyChar == '.')
                {
                    var tbec = this.dgvRouteFields.EditingControl as DataGridViewTextBoxEditingControl;
                    if (tbec != null && tbec.Text.Contains("."))
                    {
                        e.Handled = true;
                    }
                }
            }
        }

    }
}

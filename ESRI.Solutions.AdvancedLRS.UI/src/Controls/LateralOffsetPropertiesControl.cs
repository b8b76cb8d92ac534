/*
 * Lets the user choose which field of an event table holds a lateral offset, which field holds its
 * direction, and which direction values count as negative, writing each choice straight into the
 * assigned EventTable. Setting ResultedEvent refreshes the controls: for an existing event it
 * opens the table and fills both lists, while for a new event the lists wait for a caller to pass
 * fields to PopulateOffsetFields. Choosing an offset field enables the direction list, and
 * choosing a direction field enables the negative-values box. Local events with absolute or
 * percentage reference offsets, and non-local events whose table name is a feature class name, get
 * all three inputs disabled.
 */
using System;
using System.Windows.Forms;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.UI.Controls
{
    public partial class LateralOffsetPropertiesControl : UserControl
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        private EventTable _resultedEvent;

        public EventTable ResultedEvent
        {
            get { return _resultedEvent; }
            // The setter refreshes the controls at once and reads IsNewEvent, so set IsNewEvent
            // before assigning the event.
            set { _resultedEvent = value; SetCurrentProperties(); }
        }
        public bool IsNewEvent { get; set; }
        public Network ParentNetwork { get; set; }
        public Lrs ParentLrs { get; set; }

        public LateralOffsetPropertiesControl()
        {
            InitializeComponent();
        }

        private void SetCurrentProperties()
        {
            if (_resultedEvent == null) return;
            // Events of these kinds take no offset fields here, so the inputs are disabled and
            // nothing is loaded.
            if ((_resultedEvent.IsLocal && (_resultedEvent.ReferenceOffsetType == EventReferenceOffsetType.AbsoluteOffset || _resultedEvent.ReferenceOffsetType == EventReferenceOffsetType.PercentageOffset)) ||
                (!_resultedEvent.IsLocal && _resultedEvent.InternalTableName is IFeatureClassName))
            {
                cbOffsetField.Enabled = false;
                cbOffsetDirectionField.Enabled = false;
                txtNegativeOffsetValues.Enabled = false;
                return;
            }
            // Only existing events open their table here to fill and preselect the lists. New
            // events rely on a later PopulateOffsetFields call.
            if (!IsNewEvent)
            {
                string offsetFieldn = _resultedEvent.OffsetFieldName;
                string offsetdirection = _resultedEvent.OffsetDirectionFieldName;
                var table = ResultedEvent.InternalTableName.Open() as ITable;
                PopulateOffsetFields(table.Fields);
                ComboBoxHelper.SelectItem(cbOffsetField, new[] { offsetFieldn });
                ComboBoxHelper.SelectItem(cbOffsetDirectionField, new[] { offsetdirection });
            }
            // Index 0 counts as no direction field, so only a later item enables the text box.
            txtNegativeOffsetValues.Enabled = cbOffsetDirectionField.SelectedIndex > 0;
            txtNegativeOffsetValues.Text = _resultedEvent.NegativeOffsetValues;
        }
        public void PopulateOffsetFields(IFields fields)
        {
            if (fields == null || ResultedEvent == null) return;
            if ((_resultedEvent != null && (_resultedEvent.IsLocal && (_resultedEvent.ReferenceOffsetType == EventReferenceOffsetType.AbsoluteOffset || _resultedEvent.ReferenceOffsetType == EventReferenceOffsetType.PercentageOffset)) ||
                    (!_resultedEvent.IsLocal && _resultedEvent.InternalTableName is IFeatureClassName)))
            {
                cbOffsetField.Enabled = false;
                cbOffsetDirectionField.Enabled = false;
                txtNegativeOffsetValues.Enabled = false;
                return;
            }
            // The negative-values box stays as it is until a direction field is chosen.
            cbOffsetField.Enabled = true;
            cbOffsetDirectionField.Enabled = true;

            try
            {
                ComboBoxHelper.PopulateNumericFieldsList(cbOffsetField, fields, true);
                ComboBoxHelper.PopulateFieldsList(cbOffsetDirectionField, fields, true);
            }
            catch (Exception e)
            {
                MessageBoxHelper.ShowErrorMesssageBox(_logger, e);
            }
        }

        /// <summary>
        /// Always reports success and checks nothing.
        /// </summary>
        public bool ValidateControl()
        {
            return true;
        }
        private void cbOffsetField_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (cbOffsetField.Items.Count > 0 && cbOffsetField.SelectedIndex > -1 && _resultedEvent != null)
                {
                    // Each choice goes straight into the event, with no separate apply step.
                    _resultedEvent.OffsetFieldName = cbOffsetField.SelectedItem.ToString();
                }
                // Picking index 0 disables the direction list and resets it to 0. That change
                // raises its own SelectedIndexChanged, which disables and clears the negative
                // values.
                cbOffsetDirectionField.Enabled = cbOffsetField.SelectedIndex > 0;
                if (!cbOffsetDirectionField.Enabled && cbOffsetDirectionField.SelectedIndex > 0)
                    cbOffsetDirectionField.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowErrorMesssageBox(_logger, ex);
            }
        }

        private void cbOffsetDirectionField_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (cbOffsetDirectionField.Items.Count > 0 && cbOffsetDirectionField.SelectedIndex > -1 && _resultedEvent != null)
                {
                    _resultedEvent.OffsetDirectionFieldName = cbOffsetDirectionField.SelectedItem.ToString();
                }
                txtNegativeOffsetValues.Enabled = cbOffsetDirectionField.SelectedIndex > 0;
                // Clearing the text raises TextChanged, so the event's NegativeOffsetValues is
                // emptied too.
                if (!txtNegativeOffsetValues.Enabled)
                    txtNegativeOffsetValues.Text = "";
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowErrorMesssageBox(_logger, ex);
            }
        }

        private void txtNegativeOffsetValues_TextChanged(object sender, EventArgs e)
        {
            // Every edit is copied into the event as it is typed.
            if (_resultedEvent != null)
                _resultedEvent.NegativeOffsetValues = txtNegativeOffsetValues.Text;
        }
    }
}

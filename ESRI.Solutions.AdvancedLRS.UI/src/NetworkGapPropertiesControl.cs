/*
 * Shows and edits the gap calibration settings of a network: Euclidean distance, adding increment
 * or stepping increment, the offset value, and the route length flag for carto realignment.
 * Assigning Model subscribes to the network's PropertyChanged and fills the controls through
 * InitializeControls, with _isInitializing set so the change handlers don't write back. After
 * that, every radio, textbox and checkbox handler writes straight into Model.ResultedNetwork.
 * ValidateControl is a separate check of the active increment text, for callers to run before
 * accepting the edits.
 */
using System;
using System.ComponentModel;
using ESRI.Solutions.AdvancedLRS.Core;
using System.Windows.Forms;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    /// <summary>
    /// The control to edit the Network Gap properties
    /// </summary>
    public partial class NetworkGapPropertiesControl : UserControl 
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #region Public methods

        public NetworkGapPropertiesControl()
        {
            InitializeComponent();
            chkCartoRealignBehavior.SetSize();
            radAddEuclideanDist.SetSize();
        }

        #endregion

        #region Events handling

        /// <summary>
        /// Releases the unmanaged resources and optionally releases the managed resources
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources</param>
        protected override void Dispose(bool disposing)
        {
            // The network handler is removed so a later network event cannot update labels on a
            // disposed control.
            if (disposing && components != null) components.Dispose();
            if (_model != null)
            {
                if (_model.ResultedNetwork != null)
                {
                    _model.ResultedNetwork.PropertyChanged -= ResultedNetwork_PropertyChanged;
                    _model = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>Handles the PropertyChanged event of the Network object.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void ResultedNetwork_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a unit change matters here; both labels show the same unit name because both
            // increments share the one offset measured in the network's units.
            if (e.PropertyName.Equals("UnitsOfMeasure"))
            {
                lblAddingIncrementUnits.Text = LrsUnits.GetUnitName(Model.ResultedNetwork.UnitsOfMeasure);
                lblSteppingIncrementUnits.Text = LrsUnits.GetUnitName(Model.ResultedNetwork.UnitsOfMeasure);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Perform a validation of the gap properties input to ensure that values are valid before continuing
        /// </summary>
        internal bool ValidateControl()
        {
            try
            {
                // In Euclidean mode both textboxes are cleared and read-only, so there is no
                // increment to check.
                if (radAddEuclideanDist.Checked)
                    return true;

                double increment;
                // The adding box is parsed only when its radio is checked, otherwise the stepping
                // box; for example "abc" fails here, "-1" parses but fails below, and "0.5"
                // passes.
                if (!double.TryParse(radAddingIncrement.Checked ? txtAddingIncrement.Text : txtSteppingIncrement.Text, out increment))
                {
                    Logger.Debug("Increment is not a number");
                    MessageBox.Show(Properties.Resources.EnterValidGapCalibrationIncrement, Properties.Resources.IncrementNotNumber, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                // Zero is accepted because only values below zero are rejected.
                if (increment < 0)
                {
                    Logger.Debug("Increment cannot be negative");
                    MessageBox.Show(Properties.Resources.EnterValidGapCalibrationIncrement, Properties.Resources.IncrementNotPositive, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
            catch (Exception exception)
            {
                // Any unexpected error is reported and counted as invalid input, so the caller
                // does not go on.
                MessageBoxHelper.ShowErrorMesssageBox(Logger, exception, Properties.Resources.ValidationError, null);
                return false;
            }

            return true;
        } // ValidateControl

        /// <summary>
        /// Fills the controls from the gap calibration settings of the network
        /// </summary>
        private void InitializeControls()
        {
            // Checking radios and setting text below fires the change handlers; this flag makes
            // them skip writing back to the network, and the finally block clears it even on
            // failure.
            _isInitializing = true;

            try
            {
                //Set the offset textbox default values.
                double DefaultGapCalibrationOffset = 0.001;
                // These defaults stay visible when there is no model or network, because the
                // exception thrown below is swallowed by the empty catch.
                string DefaultGapCalibrationOffsetString = DefaultGapCalibrationOffset.ToString("0.###");
                txtSteppingIncrement.Text = DefaultGapCalibrationOffsetString;
                txtAddingIncrement.Text = DefaultGapCalibrationOffsetString;

                if (Model == null || Model.LRS == null)
                    throw new LrsException(Properties.Resources.LRSNotSet);

                if (Model.ResultedNetwork != null)
                {
                    // Setting the radio first runs its CheckedChanged handler, which sets ReadOnly
                    // and clears text; the text assignments that follow therefore win.
                    if (Model.ResultedNetwork.GapCalibration == GapCalibrationType.EuclideanDistance)
                    {
                        radAddEuclideanDist.Checked = true;
                        //Clear textboxes.
                        txtAddingIncrement.Text = "";
                        txtSteppingIncrement.Text = "";
                    }
                    else if (Model.ResultedNetwork.GapCalibration == GapCalibrationType.AddingIncrement)
                    {
                        radAddingIncrement.Checked = true;
                        // The stored offset is written with default ToString, so it is not trimmed
                        // to three decimals like the defaults.
                        txtAddingIncrement.Text = Model.ResultedNetwork.GapCalibrationOffset.ToString();
                        txtSteppingIncrement.Text = "";
                    }
                    else // Default setting.
                    {
                        // Any calibration type other than the two above is shown as stepping
                        // increment.
                        radSteppingIncrement.Checked = true;
                        txtAddingIncrement.Text = "";
                        txtSteppingIncrement.Text = Model.ResultedNetwork.GapCalibrationOffset.ToString();
                    }
                    lblAddingIncrementUnits.Text = LrsUnits.GetUnitName(Model.ResultedNetwork.UnitsOfMeasure);
                    lblSteppingIncrementUnits.Text = LrsUnits.GetUnitName(Model.ResultedNetwork.UnitsOfMeasure);
                    chkCartoRealignBehavior.Checked = Model.ResultedNetwork.UpdateRouteLengthInCartoRealignment;
                }
            }
            catch (Exception) { }
            finally
            {
                _isInitializing = false;
            }
        }

        #endregion

        #region Control Events

        // Radio button change events.
        private void radAddEuclideanDist_CheckedChanged(object sender, System.EventArgs e)
        {
            // Changed this so checked state triggers text entry box.
            // Makes it somewhat more obvious the entry box will not take any input.
            txtAddingIncrement.ReadOnly = radAddEuclideanDist.Checked;
            // Euclidean mode locks both boxes; when this radio is unchecked both are unlocked, and
            // the newly checked radio's handler then locks the box it does not use.
            txtSteppingIncrement.ReadOnly = radAddEuclideanDist.Checked;

            if (radAddEuclideanDist.Checked)
            {
                txtAddingIncrement.Text = "";
                txtSteppingIncrement.Text = "";
            }

            // The ReadOnly and clearing steps above still run during initialization; only the
            // write to the network is skipped.
            if (_isInitializing)
                return;

            if (Model.ResultedNetwork != null)
            {
                Model.ResultedNetwork.GapCalibration = GapCalibrationType.EuclideanDistance;
            }
        }

        private void radAddingIncrement_CheckedChanged(object sender, System.EventArgs e)
        {
            // Changed this so checked state triggers text entry box.
            // Makes it somewhat more obvious the entry box will not take any input.
            txtAddingIncrement.ReadOnly = !radAddingIncrement.Checked;
            // Adding mode leaves only the adding box editable; the stepping box is locked and
            // cleared.
            txtSteppingIncrement.ReadOnly = radAddingIncrement.Checked;

            if (radAddingIncrement.Checked)
            {
                txtSteppingIncrement.Text = "";
            }

            if (_isInitializing)
                return;

            if (Model.ResultedNetwork != null)
            {
                Model.ResultedNetwork.GapCalibration = GapCalibrationType.AddingIncrement;
            }
        }

        private void radSteppingIncrement_CheckedChanged(object sender, System.EventArgs e)
        {
            // Changed this so checked state triggers text entry box.
            // Makes it somewhat more obvious the entry box will not take any input.
            txtSteppingIncrement.ReadOnly = !radSteppingIncrement.Checked;
            // Stepping mode leaves only the stepping box editable; the adding box is locked and
            // cleared.
            txtAddingIncrement.ReadOnly = radSteppingIncrement.Checked;

            if (radSteppingIncrement.Checked)
            {
                txtAddingIncrement.Text = "";
            }

            if (_isInitializing)
                return;

            if (Model.ResultedNetwork != null)
            {
                Model.ResultedNetwork.GapCalibration = GapCalibrationType.SteppingIncrement;
            }
        }

        // Adding text box change.
        private void txtAddingIncrement_TextChanged(object sender, System.EventArgs e)
        {
            if (_isInitializing)
                return;

            double NewDoubleValue;
            if (Model.ResultedNetwork != null)
            {
                // Both textboxes write the same GapCalibrationOffset; text that does not parse
                // leaves it unchanged, so the empty string a radio handler puts into the other box
                // does not reset the offset to zero.
                if (double.TryParse(txtAddingIncrement.Text, out NewDoubleValue))
                    Model.ResultedNetwork.GapCalibrationOffset = NewDoubleValue;
            }
        }

        // Stepping text box change.
        private void txtSteppingIncrement_TextChanged(object sender, System.EventArgs e)
        {
            if (_isInitializing)
                return;

            double NewDoubleValue;

            if (Model.ResultedNetwork != null)
            {
                // Negative numbers parse and are stored here; only ValidateControl rejects them.
                if (double.TryParse(txtSteppingIncrement.Text, out NewDoubleValue))
                    Model.ResultedNetwork.GapCalibrationOffset = NewDoubleValue;
            }
        }

        private void chkCartoRealignBehavior_CheckedChanged(object sender, System.EventArgs e)
        {
            if (_isInitializing)
                return;
            if (Model.ResultedNetwork != null)
            {
                // The checkbox state is copied to the network on each change after initialization.
                Model.ResultedNetwork.UpdateRouteLengthInCartoRealignment = chkCartoRealignBehavior.Checked;
            }
        }
        #endregion

        #region Properties

        internal NetworkPropertiesModel Model
        {
            get { return _model; }
            set
            {
                // Assigning the same model again does nothing, which avoids a second subscription
                // and a reload that would overwrite the user's edits.
                if (_model != value)
                {
                    // The old network is unsubscribed before the swap so its unit changes stop
                    // updating these labels.
                    if (_model != null)
                        if (_model.ResultedNetwork != null)
                            _model.ResultedNetwork.PropertyChanged -= ResultedNetwork_PropertyChanged;

                    _model = value;

                    if (_model != null)
                        if (_model.ResultedNetwork != null)
                            _model.ResultedNetwork.PropertyChanged += ResultedNetwork_PropertyChanged;

                    // This runs for a null model too; InitializeControls then leaves the default
                    // increments in place.
                    InitializeControls();
                }
            }
        }

        #endregion

        #region Fields

        /// <summary>Suppresses change event processing until initialization is complete</summary>
        private bool _isInitializing;
        /// <summary>
        /// Set only through Model, which keeps the PropertyChanged subscription matched to the
        /// current network.
        /// </summary>
        private NetworkPropertiesModel _model;

        #endregion
    }
}

/*
 * Shows a dialog for collecting calibration settings. The constructor fills each combo box with
 * enum names or unit names, picks defaults, and fills the from/to measure combos with the numeric
 * fields of the given IFields. The two SelectedIndexChanged handlers enable or disable the
 * dependent inputs according to the chosen calculation method and gap type. btnOK_Click checks the
 * increment or the field choices before setting DialogResult.OK. Callers then read the public
 * properties, which convert the selected combo text or index back into typed values.
 */
using System;
using System.Windows.Forms;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ESRI.Solutions.AdvancedLRS.UI.Utils;

namespace ESRI.Solutions.AdvancedLRS.UI.Forms
{
    public partial class CalibrationOptionsForm : Form
    {
        public EnumCalibrationPointMeasureCalculationMethod CalculationMethod
        {
            get
            {
                // Works because the constructor adds the items as enum ToString names and selects
                // one, so the text parses back into the same member.
                return (EnumCalibrationPointMeasureCalculationMethod)Enum.Parse(typeof(EnumCalibrationPointMeasureCalculationMethod), cboCalculationMethod.SelectedItem.ToString());
            }
        }

        public esriUnits SourceUom
        {
            get
            {
                // The item text comes from LrsUnits.GetUnitNames in the constructor, so
                // LrsUnits.GetUnitValue receives one of its own names.
                return LrsUnits.GetUnitValue(cboUom.SelectedItem.ToString());
            }
        }

        public EnumCalibrationDirection CalibrationDirection
        {
            get
            {
                return (EnumCalibrationDirection)Enum.Parse(typeof(EnumCalibrationDirection), cboCalibrationDirection.SelectedItem.ToString());
            }
        }

        public GapCalibrationType GapCalibrationType
        {
            get
            {
                // Casts the position rather than parsing the text. The item order added in the
                // constructor must therefore line up with the integer values of
                // GapCalibrationType.
                return (GapCalibrationType)cboGapCalibrationType.SelectedIndex;
            }
        }

        public double GapIncrement
        {
            get
            {
                double increment;
                // Text that does not parse, such as "abc", yields 0. A negative value such as "-2"
                // is returned as is, because the range check is only in btnOK_Click.
                if (double.TryParse(txtIncrementValue.Text, out increment))
                    return increment;
                return 0;
            }
        }
        public string FromMeasureField
        {
            get
            {
                // Nothing is selected when fields has no numeric fields, or when SelectItem finds
                // none of its candidate names. Callers then get an empty string.
                if (cboFromMeasureField.SelectedItem != null)
                    return cboFromMeasureField.SelectedItem.ToString();
                return string.Empty;
            }
        }
        public string ToMeasureField
        {
            get
            {
                if (cboToMeasureField.SelectedItem != null)
                    return cboToMeasureField.SelectedItem.ToString();
                return string.Empty;
            }
        }

        public CalibrationOptionsForm(IFields fields)
        {
            InitializeComponent();
            GlobalizationHelper.SetRightToLeft(this);

            double increment = 0;
            // Formatting with the current culture gives "0.0", or "0,0" where the comma is the
            // decimal separator. This matches the culture double.TryParse uses when the text is
            // read back.
            string incStr = increment.ToString("0.0");
            txtIncrementValue.Text = incStr;

            cboCalculationMethod.Items.Add(EnumCalibrationPointMeasureCalculationMethod.M_ON_ROUTE_2D.ToString());
            cboCalculationMethod.Items.Add(EnumCalibrationPointMeasureCalculationMethod.M_ON_ROUTE_3D.ToString());
            cboCalculationMethod.Items.Add(EnumCalibrationPointMeasureCalculationMethod.GEOMETRY_LENGTH_2D.ToString());
            cboCalculationMethod.Items.Add(EnumCalibrationPointMeasureCalculationMethod.GEOMETRY_LENGTH_3D.ToString());
            cboCalculationMethod.Items.Add(EnumCalibrationPointMeasureCalculationMethod.ATTRIBUTE_FIELDS_2D.ToString());
            cboCalculationMethod.Items.Add(EnumCalibrationPointMeasureCalculationMethod.ATTRIBUTE_FIELDS_3D.ToString());
            // Index 3 is GEOMETRY_LENGTH_3D by the order of the adds above. The handler is already
            // wired by InitializeComponent, so this line runs
            // cboCalculationMethod_SelectedIndexChanged before the other combos are filled.
            cboCalculationMethod.SelectedIndex = 3;

            foreach (string name in LrsUnits.GetUnitNames())
            {
                cboUom.Items.Add(name);
            }
            // Selects the sixth name in the order LrsUnits.GetUnitNames returns them.
            cboUom.SelectedIndex = 5;

            cboCalibrationDirection.Items.Add(EnumCalibrationDirection.DIGITIZED_DIRECTION.ToString());
            cboCalibrationDirection.Items.Add(EnumCalibrationDirection.MEASURE_DIRECTION.ToString());
            cboCalibrationDirection.SelectedIndex = 0;

            cboGapCalibrationType.Items.Add(EnumCalibrationGeometryGaps.STEPPING_INCREMENT.ToString());
            cboGapCalibrationType.Items.Add(EnumCalibrationGeometryGaps.Interpolate.ToString());
            cboGapCalibrationType.Items.Add(EnumCalibrationGeometryGaps.ADDING_EUCLIDEAN_DISTANCE.ToString());
            // Setting the index fires cboGapCalibrationType_SelectedIndexChanged, which sets the
            // increment box's enabled state for the default gap type.
            cboGapCalibrationType.SelectedIndex = 0;

            ComboBoxHelper.PopulateNumericFieldsList(cboFromMeasureField, fields, false);
            // SelectItem is skipped on an empty list, leaving SelectedItem null. In that case
            // btnOK_Click blocks the attribute-field methods.
            if(cboFromMeasureField.Items.Count > 0)
                ComboBoxHelper.SelectItem(cboFromMeasureField, new string[] { "FromMeasure", "From_Measure", "FromM", "From_M" }, false, null);
            ComboBoxHelper.PopulateNumericFieldsList(cboToMeasureField, fields, false);
            if(cboToMeasureField.Items.Count > 0)
                ComboBoxHelper.SelectItem(cboToMeasureField, new string[] { "ToMeasure", "To_Measure", "ToM", "To_M" }, false, null);
        }

        private void cboCalculationMethod_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Compares the list position with enum values, so the items must stay in the same
            // order as the EnumCalibrationPointMeasureCalculationMethod members they were added
            // from.
            switch (cboCalculationMethod.SelectedIndex)
            {
                case ((int)EnumCalibrationPointMeasureCalculationMethod.M_ON_ROUTE_2D):
                case ((int)EnumCalibrationPointMeasureCalculationMethod.M_ON_ROUTE_3D):
                    {
                        cboUom.Enabled = true;
                        cboCalibrationDirection.Enabled = false;
                        cboGapCalibrationType.Enabled = false;
                        txtIncrementValue.Enabled = false;
                        cboFromMeasureField.Enabled = false;
                        cboToMeasureField.Enabled = false;
                        break;
                    }
                case ((int)EnumCalibrationPointMeasureCalculationMethod.GEOMETRY_LENGTH_2D):
                case ((int)EnumCalibrationPointMeasureCalculationMethod.GEOMETRY_LENGTH_3D):
                    {
                        cboUom.Enabled = false;
                        cboCalibrationDirection.Enabled = true;
                        cboGapCalibrationType.Enabled = true;
                        cboFromMeasureField.Enabled = false;
                        cboToMeasureField.Enabled = false;
                        // Only enables the increment box. When the gap type is NoCalibrationPoint,
                        // the box keeps whatever state the gap handler last gave it.
                        if (cboGapCalibrationType.SelectedIndex != (int)GapCalibrationType.NoCalibrationPoint)
                            txtIncrementValue.Enabled = true;
                        break;
                    }
                // Covers ATTRIBUTE_FIELDS_2D and ATTRIBUTE_FIELDS_3D, the only methods that use
                // the from/to measure fields.
                default:
                    {
                        cboUom.Enabled = false;
                        cboCalibrationDirection.Enabled = false;
                        cboGapCalibrationType.Enabled = false;
                        txtIncrementValue.Enabled = false;
                        cboFromMeasureField.Enabled = true;
                        cboToMeasureField.Enabled = true;
                        break;
                    }
            }
        }

        private void cboGapCalibrationType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The increment applies only when a gap type other than NoCalibrationPoint is
            // selected.
            if (cboGapCalibrationType.SelectedIndex != (int)GapCalibrationType.NoCalibrationPoint)
                txtIncrementValue.Enabled = true;
            else
                txtIncrementValue.Enabled = false;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The range check matches indices 2 and 3, the two geometry-length methods. The
            // increment is only checked when those methods are combined with a gap type that uses
            // it.
            if (cboCalculationMethod.SelectedIndex >= (int)EnumCalibrationPointMeasureCalculationMethod.GEOMETRY_LENGTH_2D &&
                cboCalculationMethod.SelectedIndex <= (int)EnumCalibrationPointMeasureCalculationMethod.GEOMETRY_LENGTH_3D &&
                cboGapCalibrationType.SelectedIndex != (int)GapCalibrationType.NoCalibrationPoint)
            {
                double increment;
                // Zero passes. Negative values such as "-1" and unparsable text are rejected, and
                // the dialog stays open.
                if (!double.TryParse(txtIncrementValue.Text, out increment) || increment < 0)
                {
                    MessageBox.Show(this, Resources.IncrementValueNotPositiveNumber, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            // Indices above GEOMETRY_LENGTH_3D are the attribute-field methods, and both measure
            // fields must be chosen for them.
            if (cboCalculationMethod.SelectedIndex > (int)EnumCalibrationPointMeasureCalculationMethod.GEOMETRY_LENGTH_3D)
            {
                if (cboFromMeasureField.SelectedItem == null)
                {
                    MessageBox.Show(this, string.Format(Resources.FieldNotSpecified, Resources.FromMeasure), Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                if (cboToMeasureField.SelectedItem == null)
                {
                    MessageBox.Show(this, string.Format(Resources.FieldNotSpecified, Resources.ToMeasure), Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            // Reached only after every applicable check passes. Each early return above leaves the
            // form open with no result set.
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}

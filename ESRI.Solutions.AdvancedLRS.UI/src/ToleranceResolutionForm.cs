/*
 * A WinForms dialog that shows and edits XY, M and Z tolerance and resolution values held in its
 * own TolerancePropertiesModel. The constructor builds that model from the one passed in, puts
 * unit names into the label texts and fills the text boxes while the shared _processEvents flag is
 * cleared. After that, editing the XY tolerance recomputes the M tolerance through the model, and
 * editing M recomputes XY. Each handler clears the flag while it writes the other box, so the two
 * handlers do not trigger each other. OK parses the tolerance boxes back into the model and closes
 * with DialogResult.OK, and the caller then reads ToleranceProperties.
 */
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    public class ToleranceResolutionForm : Form
    {
        #region Properties

        /// <summary>
        /// Set once in the constructor and never replaced. The handlers write parsed tolerances
        /// straight into its fields through out arguments, and that write happens even when
        /// validation fails.
        /// </summary>
        public TolerancePropertiesModel ToleranceProperties { get; private set; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// measurePrecision is only displayed. isReadOnly makes every box read-only and also
        /// decides whether the M tolerance shown is the stored value or one recalculated from XY.
        /// InitializeComponent runs before the null check, so the controls exist even when the
        /// constructor throws.
        /// </summary>
        public ToleranceResolutionForm(TolerancePropertiesModel toleranceProperties, int measurePrecision, bool isReadOnly)
        {
            InitializeComponent();

            this.SetRightToLeft();

            if (toleranceProperties == null)
            {
                throw new ArgumentNullException(nameof(toleranceProperties));
            }

            toolTip1.SetToolTip(lblXYTolerance, XYToleranceToolTip);
            toolTip1.SetToolTip(txtXYTolerance, XYToleranceToolTip);

            toolTip1.SetToolTip(lblMTolerance, MToleranceToolTip);
            toolTip1.SetToolTip(txtMTolerance, MToleranceToolTip);

            // After this line the argument is never used again. All reads and writes go to this
            // new model.
            ToleranceProperties = new TolerancePropertiesModel(toleranceProperties);

            // Init the label text
            var xyUnitName = LrsUnits.GetUnitName((int)ToleranceProperties.XYUnits);
            var mUnitName = LrsUnits.GetUnitName((int)ToleranceProperties.MUnits);
            // The resource text of each label acts as a composite format string, with the unit
            // name as argument {0}. Text without a placeholder is left unchanged.
            lblXYTolerance.Text = string.Format(lblXYTolerance.Text, xyUnitName);
            lblMTolerance.Text = string.Format(lblMTolerance.Text, mUnitName);
            lblXYResolution.Text = string.Format(lblXYResolution.Text, xyUnitName);
            lblMResolution.Text = string.Format(lblMResolution.Text, mUnitName);

            // Avoid feed back loops as we update the edit boxes the xy and m tolerance will trigger textbox changed events
            _processEvents = false;

            // Init the text box values
            txtXYTolerance.Text = ToleranceProperties.XYTolerance.ToString("0.###############"); // Use # so that trailing zeros aren't displayed
            // With this format, 0.5 shows as "0.5" and 2 shows as "2". Any fraction longer than 15
            // digits is rounded for display.
            txtXYResolution.Text = ToleranceProperties.XYResolution.ToString("0.###############");

            txtZTolerance.Text = ToleranceProperties.ZTolerance.ToString("0.###############");
            txtZResolution.Text = ToleranceProperties.ZResolution.ToString("0.###############");

            if (isReadOnly) // ArcMap Readonly
            {
                txtMTolerance.Text = ToleranceProperties.MTolerance.ToString("0.###############");
                txtMResolution.Text = ToleranceProperties.MResolution.ToString("0.###############");
            }
            else // ArcCatalog readonly or ArcCatalog edit
            {
                // Get the M tolerance by firing the textchanged method
                _processEvents = true;
                // The handler is called directly with the flag set. It parses the XY text just
                // written and runs CalculateMTolerance, which replaces the stored M tolerance in
                // the model. It then fills txtMTolerance with the new value.
                txtXYTolerance_TextChanged(null, null);
                // txtMResolution has no TextChanged handler, so setting its text here while events
                // are enabled has no side effects.
                txtMResolution.Text = ToleranceProperties.MResolution.ToString("0.###############");
            }

            // Init measure fields - shared with the advanced tab
            txtMeasurePrecision.Text = measurePrecision.ToString();

            // Enable process events
            _processEvents = true;

            // Hide the Z controls if needed
            lblZTolerance.Visible = ToleranceProperties.IsZEnabled;
            txtZTolerance.Visible = ToleranceProperties.IsZEnabled;

            // Use a readonly textbox so that copy can be used from the context menu
            txtXYTolerance.ReadOnly = isReadOnly;
            txtMTolerance.ReadOnly = isReadOnly;
            txtZTolerance.ReadOnly = isReadOnly;
            txtXYResolution.ReadOnly = isReadOnly;
            txtMResolution.ReadOnly = isReadOnly;
            txtZResolution.ReadOnly = isReadOnly;
            txtMeasurePrecision.ReadOnly = isReadOnly;
        }

        #endregion Constructor

        #region Events

        private void btnOk_Click(object sender, EventArgs e)
        {
            // The dialog stays open. The error provider icons set during validation mark the boxes
            // that failed.
            if (!IsValid())
            {
                return;
            }

            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Because &amp;&amp; short-circuits, an invalid XY box stops the M box from being parsed
        /// or having its error icon refreshed. Z is checked only when Z is enabled. Resolution and
        /// measure precision boxes are never read back.
        /// </summary>
        private bool IsValid()
        {
            var valid = ValidateTextBox(txtXYTolerance, out ToleranceProperties.XYTolerance) &&
                        ValidateTextBox(txtMTolerance, out ToleranceProperties.MTolerance);

            if (ToleranceProperties.IsZEnabled)
            {
                valid = valid && ValidateTextBox(txtZTolerance, out ToleranceProperties.ZTolerance);
            }

            return valid;
        }

        private void txtXYTolerance_TextChanged(object sender, EventArgs e)
        {
            if (!_processEvents)
            {
                return;
            }

            // An invalid XY entry leaves the M box and the M field unchanged. Only valid text
            // drives the recalculation.
            if (ValidateTextBox(txtXYTolerance, out ToleranceProperties.XYTolerance))
            {
                // Prevent feedback recursion
                _processEvents = false;

                ToleranceProperties.CalculateMTolerance();
                txtMTolerance.Text = ToleranceProperties.MTolerance.ToString("0.###############");
                // The value is re-parsed from the displayed text, so the model keeps the rounded
                // value the user sees, not the raw calculated one. This also clears any earlier
                // error icon on the M box.
                ValidateTextBox(txtMTolerance, out ToleranceProperties.MTolerance);

                // Enable events
                _processEvents = true;
            }
        }

        private void txtMTolerance_TextChanged(object sender, EventArgs e)
        {
            if (!_processEvents)
            {
                return;
            }

            if (ValidateTextBox(txtMTolerance, out ToleranceProperties.MTolerance))
            {
                // Prevent feedback recursion
                _processEvents = false;

                // This mirrors the XY handler. A valid M entry recalculates XY through the model
                // while the flag blocks the XY handler from running again.
                ToleranceProperties.CalculateXYTolerance();
                txtXYTolerance.Text = ToleranceProperties.XYTolerance.ToString("0.###############");
                ValidateTextBox(txtXYTolerance, out ToleranceProperties.XYTolerance);

                // Enable events
                _processEvents = true;
            }
        }

        private void txtZTolerance_TextChanged(object sender, EventArgs e)
        {
            // Z is not linked to other boxes, so this handler ignores _processEvents and only
            // parses and flags the text.
            ValidateTextBox(txtZTolerance, out ToleranceProperties.ZTolerance);
        }

        /// <summary>
        /// Parsing uses the current culture. Zero is accepted, while negative, NaN and infinite
        /// values are rejected. For example, "-1" fails with value -1, "abc" fails with value 0 and
        /// "0.01" passes. A successful check clears the box's error icon.
        /// </summary>
        private bool ValidateTextBox(TextBox textBox, out double value)
        {
            if (!double.TryParse(textBox.Text, out value) ||
                value.IsNaNOrInfinity() ||
                value < 0)
            {
                errorProvider1.SetError(textBox, Resources.MustBePositiveDecimalNumber);
                return false;
            }
            errorProvider1.SetError(textBox, null);
            return true;
        }

        #endregion Events

        #region Private Variables

        /// <summary>
        /// Read once per form instance and attached to both the label and the text box of each
        /// tolerance.
        /// </summary>
        private readonly string XYToleranceToolTip = Resources.XYToleranceToolTip;
        private readonly string MToleranceToolTip = Resources.MToleranceToolTip;

        // To avoid recursion of events when modifying the text box and causing the text change event to fire more than once
        private bool _processEvents = true;

        #endregion Private Variables

        #region Designer

        private IContainer components;
        private Button btnOk;
        private ToolTip toolTip1;
        private ErrorProvider errorProvider1;
        private TextBox txtMTolerance;
        private TextBox txtZTolerance;
        private TextBox txtXYTolerance;
        private Label lblMTolerance;
        private Label lblZTolerance;
        private Label lblXYTolerance;
        private TextBox txtMResolution;
        private TextBox txtZResolution;
        private TextBox txtXYResolution;
        private Label lblMResolution;
        private Label lblZResolution;
        private Label lblXYResolution;
        private GroupBox gbResolution;
        private GroupBox gbTolerance;
        private TextBox txtMeasurePrecision;
        private Label lblMeasurePrecision;
        private FlowLayoutPanel flowLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;
        private TableLayoutPanel tableLayoutPanel3;

        /// <summary>
        /// components owns the tooltip and the error provider. The child controls are disposed
        /// through the base Form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Text, size and layout of every control come from the form's resource file through
        /// ApplyResources. The TextChanged handlers are attached here, before the constructor fills
        /// any box.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(ToleranceResolutionForm));
            btnOk = new Button();
            toolTip1 = new ToolTip(components);
            errorProvider1 = new ErrorProvider(components);
            txtMTolerance = new TextBox();
            txtZTolerance = new TextBox();
            txtXYTolerance = new TextBox();
            lblMTolerance = new Label();
            lblZTolerance = new Label();
            lblXYTolerance = new Label();
            txtMResolution = new TextBox();
            txtZResolution = new TextBox();
            txtXYResolution = new TextBox();
            lblMResolution = new Label();
            lblZResolution = new Label();
            lblXYResolution = new Label();
            gbTolerance = new GroupBox();
            tableLayoutPanel3 = new TableLayoutPanel();
            gbResolution = new GroupBox();
            tableLayoutPanel1 = new TableLayoutPanel();
            txtMeasurePrecision = new TextBox();
            lblMeasurePrecision = new Label();
            flowLayoutPanel1 = new FlowLayoutPanel();
            tableLayoutPanel2 = new TableLayoutPanel();
            ((ISupportInitialize)errorProvider1).BeginInit();
            gbTolerance.SuspendLayout();
            tableLayoutPanel3.SuspendLayout();
            gbResolution.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            flowLayoutPanel1.SuspendLayout();
            tableLayoutPanel2.SuspendLayout();
            SuspendLayout();

            // btnOk
            resources.ApplyResources(btnOk, "btnOk");
            btnOk.Name = "btnOk";
            btnOk.UseVisualStyleBackColor = true;
            btnOk.Click += btnOk_Click;

            // errorProvider1
            errorProvider1.ContainerControl = this;

            // txtMTolerance
            resources.ApplyResources(txtMTolerance, "txtMTolerance");
            txtMTolerance.Name = "txtMTolerance";
            txtMTolerance.TextChanged += txtMTolerance_TextChanged;

            // txtZTolerance
            resources.ApplyResources(txtZTolerance, "txtZTolerance");
            txtZTolerance.Name = "txtZTolerance";
            txtZTolerance.TextChanged += txtZTolerance_TextChanged;

            // txtXYTolerance
            resources.ApplyResources(txtXYTolerance, "txtXYTolerance");
            txtXYTolerance.Name = "txtXYTolerance";
            txtXYTolerance.TextChanged += txtXYTolerance_TextChanged;

            // lblMTolerance
            resources.ApplyResources(lblMTolerance, "lblMTolerance");
            lblMTolerance.Name = "lblMTolerance";

            // lblZTolerance
            resources.ApplyResources(lblZTolerance, "lblZTolerance");
            lblZTolerance.Name = "lblZTolerance";

            // lblXYTolerance
            resources.ApplyResources(lblXYTolerance, "lblXYTolerance");
            lblXYTolerance.Name = "lblXYTolerance";

            // txtMResolution
            resources.ApplyResources(txtMResolution, "txtMResolution");
            txtMResolution.Name = "txtMResolution";

            // txtZResolution
            resources.ApplyResources(txtZResolution, "txtZResolution");
            txtZResolution.Name = "txtZResolution";

            // txtXYResolution
            resources.ApplyResources(txtXYResolution, "txtXYResolution");
            txtXYResolution.Name = "txtXYResolution";

            // lblMResolution
            resources.ApplyResources(lblMResolution, "lblMResolution");
            lblMResolution.Name = "lblMResolution";

            // lblZResolution
            resources.ApplyResources(lblZResolution, "lblZResolution");
            lblZResolution.Name = "lblZResolution";

            // lblXYResolution
            resources.ApplyResources(lblXYResolution, "lblXYResolution");
            lblXYResolution.Name = "lblXYResolution";

            // gbTolerance
            resources.ApplyResources(gbTolerance, "gbTolerance");
            gbTolerance.Controls.Add(tableLayoutPanel3);
            gbTolerance.Name = "gbTolerance";
            gbTolerance.TabStop = false;

            // tableLayoutPanel3
            resources.ApplyResources(tableLayoutPanel3, "tableLayoutPanel3");
            tableLayoutPanel3.Controls.Add(lblXYTolerance, 0, 0);
            tableLayoutPanel3.Controls.Add(txtZTolerance, 0, 5);
            tableLayoutPanel3.Controls.Add(txtMTolerance, 0, 3);
            tableLayoutPanel3.Controls.Add(lblZTolerance, 0, 4);
            tableLayoutPanel3.Controls.Add(txtXYTolerance, 0, 1);
            tableLayoutPanel3.Controls.Add(lblMTolerance, 0, 2);
            tableLayoutPanel3.Name = "tableLayoutPanel3";

            // gbResolution
            resources.ApplyResources(gbResolution, "gbResolution");
            gbResolution.Controls.Add(tableLayoutPanel1);
            gbResolution.Name = "gbResolution";
            gbResolution.TabStop = false;

            // tableLayoutPanel1
            resources.ApplyResources(tableLayoutPanel1, "tableLayoutPanel1");
            tableLayoutPanel1.Controls.Add(lblXYResolution, 0, 0);
            tableLayoutPanel1.Controls.Add(txtXYResolution, 0, 1);
            tableLayoutPanel1.Controls.Add(txtZResolution, 0, 5);
            tableLayoutPanel1.Controls.Add(lblMResolution, 0, 2);
            tableLayoutPanel1.Controls.Add(txtMResolution, 0, 3);
            tableLayoutPanel1.Controls.Add(lblZResolution, 0, 4);
            tableLayoutPanel1.Name = "tableLayoutPanel1";

            // txtMeasurePrecision
            resources.ApplyResources(txtMeasurePrecision, "txtMeasurePrecision");
            txtMeasurePrecision.Name = "txtMeasurePrecision";

            // lblMeasurePrecision
            resources.ApplyResources(lblMeasurePrecision, "lblMeasurePrecision");
            lblMeasurePrecision.Name = "lblMeasurePrecision";

            // flowLayoutPanel1
            resources.ApplyResources(flowLayoutPanel1, "flowLayoutPanel1");
            flowLayoutPanel1.Controls.Add(btnOk);
            flowLayoutPanel1.Name = "flowLayoutPanel1";

            // tableLayoutPanel2
            resources.ApplyResources(tableLayoutPanel2, "tableLayoutPanel2");
            tableLayoutPanel2.Controls.Add(lblMeasurePrecision, 0, 0);
            tableLayoutPanel2.Controls.Add(txtMeasurePrecision, 0, 1);
            tableLayoutPanel2.Controls.Add(gbTolerance, 0, 3);
            tableLayoutPanel2.Controls.Add(gbResolution, 0, 2);
            tableLayoutPanel2.Name = "tableLayoutPanel2";

            // ToleranceResolutionForm
            AcceptButton = btnOk;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tableLayoutPanel2);
            Controls.Add(flowLayoutPanel1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ToleranceResolutionForm";
            ShowInTaskbar = false;

            ((ISupportInitialize)errorProvider1).EndInit();
            gbTolerance.ResumeLayout(false);
            gbTolerance.PerformLayout();
            tableLayoutPanel3.ResumeLayout(false);
            tableLayoutPanel3.PerformLayout();
            gbResolution.ResumeLayout(false);
            gbResolution.PerformLayout();
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            flowLayoutPanel1.ResumeLayout(false);
            flowLayoutPanel1.PerformLayout();
            tableLayoutPanel2.ResumeLayout(false);
            tableLayoutPanel2.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion Designer
    }
}

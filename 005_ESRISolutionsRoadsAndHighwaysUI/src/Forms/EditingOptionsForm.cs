using System;
using System.Windows.Forms;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    /// <summary>
    /// The route editing options. Only KeepCenterlinesSelected is handed in; the other options start
    /// from the shared tools object reached through the Advanced LRS extension's application. The
    /// caller reads the properties back after OK and stores them.
    /// </summary>
    public class EditingOptionsForm : Form
    {
        private CheckBox cbxKeepCenterlinesSelected;
        private CheckBox cbxWarnAboutGaps;
        private CheckBox cbxDoNotApplyBehaviorsForManualCPChanges;
        private CheckBox cbxDoNotUpdateCPsInCartoRealign;
        private FlowLayoutPanel flowLayoutPanelOptions;
        private FlowLayoutPanel flowLayoutPanelButtons;
        private Button btnOK;
        private Button btnCancel;

        public EditingOptionsForm(bool keepCenterlinesSelected, IAdvancedLrsExtension advancedLrsExtension)
        {
            InitializeComponent();
            GlobalizationHelper.SetRightToLeft(this);

            // Only OK reports OK; closing the window any other way cancels.
            DialogResult = DialogResult.Cancel;

            cbxKeepCenterlinesSelected.Checked = keepCenterlinesSelected;

            IHighwaysToolsShared highwaysToolsShared = null;
            if (advancedLrsExtension != null && advancedLrsExtension.Application != null)
                highwaysToolsShared = advancedLrsExtension.Application.GetHighwaysToolsSharedExt();

            // Without the shared tools object the other options keep the designer defaults.
            if (highwaysToolsShared != null)
            {
                cbxWarnAboutGaps.Checked = highwaysToolsShared.WarnAboutGaps;
                cbxDoNotApplyBehaviorsForManualCPChanges.Checked = highwaysToolsShared.DoNotApplyEventBehaviorsForManualCPChanges;
                cbxDoNotUpdateCPsInCartoRealign.Checked = highwaysToolsShared.DoNotUpdateCPsInCartoRealign;
            }
        }

        public bool KeepCenterlinesSelected
        {
            get { return cbxKeepCenterlinesSelected.Checked; }
        }

        public bool WarnAboutGaps
        {
            get { return cbxWarnAboutGaps.Checked; }
        }

        public bool DoNotApplyBehaviorsForManualCPChanges
        {
            get { return cbxDoNotApplyBehaviorsForManualCPChanges.Checked; }
        }

        public bool DoNotUpdateCPsInCartoRealign
        {
            get { return cbxDoNotUpdateCPsInCartoRealign.Checked; }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void InitializeComponent()
        {
            this.cbxKeepCenterlinesSelected = new CheckBox();
            this.cbxWarnAboutGaps = new CheckBox();
            this.cbxDoNotApplyBehaviorsForManualCPChanges = new CheckBox();
            this.cbxDoNotUpdateCPsInCartoRealign = new CheckBox();
            this.flowLayoutPanelOptions = new FlowLayoutPanel();
            this.flowLayoutPanelButtons = new FlowLayoutPanel();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.flowLayoutPanelOptions.SuspendLayout();
            this.flowLayoutPanelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // cbxKeepCenterlinesSelected
            // 
            this.cbxKeepCenterlinesSelected.AutoSize = true;
            this.cbxKeepCenterlinesSelected.Name = "cbxKeepCenterlinesSelected";
            this.cbxKeepCenterlinesSelected.Text = "Keep centerlines selected after an edit";
            // 
            // cbxWarnAboutGaps
            // 
            this.cbxWarnAboutGaps.AutoSize = true;
            this.cbxWarnAboutGaps.Name = "cbxWarnAboutGaps";
            this.cbxWarnAboutGaps.Text = "Warn when the selected centerlines have gaps";
            // 
            // cbxDoNotApplyBehaviorsForManualCPChanges
            // 
            this.cbxDoNotApplyBehaviorsForManualCPChanges.AutoSize = true;
            this.cbxDoNotApplyBehaviorsForManualCPChanges.Name = "cbxDoNotApplyBehaviorsForManualCPChanges";
            this.cbxDoNotApplyBehaviorsForManualCPChanges.Text = "Do not apply event behaviors for manual calibration point changes";
            // 
            // cbxDoNotUpdateCPsInCartoRealign
            // 
            this.cbxDoNotUpdateCPsInCartoRealign.AutoSize = true;
            this.cbxDoNotUpdateCPsInCartoRealign.Name = "cbxDoNotUpdateCPsInCartoRealign";
            this.cbxDoNotUpdateCPsInCartoRealign.Text = "Do not update calibration points in cartographic realignment";
            // 
            // flowLayoutPanelOptions
            // 
            this.flowLayoutPanelOptions.AutoSize = true;
            this.flowLayoutPanelOptions.Dock = DockStyle.Fill;
            this.flowLayoutPanelOptions.FlowDirection = FlowDirection.TopDown;
            this.flowLayoutPanelOptions.Padding = new Padding(8);
            this.flowLayoutPanelOptions.Controls.Add(this.cbxKeepCenterlinesSelected);
            this.flowLayoutPanelOptions.Controls.Add(this.cbxWarnAboutGaps);
            this.flowLayoutPanelOptions.Controls.Add(this.cbxDoNotApplyBehaviorsForManualCPChanges);
            this.flowLayoutPanelOptions.Controls.Add(this.cbxDoNotUpdateCPsInCartoRealign);
            this.flowLayoutPanelOptions.Name = "flowLayoutPanelOptions";
            // 
            // btnOK, btnCancel, flowLayoutPanelButtons
            // 
            RouteEditFormHelper.LayOutOkCancelButtons(this.flowLayoutPanelButtons, DockStyle.Bottom,
                this.btnOK, new EventHandler(this.btnOK_Click), this.btnCancel, new EventHandler(this.btnCancel_Click));
            // 
            // EditingOptionsForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.flowLayoutPanelOptions);
            this.Controls.Add(this.flowLayoutPanelButtons);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditingOptionsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = Properties.Resources.EditingOptions;
            this.flowLayoutPanelOptions.ResumeLayout(false);
            this.flowLayoutPanelOptions.PerformLayout();
            this.flowLayoutPanelButtons.ResumeLayout(false);
            this.flowLayoutPanelButtons.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

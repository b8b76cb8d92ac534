using System.Windows.Forms;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    partial class EditingOptionsForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditingOptionsForm));
            this.cbxKeepCenterlinesSelected = new System.Windows.Forms.CheckBox();
            this.cbxWarnAboutGaps = new System.Windows.Forms.CheckBox();
            this.cbxDoNotApplyBehaviorsForManualCPChanges = new System.Windows.Forms.CheckBox();
            this.cbxDoNotUpdateCPsInCartoRealign = new System.Windows.Forms.CheckBox();
            this.flowLayoutPanelOptions = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanelButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.flowLayoutPanelOptions.SuspendLayout();
            this.flowLayoutPanelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // cbxKeepCenterlinesSelected
            // 
            resources.ApplyResources(this.cbxKeepCenterlinesSelected, "cbxKeepCenterlinesSelected");
            this.cbxKeepCenterlinesSelected.AutoSize = true;
            this.cbxKeepCenterlinesSelected.Name = "cbxKeepCenterlinesSelected";
            // 
            // cbxWarnAboutGaps
            // 
            resources.ApplyResources(this.cbxWarnAboutGaps, "cbxWarnAboutGaps");
            this.cbxWarnAboutGaps.AutoSize = true;
            this.cbxWarnAboutGaps.Name = "cbxWarnAboutGaps";
            // 
            // cbxDoNotApplyBehaviorsForManualCPChanges
            // 
            resources.ApplyResources(this.cbxDoNotApplyBehaviorsForManualCPChanges, "cbxDoNotApplyBehaviorsForManualCPChanges");
            this.cbxDoNotApplyBehaviorsForManualCPChanges.AutoSize = true;
            this.cbxDoNotApplyBehaviorsForManualCPChanges.Name = "cbxDoNotApplyBehaviorsForManualCPChanges";
            // 
            // cbxDoNotUpdateCPsInCartoRealign
            // 
            resources.ApplyResources(this.cbxDoNotUpdateCPsInCartoRealign, "cbxDoNotUpdateCPsInCartoRealign");
            this.cbxDoNotUpdateCPsInCartoRealign.AutoSize = true;
            this.cbxDoNotUpdateCPsInCartoRealign.Name = "cbxDoNotUpdateCPsInCartoRealign";
            // 
            // flowLayoutPanelOptions
            // 
            this.flowLayoutPanelOptions.AutoSize = true;
            this.flowLayoutPanelOptions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanelOptions.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanelOptions.Padding = new System.Windows.Forms.Padding(8);
            this.flowLayoutPanelOptions.Controls.Add(this.cbxKeepCenterlinesSelected);
            this.flowLayoutPanelOptions.Controls.Add(this.cbxWarnAboutGaps);
            this.flowLayoutPanelOptions.Controls.Add(this.cbxDoNotApplyBehaviorsForManualCPChanges);
            this.flowLayoutPanelOptions.Controls.Add(this.cbxDoNotUpdateCPsInCartoRealign);
            this.flowLayoutPanelOptions.Name = "flowLayoutPanelOptions";
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // flowLayoutPanelButtons
            // 
            this.flowLayoutPanelButtons.AutoSize = true;
            this.flowLayoutPanelButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanelButtons.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanelButtons.Controls.Add(this.btnCancel);
            this.flowLayoutPanelButtons.Controls.Add(this.btnOK);
            this.flowLayoutPanelButtons.Name = "flowLayoutPanelButtons";
            // 
            // EditingOptionsForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.flowLayoutPanelOptions);
            this.Controls.Add(this.flowLayoutPanelButtons);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditingOptionsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = global::ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.EditingOptions;
            this.flowLayoutPanelOptions.ResumeLayout(false);
            this.flowLayoutPanelOptions.PerformLayout();
            this.flowLayoutPanelButtons.ResumeLayout(false);
            this.flowLayoutPanelButtons.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private CheckBox cbxKeepCenterlinesSelected;
        private CheckBox cbxWarnAboutGaps;
        private CheckBox cbxDoNotApplyBehaviorsForManualCPChanges;
        private CheckBox cbxDoNotUpdateCPsInCartoRealign;
        private FlowLayoutPanel flowLayoutPanelOptions;
        private FlowLayoutPanel flowLayoutPanelButtons;
        private Button btnOK;
        private Button btnCancel;
    }
}

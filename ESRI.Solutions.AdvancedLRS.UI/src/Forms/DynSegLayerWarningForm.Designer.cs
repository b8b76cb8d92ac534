namespace ESRI.Solutions.AdvancedLRS.UI.Forms
{
    partial class DynSegLayerWarningForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DynSegLayerWarningForm));
            this.btnOK = new System.Windows.Forms.Button();
            this.lblText = new System.Windows.Forms.Label();
            this.chkDontPrompt = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            resources.ApplyResources(this.lblText, "lblText");
            this.lblText.Name = "lblText";
            resources.ApplyResources(this.chkDontPrompt, "chkDontPrompt");
            this.chkDontPrompt.BackColor = System.Drawing.SystemColors.Control;
            this.chkDontPrompt.Name = "chkDontPrompt";
            this.chkDontPrompt.UseVisualStyleBackColor = false;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblText);
            this.Controls.Add(this.chkDontPrompt);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DynSegLayerWarningForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Label lblText;
        private System.Windows.Forms.CheckBox chkDontPrompt;
    }
}

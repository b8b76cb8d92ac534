namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    partial class CartoRealignmentCPForm
    {
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CartoRealignmentCPForm));
            this.lblMessage = new System.Windows.Forms.Label();
            this.rbProportionalSnap = new System.Windows.Forms.RadioButton();
            this.rbDelete = new System.Windows.Forms.RadioButton();
            this.chkSavePreference = new System.Windows.Forms.CheckBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            resources.ApplyResources(this.lblMessage, "lblMessage");
            this.lblMessage.Name = "lblMessage";
            // 
            // rbProportionalSnap
            // 
            resources.ApplyResources(this.rbProportionalSnap, "rbProportionalSnap");
            this.rbProportionalSnap.Checked = true;
            this.rbProportionalSnap.Name = "rbProportionalSnap";
            this.rbProportionalSnap.TabStop = true;
            this.rbProportionalSnap.UseVisualStyleBackColor = true;
            // 
            // rbDelete
            // 
            resources.ApplyResources(this.rbDelete, "rbDelete");
            this.rbDelete.Name = "rbDelete";
            this.rbDelete.UseVisualStyleBackColor = true;
            // 
            // chkSavePreference
            // 
            resources.ApplyResources(this.chkSavePreference, "chkSavePreference");
            this.chkSavePreference.Name = "chkSavePreference";
            this.chkSavePreference.UseVisualStyleBackColor = true;
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.rbProportionalSnap);
            this.groupBox1.Controls.Add(this.lblMessage);
            this.groupBox1.Controls.Add(this.chkSavePreference);
            this.groupBox1.Controls.Add(this.rbDelete);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // CartoRealignmentCPForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CartoRealignmentCPForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.RadioButton rbProportionalSnap;
        private System.Windows.Forms.RadioButton rbDelete;
        private System.Windows.Forms.CheckBox chkSavePreference;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.GroupBox groupBox1;
    }
}

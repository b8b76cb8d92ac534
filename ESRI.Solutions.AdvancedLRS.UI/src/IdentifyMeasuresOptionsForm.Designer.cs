namespace ESRI.Solutions.AdvancedLRS.UI
{
    partial class IdentifyMeasuresOptionsForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IdentifyMeasuresOptionsForm));
            this.chkReferenceOffsetVisible = new System.Windows.Forms.CheckBox();
            this.lblReferenceOffsetLayer = new System.Windows.Forms.Label();
            this.cboReferenceOffsetLayer = new System.Windows.Forms.ComboBox();
            this.lblWhereClause = new System.Windows.Forms.Label();
            this.txtWhereClause = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // chkReferenceOffsetVisible
            // 
            resources.ApplyResources(this.chkReferenceOffsetVisible, "chkReferenceOffsetVisible");
            this.chkReferenceOffsetVisible.AutoSize = true;
            this.chkReferenceOffsetVisible.Name = "chkReferenceOffsetVisible";
            this.chkReferenceOffsetVisible.UseVisualStyleBackColor = true;
            this.chkReferenceOffsetVisible.CheckedChanged += new System.EventHandler(this.chkReferenceOffsetVisible_CheckedChanged);
            // 
            // lblReferenceOffsetLayer
            // 
            resources.ApplyResources(this.lblReferenceOffsetLayer, "lblReferenceOffsetLayer");
            this.lblReferenceOffsetLayer.AutoSize = true;
            this.lblReferenceOffsetLayer.Name = "lblReferenceOffsetLayer";
            // 
            // cboReferenceOffsetLayer
            // 
            this.cboReferenceOffsetLayer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            resources.ApplyResources(this.cboReferenceOffsetLayer, "cboReferenceOffsetLayer");
            this.cboReferenceOffsetLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboReferenceOffsetLayer.Name = "cboReferenceOffsetLayer";
            // 
            // lblWhereClause
            // 
            resources.ApplyResources(this.lblWhereClause, "lblWhereClause");
            this.lblWhereClause.AutoSize = true;
            this.lblWhereClause.Name = "lblWhereClause";
            // 
            // txtWhereClause
            // 
            this.txtWhereClause.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            resources.ApplyResources(this.txtWhereClause, "txtWhereClause");
            this.txtWhereClause.Name = "txtWhereClause";
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = global::ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.AmpOK;
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = global::ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.AmpCancel;
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // IdentifyMeasuresOptionsForm
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.chkReferenceOffsetVisible);
            this.Controls.Add(this.lblReferenceOffsetLayer);
            this.Controls.Add(this.cboReferenceOffsetLayer);
            this.Controls.Add(this.lblWhereClause);
            this.Controls.Add(this.txtWhereClause);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "IdentifyMeasuresOptionsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckBox chkReferenceOffsetVisible;
        private System.Windows.Forms.Label lblReferenceOffsetLayer;
        private System.Windows.Forms.ComboBox cboReferenceOffsetLayer;
        private System.Windows.Forms.Label lblWhereClause;
        private System.Windows.Forms.TextBox txtWhereClause;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}

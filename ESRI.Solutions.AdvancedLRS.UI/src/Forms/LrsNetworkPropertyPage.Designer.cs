namespace ESRI.Solutions.AdvancedLRS.UI.Forms
{
    partial class LrsNetworkPropertyPage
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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LrsNetworkPropertyPage));
            this.labelPlaceholder = new System.Windows.Forms.Label();
            this.tabControl1 = new ESRI.Solutions.AdvancedLRS.UI.Controls.WizardPages();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.grpMode = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.radUseNow = new System.Windows.Forms.RadioButton();
            this.radCustom = new System.Windows.Forms.RadioButton();
            this.radConcreteDate = new System.Windows.Forms.RadioButton();
            this.grpConcreteDate = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.cboTimeZone = new System.Windows.Forms.ComboBox();
            this.dtpCurrentDate = new System.Windows.Forms.DateTimePicker();
            this.lblCurrentDate = new System.Windows.Forms.Label();
            this.lblTimeZone = new System.Windows.Forms.Label();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.grpMode.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.grpConcreteDate.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelPlaceholder
            // 
            resources.ApplyResources(this.labelPlaceholder, "labelPlaceholder");
            this.labelPlaceholder.Name = "labelPlaceholder";
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.tableLayoutPanel1);
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.grpMode, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.grpConcreteDate, 0, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // grpMode
            // 
            resources.ApplyResources(this.grpMode, "grpMode");
            this.grpMode.Controls.Add(this.tableLayoutPanel2);
            this.grpMode.Name = "grpMode";
            this.grpMode.TabStop = false;
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.radUseNow, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.radCustom, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.radConcreteDate, 0, 1);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // radUseNow
            // 
            resources.ApplyResources(this.radUseNow, "radUseNow");
            this.radUseNow.Checked = true;
            this.radUseNow.Name = "radUseNow";
            this.radUseNow.TabStop = true;
            this.radUseNow.UseVisualStyleBackColor = true;
            this.radUseNow.CheckedChanged += new System.EventHandler(this.radUseNow_CheckedChanged);
            // 
            // radCustom
            // 
            resources.ApplyResources(this.radCustom, "radCustom");
            this.radCustom.Name = "radCustom";
            this.radCustom.UseVisualStyleBackColor = true;
            // 
            // radConcreteDate
            // 
            resources.ApplyResources(this.radConcreteDate, "radConcreteDate");
            this.radConcreteDate.Name = "radConcreteDate";
            this.radConcreteDate.UseVisualStyleBackColor = true;
            this.radConcreteDate.CheckedChanged += new System.EventHandler(this.radConcreteDate_CheckedChanged);
            // 
            // grpConcreteDate
            // 
            resources.ApplyResources(this.grpConcreteDate, "grpConcreteDate");
            this.grpConcreteDate.Controls.Add(this.tableLayoutPanel3);
            this.grpConcreteDate.Name = "grpConcreteDate";
            this.grpConcreteDate.TabStop = false;
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.cboTimeZone, 0, 2);
            this.tableLayoutPanel3.Controls.Add(this.dtpCurrentDate, 1, 0);
            this.tableLayoutPanel3.Controls.Add(this.lblCurrentDate, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.lblTimeZone, 0, 1);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // cboTimeZone
            // 
            this.tableLayoutPanel3.SetColumnSpan(this.cboTimeZone, 2);
            resources.ApplyResources(this.cboTimeZone, "cboTimeZone");
            this.cboTimeZone.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboTimeZone.FormattingEnabled = true;
            this.cboTimeZone.Name = "cboTimeZone";
            // 
            // dtpCurrentDate
            // 
            resources.ApplyResources(this.dtpCurrentDate, "dtpCurrentDate");
            this.dtpCurrentDate.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCurrentDate.Name = "dtpCurrentDate";
            this.dtpCurrentDate.ValueChanged += new System.EventHandler(this.dtpCurrentDate_ValueChanged);
            // 
            // lblCurrentDate
            // 
            resources.ApplyResources(this.lblCurrentDate, "lblCurrentDate");
            this.lblCurrentDate.Name = "lblCurrentDate";
            // 
            // lblTimeZone
            // 
            resources.ApplyResources(this.lblTimeZone, "lblTimeZone");
            this.tableLayoutPanel3.SetColumnSpan(this.lblTimeZone, 2);
            this.lblTimeZone.Name = "lblTimeZone";
            // 
            // LrsNetworkPropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.labelPlaceholder);
            this.Name = "LrsNetworkPropertyPage";
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.grpMode.ResumeLayout(false);
            this.grpMode.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.grpConcreteDate.ResumeLayout(false);
            this.grpConcreteDate.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label labelPlaceholder;
        private System.Windows.Forms.Label lblCurrentDate;
        private System.Windows.Forms.DateTimePicker dtpCurrentDate;
        private System.Windows.Forms.GroupBox grpMode;
        private System.Windows.Forms.RadioButton radUseNow;
        private System.Windows.Forms.RadioButton radConcreteDate;
        private System.Windows.Forms.GroupBox grpConcreteDate;
        private System.Windows.Forms.Label lblTimeZone;
        private System.Windows.Forms.ComboBox cboTimeZone;
        private ESRI.Solutions.AdvancedLRS.UI.Controls.WizardPages tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.RadioButton radCustom;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
    }
}

namespace ESRI.Solutions.AdvancedLRS.UI
{
    partial class NetworkGapPropertiesControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NetworkGapPropertiesControl));
            this.lblSteppingIncrementUnits = new System.Windows.Forms.Label();
            this.lblAddingIncrementUnits = new System.Windows.Forms.Label();
            this.txtSteppingIncrement = new System.Windows.Forms.TextBox();
            this.txtAddingIncrement = new System.Windows.Forms.TextBox();
            this.lblGapCalibration = new System.Windows.Forms.Label();
            this.radSteppingIncrement = new System.Windows.Forms.RadioButton();
            this.radAddingIncrement = new System.Windows.Forms.RadioButton();
            this.radAddEuclideanDist = new System.Windows.Forms.RadioButton();
            this.gpGappCalibration = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.chkCartoRealignBehavior = new System.Windows.Forms.CheckBox();
            this.gbCartoRealign = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.lblCartoRealignmentNote = new System.Windows.Forms.Label();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.gpGappCalibration.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.gbCartoRealign.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblSteppingIncrementUnits
            // 
            resources.ApplyResources(this.lblSteppingIncrementUnits, "lblSteppingIncrementUnits");
            this.lblSteppingIncrementUnits.Name = "lblSteppingIncrementUnits";
            // 
            // lblAddingIncrementUnits
            // 
            resources.ApplyResources(this.lblAddingIncrementUnits, "lblAddingIncrementUnits");
            this.lblAddingIncrementUnits.Name = "lblAddingIncrementUnits";
            // 
            // txtSteppingIncrement
            // 
            resources.ApplyResources(this.txtSteppingIncrement, "txtSteppingIncrement");
            this.txtSteppingIncrement.Name = "txtSteppingIncrement";
            this.txtSteppingIncrement.TextChanged += new System.EventHandler(this.txtSteppingIncrement_TextChanged);
            // 
            // txtAddingIncrement
            // 
            resources.ApplyResources(this.txtAddingIncrement, "txtAddingIncrement");
            this.txtAddingIncrement.Name = "txtAddingIncrement";
            this.txtAddingIncrement.ReadOnly = true;
            this.txtAddingIncrement.TextChanged += new System.EventHandler(this.txtAddingIncrement_TextChanged);
            // 
            // lblGapCalibration
            // 
            resources.ApplyResources(this.lblGapCalibration, "lblGapCalibration");
            this.tableLayoutPanel1.SetColumnSpan(this.lblGapCalibration, 3);
            this.lblGapCalibration.Name = "lblGapCalibration";
            // 
            // radSteppingIncrement
            // 
            resources.ApplyResources(this.radSteppingIncrement, "radSteppingIncrement");
            this.radSteppingIncrement.Checked = true;
            this.radSteppingIncrement.Name = "radSteppingIncrement";
            this.radSteppingIncrement.TabStop = true;
            this.radSteppingIncrement.UseVisualStyleBackColor = true;
            this.radSteppingIncrement.CheckedChanged += new System.EventHandler(this.radSteppingIncrement_CheckedChanged);
            // 
            // radAddingIncrement
            // 
            resources.ApplyResources(this.radAddingIncrement, "radAddingIncrement");
            this.radAddingIncrement.Name = "radAddingIncrement";
            this.radAddingIncrement.UseVisualStyleBackColor = true;
            this.radAddingIncrement.CheckedChanged += new System.EventHandler(this.radAddingIncrement_CheckedChanged);
            // 
            // radAddEuclideanDist
            // 
            resources.ApplyResources(this.radAddEuclideanDist, "radAddEuclideanDist");
            this.tableLayoutPanel1.SetColumnSpan(this.radAddEuclideanDist, 3);
            this.radAddEuclideanDist.Name = "radAddEuclideanDist";
            this.radAddEuclideanDist.UseVisualStyleBackColor = true;
            this.radAddEuclideanDist.CheckedChanged += new System.EventHandler(this.radAddEuclideanDist_CheckedChanged);
            // 
            // gpGappCalibration
            // 
            resources.ApplyResources(this.gpGappCalibration, "gpGappCalibration");
            this.gpGappCalibration.Controls.Add(this.tableLayoutPanel1);
            this.gpGappCalibration.Name = "gpGappCalibration";
            this.gpGappCalibration.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.lblGapCalibration, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblAddingIncrementUnits, 2, 2);
            this.tableLayoutPanel1.Controls.Add(this.lblSteppingIncrementUnits, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.radSteppingIncrement, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.radAddingIncrement, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.txtAddingIncrement, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.txtSteppingIncrement, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.radAddEuclideanDist, 0, 3);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // chkCartoRealignBehavior
            // 
            resources.ApplyResources(this.chkCartoRealignBehavior, "chkCartoRealignBehavior");
            this.chkCartoRealignBehavior.Name = "chkCartoRealignBehavior";
            this.chkCartoRealignBehavior.UseVisualStyleBackColor = true;
            this.chkCartoRealignBehavior.CheckedChanged += new System.EventHandler(this.chkCartoRealignBehavior_CheckedChanged);
            // 
            // gbCartoRealign
            // 
            resources.ApplyResources(this.gbCartoRealign, "gbCartoRealign");
            this.gbCartoRealign.Controls.Add(this.tableLayoutPanel2);
            this.gbCartoRealign.Name = "gbCartoRealign";
            this.gbCartoRealign.TabStop = false;
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.lblCartoRealignmentNote, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.chkCartoRealignBehavior, 0, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // lblCartoRealignmentNote
            // 
            resources.ApplyResources(this.lblCartoRealignmentNote, "lblCartoRealignmentNote");
            this.lblCartoRealignmentNote.Name = "lblCartoRealignmentNote";
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.gpGappCalibration, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.gbCartoRealign, 0, 1);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // NetworkGapPropertiesControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel3);
            this.Name = "NetworkGapPropertiesControl";
            this.gpGappCalibration.ResumeLayout(false);
            this.gpGappCalibration.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.gbCartoRealign.ResumeLayout(false);
            this.gbCartoRealign.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblSteppingIncrementUnits;
        private System.Windows.Forms.Label lblAddingIncrementUnits;
        private System.Windows.Forms.TextBox txtSteppingIncrement;
        private System.Windows.Forms.TextBox txtAddingIncrement;
        private System.Windows.Forms.Label lblGapCalibration;
        private System.Windows.Forms.RadioButton radSteppingIncrement;
        private System.Windows.Forms.RadioButton radAddingIncrement;
        private System.Windows.Forms.RadioButton radAddEuclideanDist;
        private System.Windows.Forms.GroupBox gpGappCalibration;
        private System.Windows.Forms.CheckBox chkCartoRealignBehavior;
        private System.Windows.Forms.GroupBox gbCartoRealign;
        private System.Windows.Forms.Label lblCartoRealignmentNote;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
    }
}

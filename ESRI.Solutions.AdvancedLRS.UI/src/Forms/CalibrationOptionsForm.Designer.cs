namespace ESRI.Solutions.AdvancedLRS.UI.Forms {
    partial class CalibrationOptionsForm {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CalibrationOptionsForm));
            this.lblCalculationMethod = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.cboCalculationMethod = new System.Windows.Forms.ComboBox();
            this.cboUom = new System.Windows.Forms.ComboBox();
            this.lblUom = new System.Windows.Forms.Label();
            this.cboCalibrationDirection = new System.Windows.Forms.ComboBox();
            this.lblCalibrationDirection = new System.Windows.Forms.Label();
            this.cboGapCalibrationType = new System.Windows.Forms.ComboBox();
            this.lblGapCalibrationType = new System.Windows.Forms.Label();
            this.lblIncrementValue = new System.Windows.Forms.Label();
            this.txtIncrementValue = new System.Windows.Forms.TextBox();
            this.cboFromMeasureField = new System.Windows.Forms.ComboBox();
            this.lblFromMeasureField = new System.Windows.Forms.Label();
            this.cboToMeasureField = new System.Windows.Forms.ComboBox();
            this.lblToMeasureField = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblCalculationMethod
            // 
            resources.ApplyResources(this.lblCalculationMethod, "lblCalculationMethod");
            this.lblCalculationMethod.Name = "lblCalculationMethod";
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // cboCalculationMethod
            // 
            resources.ApplyResources(this.cboCalculationMethod, "cboCalculationMethod");
            this.cboCalculationMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboCalculationMethod.FormattingEnabled = true;
            this.cboCalculationMethod.Name = "cboCalculationMethod";
            this.cboCalculationMethod.SelectedIndexChanged += new System.EventHandler(this.cboCalculationMethod_SelectedIndexChanged);
            // 
            // cboUom
            // 
            resources.ApplyResources(this.cboUom, "cboUom");
            this.cboUom.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboUom.FormattingEnabled = true;
            this.cboUom.Name = "cboUom";
            // 
            // lblUom
            // 
            resources.ApplyResources(this.lblUom, "lblUom");
            this.lblUom.Name = "lblUom";
            // 
            // cboCalibrationDirection
            // 
            resources.ApplyResources(this.cboCalibrationDirection, "cboCalibrationDirection");
            this.cboCalibrationDirection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboCalibrationDirection.FormattingEnabled = true;
            this.cboCalibrationDirection.Name = "cboCalibrationDirection";
            // 
            // lblCalibrationDirection
            // 
            resources.ApplyResources(this.lblCalibrationDirection, "lblCalibrationDirection");
            this.lblCalibrationDirection.Name = "lblCalibrationDirection";
            // 
            // cboGapCalibrationType
            // 
            resources.ApplyResources(this.cboGapCalibrationType, "cboGapCalibrationType");
            this.cboGapCalibrationType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboGapCalibrationType.FormattingEnabled = true;
            this.cboGapCalibrationType.Name = "cboGapCalibrationType";
            this.cboGapCalibrationType.SelectedIndexChanged += new System.EventHandler(this.cboGapCalibrationType_SelectedIndexChanged);
            // 
            // lblGapCalibrationType
            // 
            resources.ApplyResources(this.lblGapCalibrationType, "lblGapCalibrationType");
            this.lblGapCalibrationType.Name = "lblGapCalibrationType";
            // 
            // lblIncrementValue
            // 
            resources.ApplyResources(this.lblIncrementValue, "lblIncrementValue");
            this.lblIncrementValue.Name = "lblIncrementValue";
            // 
            // txtIncrementValue
            // 
            resources.ApplyResources(this.txtIncrementValue, "txtIncrementValue");
            this.txtIncrementValue.Name = "txtIncrementValue";
            // 
            // cboFromMeasureField
            // 
            resources.ApplyResources(this.cboFromMeasureField, "cboFromMeasureField");
            this.cboFromMeasureField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboFromMeasureField.FormattingEnabled = true;
            this.cboFromMeasureField.Name = "cboFromMeasureField";
            // 
            // lblFromMeasureField
            // 
            resources.ApplyResources(this.lblFromMeasureField, "lblFromMeasureField");
            this.lblFromMeasureField.Name = "lblFromMeasureField";
            // 
            // cboToMeasureField
            // 
            resources.ApplyResources(this.cboToMeasureField, "cboToMeasureField");
            this.cboToMeasureField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboToMeasureField.FormattingEnabled = true;
            this.cboToMeasureField.Name = "cboToMeasureField";
            // 
            // lblToMeasureField
            // 
            resources.ApplyResources(this.lblToMeasureField, "lblToMeasureField");
            this.lblToMeasureField.Name = "lblToMeasureField";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.cboCalculationMethod, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.btnOK, 0, 14);
            this.tableLayoutPanel1.Controls.Add(this.cboToMeasureField, 0, 13);
            this.tableLayoutPanel1.Controls.Add(this.lblUom, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.cboFromMeasureField, 0, 11);
            this.tableLayoutPanel1.Controls.Add(this.lblToMeasureField, 0, 12);
            this.tableLayoutPanel1.Controls.Add(this.cboUom, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.lblCalibrationDirection, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.lblFromMeasureField, 0, 10);
            this.tableLayoutPanel1.Controls.Add(this.txtIncrementValue, 0, 9);
            this.tableLayoutPanel1.Controls.Add(this.cboCalibrationDirection, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.lblIncrementValue, 0, 8);
            this.tableLayoutPanel1.Controls.Add(this.lblGapCalibrationType, 0, 6);
            this.tableLayoutPanel1.Controls.Add(this.cboGapCalibrationType, 0, 7);
            this.tableLayoutPanel1.Controls.Add(this.lblCalculationMethod, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // CalibrationOptionsForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CalibrationOptionsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lblCalculationMethod;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.ComboBox cboCalculationMethod;
        private System.Windows.Forms.ComboBox cboUom;
        private System.Windows.Forms.Label lblUom;
        private System.Windows.Forms.ComboBox cboCalibrationDirection;
        private System.Windows.Forms.Label lblCalibrationDirection;
        private System.Windows.Forms.ComboBox cboGapCalibrationType;
        private System.Windows.Forms.Label lblGapCalibrationType;
        private System.Windows.Forms.Label lblIncrementValue;
        private System.Windows.Forms.TextBox txtIncrementValue;
        private System.Windows.Forms.ComboBox cboFromMeasureField;
        private System.Windows.Forms.Label lblFromMeasureField;
        private System.Windows.Forms.ComboBox cboToMeasureField;
        private System.Windows.Forms.Label lblToMeasureField;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    }
}

namespace ESRI.Solutions.AdvancedLRS.UI.Controls
{
    partial class LateralOffsetPropertiesControl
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LateralOffsetPropertiesControl));
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.lblNegativeOffsetValues = new System.Windows.Forms.Label();
            this.lblOffsetField = new System.Windows.Forms.Label();
            this.cbOffsetDirectionField = new System.Windows.Forms.ComboBox();
            this.lblOffsetDirectionField = new System.Windows.Forms.Label();
            this.txtNegativeOffsetValues = new System.Windows.Forms.TextBox();
            this.gbOffsetValues = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.cbOffsetField = new System.Windows.Forms.ComboBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.gbOffsetValues.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblNegativeOffsetValues
            // 
            resources.ApplyResources(this.lblNegativeOffsetValues, "lblNegativeOffsetValues");
            this.lblNegativeOffsetValues.Name = "lblNegativeOffsetValues";
            // 
            // lblOffsetField
            // 
            resources.ApplyResources(this.lblOffsetField, "lblOffsetField");
            this.lblOffsetField.Name = "lblOffsetField";
            // 
            // cbOffsetDirectionField
            // 
            resources.ApplyResources(this.cbOffsetDirectionField, "cbOffsetDirectionField");
            this.cbOffsetDirectionField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbOffsetDirectionField.FormattingEnabled = true;
            this.cbOffsetDirectionField.Name = "cbOffsetDirectionField";
            this.cbOffsetDirectionField.SelectedIndexChanged += new System.EventHandler(this.cbOffsetDirectionField_SelectedIndexChanged);
            // 
            // lblOffsetDirectionField
            // 
            resources.ApplyResources(this.lblOffsetDirectionField, "lblOffsetDirectionField");
            this.lblOffsetDirectionField.Name = "lblOffsetDirectionField";
            // 
            // txtNegativeOffsetValues
            // 
            resources.ApplyResources(this.txtNegativeOffsetValues, "txtNegativeOffsetValues");
            this.txtNegativeOffsetValues.Name = "txtNegativeOffsetValues";
            this.txtNegativeOffsetValues.TextChanged += new System.EventHandler(this.txtNegativeOffsetValues_TextChanged);
            // 
            // gbOffsetValues
            // 
            resources.ApplyResources(this.gbOffsetValues, "gbOffsetValues");
            this.gbOffsetValues.Controls.Add(this.tableLayoutPanel1);
            this.gbOffsetValues.Name = "gbOffsetValues";
            this.gbOffsetValues.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.lblOffsetDirectionField, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.txtNegativeOffsetValues, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.lblNegativeOffsetValues, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.cbOffsetDirectionField, 0, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // cbOffsetField
            // 
            resources.ApplyResources(this.cbOffsetField, "cbOffsetField");
            this.cbOffsetField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbOffsetField.FormattingEnabled = true;
            this.cbOffsetField.Name = "cbOffsetField";
            this.cbOffsetField.SelectedIndexChanged += new System.EventHandler(this.cbOffsetField_SelectedIndexChanged);
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.lblOffsetField, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.gbOffsetValues, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.cbOffsetField, 0, 1);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // LateralOffsetPropertiesControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel2);
            this.Name = "LateralOffsetPropertiesControl";
            this.gbOffsetValues.ResumeLayout(false);
            this.gbOffsetValues.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private  System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label lblNegativeOffsetValues;
        private System.Windows.Forms.Label lblOffsetField;
        private System.Windows.Forms.ComboBox cbOffsetDirectionField;
        private System.Windows.Forms.Label lblOffsetDirectionField;
        private System.Windows.Forms.TextBox txtNegativeOffsetValues;
        private System.Windows.Forms.GroupBox gbOffsetValues;
        private System.Windows.Forms.ComboBox cbOffsetField;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
    }
}

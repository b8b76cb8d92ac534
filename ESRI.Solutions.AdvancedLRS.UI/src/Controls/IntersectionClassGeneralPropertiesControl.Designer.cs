namespace ESRI.Solutions.AdvancedLRS.UI.Controls
{
    partial class IntersectionClassGeneralPropertiesControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IntersectionClassGeneralPropertiesControl));
            this.txtIntersectionClassName = new System.Windows.Forms.TextBox();
            this.lblIntersectionClassName = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.cbFromDateField = new System.Windows.Forms.ComboBox();
            this.cbToDateField = new System.Windows.Forms.ComboBox();
            this.cbTimeZone = new System.Windows.Forms.ComboBox();
            this.cbMeasureField = new System.Windows.Forms.ComboBox();
            this.gbIntersectionFields = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.lblIntersectionFC = new System.Windows.Forms.Label();
            this.txtIntersectionFeatureClass = new System.Windows.Forms.TextBox();
            this.btnSelectIntersectionFC = new System.Windows.Forms.Button();
            this.lblIntersectionIdField = new System.Windows.Forms.Label();
            this.cbIntersectionIdField = new System.Windows.Forms.ComboBox();
            this.lblIntersectionNameField = new System.Windows.Forms.Label();
            this.cbIntersectionNameField = new System.Windows.Forms.ComboBox();
            this.lblRouteIdField = new System.Windows.Forms.Label();
            this.cbRouteIdField = new System.Windows.Forms.ComboBox();
            this.lblFeatureIdFieldName = new System.Windows.Forms.Label();
            this.cbFeatureIdField = new System.Windows.Forms.ComboBox();
            this.lblFeatureClassFieldName = new System.Windows.Forms.Label();
            this.cbFeatureClassNameField = new System.Windows.Forms.ComboBox();
            this.lblFromDateField = new System.Windows.Forms.Label();
            this.lblToDateField = new System.Windows.Forms.Label();
            this.lblMeasureField = new System.Windows.Forms.Label();
            this.lblTimeZone = new System.Windows.Forms.Label();
            this.chkRegenerateShapes = new System.Windows.Forms.CheckBox();
            this.chkUseExistingFeatureClass = new System.Windows.Forms.CheckBox();
            this.cbNetwork = new System.Windows.Forms.ComboBox();
            this.lblNetworkName = new System.Windows.Forms.Label();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.gbIntersectionFields.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtIntersectionClassName
            // 
            resources.ApplyResources(this.txtIntersectionClassName, "txtIntersectionClassName");
            this.txtIntersectionClassName.Name = "txtIntersectionClassName";
            // 
            // lblIntersectionClassName
            // 
            resources.ApplyResources(this.lblIntersectionClassName, "lblIntersectionClassName");
            this.lblIntersectionClassName.Name = "lblIntersectionClassName";
            // 
            // cbFromDateField
            // 
            resources.ApplyResources(this.cbFromDateField, "cbFromDateField");
            this.cbFromDateField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFromDateField.FormattingEnabled = true;
            this.cbFromDateField.Name = "cbFromDateField";
            this.toolTip1.SetToolTip(this.cbFromDateField, resources.GetString("cbFromDateField.ToolTip"));
            this.cbFromDateField.SelectedIndexChanged += new System.EventHandler(this.cbFromDateField_SelectedIndexChanged);
            // 
            // cbToDateField
            // 
            resources.ApplyResources(this.cbToDateField, "cbToDateField");
            this.cbToDateField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbToDateField.FormattingEnabled = true;
            this.cbToDateField.Name = "cbToDateField";
            this.toolTip1.SetToolTip(this.cbToDateField, resources.GetString("cbToDateField.ToolTip"));
            this.cbToDateField.SelectedIndexChanged += new System.EventHandler(this.cbToDateField_SelectedIndexChanged);
            // 
            // cbTimeZone
            // 
            resources.ApplyResources(this.cbTimeZone, "cbTimeZone");
            this.cbTimeZone.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTimeZone.FormattingEnabled = true;
            this.cbTimeZone.Name = "cbTimeZone";
            this.toolTip1.SetToolTip(this.cbTimeZone, resources.GetString("cbTimeZone.ToolTip"));
            this.cbTimeZone.SelectedIndexChanged += new System.EventHandler(this.cboTimeZone_SelectedIndexChanged);
            // 
            // cbMeasureField
            // 
            resources.ApplyResources(this.cbMeasureField, "cbMeasureField");
            this.cbMeasureField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMeasureField.FormattingEnabled = true;
            this.cbMeasureField.Name = "cbMeasureField";
            this.toolTip1.SetToolTip(this.cbMeasureField, resources.GetString("cbMeasureField.ToolTip"));
            this.cbMeasureField.SelectedIndexChanged += new System.EventHandler(this.cbMeasureField_SelectedIndexChanged);
            // 
            // gbIntersectionFields
            // 
            resources.ApplyResources(this.gbIntersectionFields, "gbIntersectionFields");
            this.gbIntersectionFields.Controls.Add(this.tableLayoutPanel1);
            this.gbIntersectionFields.Name = "gbIntersectionFields";
            this.gbIntersectionFields.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.lblIntersectionFC, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.txtIntersectionFeatureClass, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.btnSelectIntersectionFC, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblIntersectionIdField, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.cbIntersectionIdField, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.lblIntersectionNameField, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.cbIntersectionNameField, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.lblRouteIdField, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.cbRouteIdField, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.lblFeatureIdFieldName, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.cbFeatureIdField, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.lblFeatureClassFieldName, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.cbFeatureClassNameField, 1, 5);
            this.tableLayoutPanel1.Controls.Add(this.lblFromDateField, 0, 6);
            this.tableLayoutPanel1.Controls.Add(this.cbFromDateField, 1, 6);
            this.tableLayoutPanel1.Controls.Add(this.lblToDateField, 0, 7);
            this.tableLayoutPanel1.Controls.Add(this.cbToDateField, 1, 7);
            this.tableLayoutPanel1.Controls.Add(this.lblMeasureField, 0, 8);
            this.tableLayoutPanel1.Controls.Add(this.cbMeasureField, 1, 8);
            this.tableLayoutPanel1.Controls.Add(this.lblTimeZone, 0, 9);
            this.tableLayoutPanel1.Controls.Add(this.cbTimeZone, 1, 9);
            this.tableLayoutPanel1.Controls.Add(this.chkRegenerateShapes, 0, 10);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // lblIntersectionFC
            // 
            resources.ApplyResources(this.lblIntersectionFC, "lblIntersectionFC");
            this.lblIntersectionFC.Name = "lblIntersectionFC";
            // 
            // txtIntersectionFeatureClass
            // 
            resources.ApplyResources(this.txtIntersectionFeatureClass, "txtIntersectionFeatureClass");
            this.txtIntersectionFeatureClass.Name = "txtIntersectionFeatureClass";
            this.txtIntersectionFeatureClass.ReadOnly = true;
            // 
            // btnSelectIntersectionFC
            // 
            resources.ApplyResources(this.btnSelectIntersectionFC, "btnSelectIntersectionFC");
            this.btnSelectIntersectionFC.Name = "btnSelectIntersectionFC";
            this.btnSelectIntersectionFC.UseVisualStyleBackColor = true;
            this.btnSelectIntersectionFC.Click += new System.EventHandler(this.btnSelectIntersectionFC_Click);
            // 
            // lblIntersectionIdField
            // 
            resources.ApplyResources(this.lblIntersectionIdField, "lblIntersectionIdField");
            this.lblIntersectionIdField.Name = "lblIntersectionIdField";
            // 
            // cbIntersectionIdField
            // 
            resources.ApplyResources(this.cbIntersectionIdField, "cbIntersectionIdField");
            this.cbIntersectionIdField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbIntersectionIdField.FormattingEnabled = true;
            this.cbIntersectionIdField.Name = "cbIntersectionIdField";
            this.cbIntersectionIdField.SelectedIndexChanged += new System.EventHandler(this.cbEventIdField_SelectedIndexChanged);
            // 
            // lblIntersectionNameField
            // 
            resources.ApplyResources(this.lblIntersectionNameField, "lblIntersectionNameField");
            this.lblIntersectionNameField.Name = "lblIntersectionNameField";
            // 
            // cbIntersectionNameField
            // 
            resources.ApplyResources(this.cbIntersectionNameField, "cbIntersectionNameField");
            this.cbIntersectionNameField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbIntersectionNameField.FormattingEnabled = true;
            this.cbIntersectionNameField.Name = "cbIntersectionNameField";
            this.cbIntersectionNameField.SelectedIndexChanged += new System.EventHandler(this.cbIntersectionNameField_SelectedIndexChanged);
            // 
            // lblRouteIdField
            // 
            resources.ApplyResources(this.lblRouteIdField, "lblRouteIdField");
            this.lblRouteIdField.Name = "lblRouteIdField";
            // 
            // cbRouteIdField
            // 
            resources.ApplyResources(this.cbRouteIdField, "cbRouteIdField");
            this.cbRouteIdField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbRouteIdField.FormattingEnabled = true;
            this.cbRouteIdField.Name = "cbRouteIdField";
            this.cbRouteIdField.SelectedIndexChanged += new System.EventHandler(this.cbRouteIdField_SelectedIndexChanged);
            // 
            // lblFeatureIdFieldName
            // 
            resources.ApplyResources(this.lblFeatureIdFieldName, "lblFeatureIdFieldName");
            this.lblFeatureIdFieldName.Name = "lblFeatureIdFieldName";
            // 
            // cbFeatureIdField
            // 
            resources.ApplyResources(this.cbFeatureIdField, "cbFeatureIdField");
            this.cbFeatureIdField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFeatureIdField.FormattingEnabled = true;
            this.cbFeatureIdField.Name = "cbFeatureIdField";
            this.cbFeatureIdField.SelectedIndexChanged += new System.EventHandler(this.cbFeatureIdField_SelectedIndexChanged);
            // 
            // lblFeatureClassFieldName
            // 
            resources.ApplyResources(this.lblFeatureClassFieldName, "lblFeatureClassFieldName");
            this.lblFeatureClassFieldName.Name = "lblFeatureClassFieldName";
            // 
            // cbFeatureClassNameField
            // 
            resources.ApplyResources(this.cbFeatureClassNameField, "cbFeatureClassNameField");
            this.cbFeatureClassNameField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFeatureClassNameField.FormattingEnabled = true;
            this.cbFeatureClassNameField.Name = "cbFeatureClassNameField";
            this.cbFeatureClassNameField.SelectedIndexChanged += new System.EventHandler(this.cbFeatureClassNameField_SelectedIndexChanged);
            // 
            // lblFromDateField
            // 
            resources.ApplyResources(this.lblFromDateField, "lblFromDateField");
            this.lblFromDateField.Name = "lblFromDateField";
            // 
            // lblToDateField
            // 
            resources.ApplyResources(this.lblToDateField, "lblToDateField");
            this.lblToDateField.Name = "lblToDateField";
            // 
            // lblMeasureField
            // 
            resources.ApplyResources(this.lblMeasureField, "lblMeasureField");
            this.lblMeasureField.Name = "lblMeasureField";
            // 
            // lblTimeZone
            // 
            resources.ApplyResources(this.lblTimeZone, "lblTimeZone");
            this.lblTimeZone.Name = "lblTimeZone";
            // 
            // chkRegenerateShapes
            // 
            resources.ApplyResources(this.chkRegenerateShapes, "chkRegenerateShapes");
            this.tableLayoutPanel1.SetColumnSpan(this.chkRegenerateShapes, 3);
            this.chkRegenerateShapes.Name = "chkRegenerateShapes";
            this.chkRegenerateShapes.UseVisualStyleBackColor = true;
            // 
            // chkUseExistingFeatureClass
            // 
            resources.ApplyResources(this.chkUseExistingFeatureClass, "chkUseExistingFeatureClass");
            this.chkUseExistingFeatureClass.Name = "chkUseExistingFeatureClass";
            this.chkUseExistingFeatureClass.UseVisualStyleBackColor = true;
            this.chkUseExistingFeatureClass.CheckedChanged += new System.EventHandler(this.chkUseExistingFeatureClass_CheckedChanged);
            // 
            // cbNetwork
            // 
            resources.ApplyResources(this.cbNetwork, "cbNetwork");
            this.cbNetwork.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbNetwork.FormattingEnabled = true;
            this.cbNetwork.Name = "cbNetwork";
            this.cbNetwork.SelectedIndexChanged += new System.EventHandler(this.cbNetwork_SelectedIndexChanged);
            // 
            // lblNetworkName
            // 
            resources.ApplyResources(this.lblNetworkName, "lblNetworkName");
            this.lblNetworkName.Name = "lblNetworkName";
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.lblIntersectionClassName, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.gbIntersectionFields, 0, 5);
            this.tableLayoutPanel2.Controls.Add(this.chkUseExistingFeatureClass, 0, 4);
            this.tableLayoutPanel2.Controls.Add(this.txtIntersectionClassName, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.cbNetwork, 0, 3);
            this.tableLayoutPanel2.Controls.Add(this.lblNetworkName, 0, 2);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // IntersectionClassGeneralPropertiesControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel2);
            this.Name = "IntersectionClassGeneralPropertiesControl";
            this.gbIntersectionFields.ResumeLayout(false);
            this.gbIntersectionFields.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblIntersectionClassName;
        protected System.Windows.Forms.TextBox txtIntersectionClassName;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.GroupBox gbIntersectionFields;
        private System.Windows.Forms.ComboBox cbFeatureIdField;
        private System.Windows.Forms.Label lblFeatureIdFieldName;
        private System.Windows.Forms.ComboBox cbIntersectionNameField;
        private System.Windows.Forms.Label lblIntersectionNameField;
        private System.Windows.Forms.TextBox txtIntersectionFeatureClass;
        private System.Windows.Forms.Label lblRouteIdField;
        private System.Windows.Forms.CheckBox chkRegenerateShapes;
        private System.Windows.Forms.ComboBox cbRouteIdField;
        private System.Windows.Forms.ComboBox cbIntersectionIdField;
        private System.Windows.Forms.Label lblIntersectionFC;
        private System.Windows.Forms.Label lblIntersectionIdField;
        private System.Windows.Forms.Button btnSelectIntersectionFC;
        private System.Windows.Forms.Label lblTimeZone;
        private System.Windows.Forms.Label lblToDateField;
        private System.Windows.Forms.ComboBox cbTimeZone;
        private System.Windows.Forms.ComboBox cbToDateField;
        private System.Windows.Forms.ComboBox cbFromDateField;
        private System.Windows.Forms.Label lblFromDateField;
        private System.Windows.Forms.CheckBox chkUseExistingFeatureClass;
        private System.Windows.Forms.ComboBox cbNetwork;
        private System.Windows.Forms.Label lblNetworkName;
        private System.Windows.Forms.ComboBox cbFeatureClassNameField;
        private System.Windows.Forms.Label lblFeatureClassFieldName;
        private System.Windows.Forms.Label lblMeasureField;
        private System.Windows.Forms.ComboBox cbMeasureField;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
    }
}

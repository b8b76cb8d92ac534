namespace ESRI.Solutions.AdvancedLRS.UI.Controls
{
    partial class IntersectionClassIntersectionPropertiesControl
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

        #region Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IntersectionClassIntersectionPropertiesControl));
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.lblInputFeatureClasses = new System.Windows.Forms.Label();
            this.dgvFieldsToMap = new System.Windows.Forms.DataGridView();
            this.columnFieldName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnMapTo = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.DescriptionField = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.NameSeparator = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.EditorTracking = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.lblDescriptionField = new System.Windows.Forms.Label();
            this.cbNetworkDescriptionField = new System.Windows.Forms.ComboBox();
            this.lblClusterTolerance = new System.Windows.Forms.Label();
            this.txtClusterTolerance = new System.Windows.Forms.TextBox();
            this.cbToleranceUnits = new System.Windows.Forms.ComboBox();
            this.chkDeferIntersectionPointCreation = new System.Windows.Forms.CheckBox();
            this.chkAddMeasurefield = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.dgvFieldsToMap)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblInputFeatureClasses
            // 
            resources.ApplyResources(this.lblInputFeatureClasses, "lblInputFeatureClasses");
            this.tableLayoutPanel1.SetColumnSpan(this.lblInputFeatureClasses, 3);
            this.lblInputFeatureClasses.Name = "lblInputFeatureClasses";
            // 
            // dgvFieldsToMap
            // 
            this.dgvFieldsToMap.AllowUserToAddRows = false;
            this.dgvFieldsToMap.AllowUserToDeleteRows = false;
            this.dgvFieldsToMap.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvFieldsToMap.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvFieldsToMap.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnFieldName,
            this.columnMapTo,
            this.DescriptionField,
            this.NameSeparator,
            this.EditorTracking});
            this.tableLayoutPanel1.SetColumnSpan(this.dgvFieldsToMap, 2);
            resources.ApplyResources(this.dgvFieldsToMap, "dgvFieldsToMap");
            this.dgvFieldsToMap.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dgvFieldsToMap.MultiSelect = false;
            this.dgvFieldsToMap.Name = "dgvFieldsToMap";
            this.dgvFieldsToMap.RowHeadersVisible = false;
            this.tableLayoutPanel1.SetRowSpan(this.dgvFieldsToMap, 3);
            this.dgvFieldsToMap.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvFieldsToMap.ShowEditingIcon = false;
            this.dgvFieldsToMap.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.dgvFieldsToMap_CellBeginEdit);
            this.dgvFieldsToMap.CellLeave += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvFieldsToMap_CellLeave);
            // 
            // columnFieldName
            // 
            resources.ApplyResources(this.columnFieldName, "columnFieldName");
            this.columnFieldName.Name = "columnFieldName";
            this.columnFieldName.ReadOnly = true;
            // 
            // columnMapTo
            // 
            resources.ApplyResources(this.columnMapTo, "columnMapTo");
            this.columnMapTo.Name = "columnMapTo";
            this.columnMapTo.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.columnMapTo.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // DescriptionField
            // 
            resources.ApplyResources(this.DescriptionField, "DescriptionField");
            this.DescriptionField.Name = "DescriptionField";
            this.DescriptionField.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.DescriptionField.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // NameSeparator
            // 
            resources.ApplyResources(this.NameSeparator, "NameSeparator");
            this.NameSeparator.Name = "NameSeparator";
            // 
            // EditorTracking
            // 
            resources.ApplyResources(this.EditorTracking, "EditorTracking");
            this.EditorTracking.Name = "EditorTracking";
            this.EditorTracking.ReadOnly = true;
            // 
            // btnAdd
            // 
            this.btnAdd.Image = global::ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.GenericBlackAdd16;
            resources.ApplyResources(this.btnAdd, "btnAdd");
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.Image = global::ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.GenericBlackDelete_B_16;
            resources.ApplyResources(this.btnRemove, "btnRemove");
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // lblDescriptionField
            // 
            resources.ApplyResources(this.lblDescriptionField, "lblDescriptionField");
            this.tableLayoutPanel1.SetColumnSpan(this.lblDescriptionField, 2);
            this.lblDescriptionField.Name = "lblDescriptionField";
            // 
            // cbNetworkDescriptionField
            // 
            resources.ApplyResources(this.cbNetworkDescriptionField, "cbNetworkDescriptionField");
            this.cbNetworkDescriptionField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbNetworkDescriptionField.FormattingEnabled = true;
            this.cbNetworkDescriptionField.Name = "cbNetworkDescriptionField";
            this.cbNetworkDescriptionField.SelectedIndexChanged += new System.EventHandler(this.cbNetworkDescriptionField_SelectedIndexChanged);
            // 
            // lblClusterTolerance
            // 
            resources.ApplyResources(this.lblClusterTolerance, "lblClusterTolerance");
            this.tableLayoutPanel1.SetColumnSpan(this.lblClusterTolerance, 2);
            this.lblClusterTolerance.Name = "lblClusterTolerance";
            // 
            // txtClusterTolerance
            // 
            resources.ApplyResources(this.txtClusterTolerance, "txtClusterTolerance");
            this.txtClusterTolerance.Name = "txtClusterTolerance";
            this.txtClusterTolerance.TextChanged += new System.EventHandler(this.txtClusterTolerance_TextChanged);
            // 
            // cbToleranceUnits
            // 
            this.cbToleranceUnits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbToleranceUnits.FormattingEnabled = true;
            resources.ApplyResources(this.cbToleranceUnits, "cbToleranceUnits");
            this.cbToleranceUnits.Name = "cbToleranceUnits";
            this.cbToleranceUnits.SelectedIndexChanged += new System.EventHandler(this.cbToleranceUnits_SelectedIndexChanged);
            // 
            // chkDeferIntersectionPointCreation
            // 
            resources.ApplyResources(this.chkDeferIntersectionPointCreation, "chkDeferIntersectionPointCreation");
            this.tableLayoutPanel1.SetColumnSpan(this.chkDeferIntersectionPointCreation, 3);
            this.chkDeferIntersectionPointCreation.Name = "chkDeferIntersectionPointCreation";
            this.chkDeferIntersectionPointCreation.UseVisualStyleBackColor = true;
            this.chkDeferIntersectionPointCreation.CheckedChanged += new System.EventHandler(this.chkDeferIntersectionPointCreation_CheckedChanged);
            // 
            // chkAddMeasurefield
            // 
            resources.ApplyResources(this.chkAddMeasurefield, "chkAddMeasurefield");
            this.tableLayoutPanel1.SetColumnSpan(this.chkAddMeasurefield, 3);
            this.chkAddMeasurefield.Name = "chkAddMeasurefield";
            this.chkAddMeasurefield.UseVisualStyleBackColor = true;
            this.chkAddMeasurefield.CheckedChanged += new System.EventHandler(this.chkAddMeasurefield_CheckedChanged);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.btnRemove, 2, 8);
            this.tableLayoutPanel1.Controls.Add(this.chkDeferIntersectionPointCreation, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.chkAddMeasurefield, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.lblDescriptionField, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.cbNetworkDescriptionField, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.lblClusterTolerance, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.lblInputFeatureClasses, 0, 6);
            this.tableLayoutPanel1.Controls.Add(this.cbToleranceUnits, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.txtClusterTolerance, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.btnAdd, 2, 7);
            this.tableLayoutPanel1.Controls.Add(this.dgvFieldsToMap, 0, 7);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // IntersectionClassIntersectionPropertiesControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "IntersectionClassIntersectionPropertiesControl";
            ((System.ComponentModel.ISupportInitialize)(this.dgvFieldsToMap)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label lblInputFeatureClasses;
        private System.Windows.Forms.DataGridView dgvFieldsToMap;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.Label lblDescriptionField;
        private System.Windows.Forms.ComboBox cbNetworkDescriptionField;
        private System.Windows.Forms.Label lblClusterTolerance;
        private System.Windows.Forms.TextBox txtClusterTolerance;
        private System.Windows.Forms.ComboBox cbToleranceUnits;
        private System.Windows.Forms.CheckBox chkDeferIntersectionPointCreation;
        private System.Windows.Forms.CheckBox chkAddMeasurefield;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnFieldName;
        private System.Windows.Forms.DataGridViewComboBoxColumn columnMapTo;
        private System.Windows.Forms.DataGridViewComboBoxColumn DescriptionField;
        private System.Windows.Forms.DataGridViewTextBoxColumn NameSeparator;
        private System.Windows.Forms.DataGridViewTextBoxColumn EditorTracking;
    }
}

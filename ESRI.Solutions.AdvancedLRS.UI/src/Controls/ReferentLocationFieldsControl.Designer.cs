namespace ESRI.Solutions.AdvancedLRS.UI.Controls
{
    partial class ReferentLocationFieldsControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReferentLocationFieldsControl));
            this.chkSupportReferents = new System.Windows.Forms.CheckBox();
            this.lblUnits = new System.Windows.Forms.Label();
            this.cbUnits = new System.Windows.Forms.ComboBox();
            this.chkCreateReferentColumns = new System.Windows.Forms.CheckBox();
            this.dgvFields = new System.Windows.Forms.DataGridView();
            this.columnFieldName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnMapTo = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.DescriptionField = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.label1 = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.dgvFields)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // chkSupportReferents
            // 
            resources.ApplyResources(this.chkSupportReferents, "chkSupportReferents");
            this.chkSupportReferents.Name = "chkSupportReferents";
            this.chkSupportReferents.UseVisualStyleBackColor = true;
            this.chkSupportReferents.CheckedChanged += new System.EventHandler(this.chkSupportReferents_CheckedChanged);
            // 
            // lblUnits
            // 
            resources.ApplyResources(this.lblUnits, "lblUnits");
            this.lblUnits.Name = "lblUnits";
            // 
            // cbUnits
            // 
            resources.ApplyResources(this.cbUnits, "cbUnits");
            this.cbUnits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbUnits.FormattingEnabled = true;
            this.cbUnits.Name = "cbUnits";
            // 
            // chkCreateReferentColumns
            // 
            resources.ApplyResources(this.chkCreateReferentColumns, "chkCreateReferentColumns");
            this.chkCreateReferentColumns.Name = "chkCreateReferentColumns";
            this.chkCreateReferentColumns.UseVisualStyleBackColor = true;
            this.chkCreateReferentColumns.CheckedChanged += new System.EventHandler(this.chkCreateReferentColumns_CheckedChanged);
            // 
            // dgvFields
            // 
            this.dgvFields.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            this.dgvFields.AllowUserToAddRows = false;
            this.dgvFields.AllowUserToDeleteRows = false;
            this.dgvFields.AllowUserToResizeRows = false;
            this.dgvFields.BackgroundColor = System.Drawing.SystemColors.Control;
            this.dgvFields.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvFields.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnFieldName,
            this.columnMapTo,
            this.DescriptionField});
            resources.ApplyResources(this.dgvFields, "dgvFields");
            this.dgvFields.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dgvFields.MultiSelect = false;
            this.dgvFields.Name = "dgvFields";
            this.dgvFields.RowHeadersVisible = false;
            this.dgvFields.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgvFields.ShowEditingIcon = false;
            this.dgvFields.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dgvFields_DataError);
            this.dgvFields.EnabledChanged += new System.EventHandler(this.dgvFields_EnabledChanged);
            // 
            // columnFieldName
            // 
            resources.ApplyResources(this.columnFieldName, "columnFieldName");
            this.columnFieldName.Name = "columnFieldName";
            this.columnFieldName.ReadOnly = true;
            this.columnFieldName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // columnMapTo
            // 
            this.columnMapTo.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            resources.ApplyResources(this.columnMapTo, "columnMapTo");
            this.columnMapTo.Name = "columnMapTo";
            this.columnMapTo.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // DescriptionField
            // 
            this.DescriptionField.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.DescriptionField, "DescriptionField");
            this.DescriptionField.Name = "DescriptionField";
            this.DescriptionField.ReadOnly = true;
            this.DescriptionField.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.DescriptionField.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.chkSupportReferents, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.dgvFields, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.lblUnits, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.cbUnits, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.chkCreateReferentColumns, 0, 3);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // ReferentLocationFieldsControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "ReferentLocationFieldsControl";
            ((System.ComponentModel.ISupportInitialize)(this.dgvFields)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.CheckBox chkSupportReferents;
        private System.Windows.Forms.Label lblUnits;
        private System.Windows.Forms.ComboBox cbUnits;
        private System.Windows.Forms.CheckBox chkCreateReferentColumns;
        private System.Windows.Forms.DataGridView dgvFields;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnFieldName;
        private System.Windows.Forms.DataGridViewComboBoxColumn columnMapTo;
        private System.Windows.Forms.DataGridViewTextBoxColumn DescriptionField;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    }
}

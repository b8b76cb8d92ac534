namespace ESRI.Solutions.AdvancedLRS.UI
{
    partial class NetworkColumnsControl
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NetworkColumnsControl));
            this.chkIncludeRouteNameColumn = new System.Windows.Forms.CheckBox();
            this.chkAutomaticRouteName = new System.Windows.Forms.CheckBox();
            this.dgvRouteFields = new System.Windows.Forms.DataGridView();
            this.columnFieldName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnMapTo = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.DescriptionField = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvRouteLineFields = new System.Windows.Forms.DataGridView();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewComboBoxColumn1 = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.dataGridViewComboBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.chkIncludeLineColumns = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.dgvRouteFields)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvRouteLineFields)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // chkIncludeRouteNameColumn
            // 
            resources.ApplyResources(this.chkIncludeRouteNameColumn, "chkIncludeRouteNameColumn");
            this.chkIncludeRouteNameColumn.Name = "chkIncludeRouteNameColumn";
            this.chkIncludeRouteNameColumn.UseVisualStyleBackColor = true;
            this.chkIncludeRouteNameColumn.CheckedChanged += new System.EventHandler(this.chkIncludeRouteNameColumn_CheckedChanged);
            // 
            // chkAutomaticRouteName
            // 
            resources.ApplyResources(this.chkAutomaticRouteName, "chkAutomaticRouteName");
            this.chkAutomaticRouteName.Name = "chkAutomaticRouteName";
            this.chkAutomaticRouteName.UseVisualStyleBackColor = true;
            this.chkAutomaticRouteName.CheckedChanged += new System.EventHandler(this.chkAutomaticRouteName_CheckedChanged);
            // 
            // dgvRouteFields
            // 
            this.dgvRouteFields.AllowUserToAddRows = false;
            this.dgvRouteFields.AllowUserToDeleteRows = false;
            this.dgvRouteFields.AllowUserToResizeRows = false;
            this.dgvRouteFields.BackgroundColor = System.Drawing.SystemColors.ControlLightLight;
            this.dgvRouteFields.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvRouteFields.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnFieldName,
            this.columnMapTo,
            this.DescriptionField});
            resources.ApplyResources(this.dgvRouteFields, "dgvRouteFields");
            this.dgvRouteFields.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dgvRouteFields.MultiSelect = false;
            this.dgvRouteFields.Name = "dgvRouteFields";
            this.dgvRouteFields.RowHeadersVisible = false;
            this.dgvRouteFields.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgvRouteFields.ShowEditingIcon = false;
            this.dgvRouteFields.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dgvRouteFields_DataError);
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
            // dgvRouteLineFields
            // 
            this.dgvRouteLineFields.AllowUserToAddRows = false;
            this.dgvRouteLineFields.AllowUserToDeleteRows = false;
            this.dgvRouteLineFields.AllowUserToResizeRows = false;
            this.dgvRouteLineFields.BackgroundColor = System.Drawing.SystemColors.ControlLightLight;
            this.dgvRouteLineFields.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvRouteLineFields.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn1,
            this.dataGridViewComboBoxColumn1,
            this.dataGridViewComboBoxColumn2});
            resources.ApplyResources(this.dgvRouteLineFields, "dgvRouteLineFields");
            this.dgvRouteLineFields.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dgvRouteLineFields.MultiSelect = false;
            this.dgvRouteLineFields.Name = "dgvRouteLineFields";
            this.dgvRouteLineFields.RowHeadersVisible = false;
            this.dgvRouteLineFields.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgvRouteLineFields.ShowEditingIcon = false;
            // 
            // dataGridViewTextBoxColumn1
            // 
            resources.ApplyResources(this.dataGridViewTextBoxColumn1, "dataGridViewTextBoxColumn1");
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // dataGridViewComboBoxColumn1
            // 
            this.dataGridViewComboBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            resources.ApplyResources(this.dataGridViewComboBoxColumn1, "dataGridViewComboBoxColumn1");
            this.dataGridViewComboBoxColumn1.Name = "dataGridViewComboBoxColumn1";
            this.dataGridViewComboBoxColumn1.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // dataGridViewComboBoxColumn2
            // 
            this.dataGridViewComboBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.dataGridViewComboBoxColumn2, "dataGridViewComboBoxColumn2");
            this.dataGridViewComboBoxColumn2.Name = "dataGridViewComboBoxColumn2";
            this.dataGridViewComboBoxColumn2.ReadOnly = true;
            this.dataGridViewComboBoxColumn2.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewComboBoxColumn2.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // chkIncludeLineColumns
            // 
            resources.ApplyResources(this.chkIncludeLineColumns, "chkIncludeLineColumns");
            this.chkIncludeLineColumns.Name = "chkIncludeLineColumns";
            this.chkIncludeLineColumns.UseVisualStyleBackColor = true;
            this.chkIncludeLineColumns.CheckedChanged += new System.EventHandler(this.chkIncludeLineColumns_CheckedChanged);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.chkIncludeRouteNameColumn, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.chkAutomaticRouteName, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.chkIncludeLineColumns, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.dgvRouteFields, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.dgvRouteLineFields, 0, 4);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // NetworkColumnsControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "NetworkColumnsControl";
            ((System.ComponentModel.ISupportInitialize)(this.dgvRouteFields)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvRouteLineFields)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.CheckBox chkIncludeRouteNameColumn;
        private System.Windows.Forms.CheckBox chkAutomaticRouteName;
        private System.Windows.Forms.DataGridView dgvRouteFields;
        private System.Windows.Forms.DataGridView dgvRouteLineFields;
        private System.Windows.Forms.CheckBox chkIncludeLineColumns;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnFieldName;
        private System.Windows.Forms.DataGridViewComboBoxColumn columnMapTo;
        private System.Windows.Forms.DataGridViewTextBoxColumn DescriptionField;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewComboBoxColumn dataGridViewComboBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewComboBoxColumn2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    }
}

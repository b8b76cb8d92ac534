namespace ESRI.Solutions.AdvancedLRS.UI
{
    partial class EventDerivedNetworkFieldsControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EventDerivedNetworkFieldsControl));
            this.chkStoreFieldsFromDerivedNetwork = new System.Windows.Forms.CheckBox();
            this.chkCreateDerivedFields = new System.Windows.Forms.CheckBox();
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
            // chkStoreFieldsFromDerivedNetwork
            // 
            resources.ApplyResources(this.chkStoreFieldsFromDerivedNetwork, "chkStoreFieldsFromDerivedNetwork");
            this.chkStoreFieldsFromDerivedNetwork.Name = "chkStoreFieldsFromDerivedNetwork";
            this.chkStoreFieldsFromDerivedNetwork.UseVisualStyleBackColor = true;
            this.chkStoreFieldsFromDerivedNetwork.CheckedChanged += new System.EventHandler(this.chkStoreFieldsFromDerivedNetwork_CheckedChanged);
            // 
            // chkCreateDerivedFields
            // 
            resources.ApplyResources(this.chkCreateDerivedFields, "chkCreateDerivedFields");
            this.chkCreateDerivedFields.Name = "chkCreateDerivedFields";
            this.chkCreateDerivedFields.UseVisualStyleBackColor = true;
            this.chkCreateDerivedFields.CheckedChanged += new System.EventHandler(this.chkCreateDerivedFields_CheckedChanged);
            // 
            // dgvFields
            // 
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
            this.tableLayoutPanel1.Controls.Add(this.chkStoreFieldsFromDerivedNetwork, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.dgvFields, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.chkCreateDerivedFields, 0, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // EventDerivedNetworkFieldsControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "EventDerivedNetworkFieldsControl";
            ((System.ComponentModel.ISupportInitialize)(this.dgvFields)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.CheckBox chkStoreFieldsFromDerivedNetwork;
        private System.Windows.Forms.CheckBox chkCreateDerivedFields;
        private System.Windows.Forms.DataGridView dgvFields;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnFieldName;
        private System.Windows.Forms.DataGridViewComboBoxColumn columnMapTo;
        private System.Windows.Forms.DataGridViewTextBoxColumn DescriptionField;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    }
}

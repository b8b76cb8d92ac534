namespace ESRI.Solutions.AdvancedLRS.UI
{
	partial class FieldMappingForm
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

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FieldMappingForm));
			this.cboMappedTable = new System.Windows.Forms.ComboBox();
			this.lblTableOrLayer = new System.Windows.Forms.Label();
			this.dgvFieldsToMap = new System.Windows.Forms.DataGridView();
			this.columnFieldName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.columnMapTo = new System.Windows.Forms.DataGridViewComboBoxColumn();
			this.columnDescription = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.dgvFieldsToMap)).BeginInit();
			this.SuspendLayout();
			// 
			// cboMappedTable
			// 
			resources.ApplyResources(this.cboMappedTable, "cboMappedTable");
			this.cboMappedTable.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboMappedTable.FormattingEnabled = true;
			this.cboMappedTable.Name = "cboMappedTable";
			this.cboMappedTable.SelectedIndexChanged += new System.EventHandler(this.cboMappedTable_SelectedIndexChanged);
			// 
			// lblTableOrLayer
			// 
			resources.ApplyResources(this.lblTableOrLayer, "lblTableOrLayer");
			this.lblTableOrLayer.Name = "lblTableOrLayer";
			// 
			// dgvFieldsToMap
			// 
			this.dgvFieldsToMap.AllowUserToAddRows = false;
			this.dgvFieldsToMap.AllowUserToDeleteRows = false;
			resources.ApplyResources(this.dgvFieldsToMap, "dgvFieldsToMap");
			this.dgvFieldsToMap.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this.dgvFieldsToMap.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dgvFieldsToMap.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.columnFieldName,
			this.columnMapTo,
			this.columnDescription});
			this.dgvFieldsToMap.Name = "dgvFieldsToMap";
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
			// columnDescription
			// 
			resources.ApplyResources(this.columnDescription, "columnDescription");
			this.columnDescription.Name = "columnDescription";
			this.columnDescription.ReadOnly = true;
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// btnOk
			// 
			resources.ApplyResources(this.btnOk, "btnOk");
			this.btnOk.Name = "btnOk";
			this.btnOk.UseVisualStyleBackColor = true;
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// FieldMappingForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.dgvFieldsToMap);
			this.Controls.Add(this.cboMappedTable);
			this.Controls.Add(this.lblTableOrLayer);
			this.Name = "FieldMappingForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler(this.FieldMappingForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.dgvFieldsToMap)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.ComboBox cboMappedTable;
		private System.Windows.Forms.Label lblTableOrLayer;
		private System.Windows.Forms.DataGridView dgvFieldsToMap;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.DataGridViewTextBoxColumn columnFieldName;
		private System.Windows.Forms.DataGridViewComboBoxColumn columnMapTo;
		private System.Windows.Forms.DataGridViewTextBoxColumn columnDescription;
	}
}

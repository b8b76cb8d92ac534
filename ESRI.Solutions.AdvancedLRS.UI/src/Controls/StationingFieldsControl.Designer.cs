namespace ESRI.Solutions.AdvancedLRS.UI.Controls
{
  partial class StationingFieldsControl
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StationingFieldsControl));
      this.chkSupportStationing = new System.Windows.Forms.CheckBox();
      this.lblUnits = new System.Windows.Forms.Label();
      this.cbUnits = new System.Windows.Forms.ComboBox();
      this.lblDecreasingStationValues = new System.Windows.Forms.Label();
      this.txtDecreasingStationValues = new System.Windows.Forms.TextBox();
      this.chkCreateStationColumns = new System.Windows.Forms.CheckBox();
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
      // chkSupportStationing
      //
      resources.ApplyResources(this.chkSupportStationing, "chkSupportStationing");
      this.chkSupportStationing.Name = "chkSupportStationing";
      this.chkSupportStationing.UseVisualStyleBackColor = true;
      this.chkSupportStationing.CheckedChanged += new System.EventHandler(this.chkSupportStationing_CheckedChanged);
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
      // lblDecreasingStationValues
      //
      resources.ApplyResources(this.lblDecreasingStationValues, "lblDecreasingStationValues");
      this.lblDecreasingStationValues.Name = "lblDecreasingStationValues";
      //
      // txtDecreasingStationValues
      //
      resources.ApplyResources(this.txtDecreasingStationValues, "txtDecreasingStationValues");
      this.txtDecreasingStationValues.Name = "txtDecreasingStationValues";
      //
      // chkCreateStationColumns
      //
      resources.ApplyResources(this.chkCreateStationColumns, "chkCreateStationColumns");
      this.chkCreateStationColumns.Name = "chkCreateStationColumns";
      this.chkCreateStationColumns.UseVisualStyleBackColor = true;
      this.chkCreateStationColumns.CheckedChanged += new System.EventHandler(this.chkCreateStationColumns_CheckedChanged);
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
      this.tableLayoutPanel1.Controls.Add(this.chkSupportStationing, 0, 0);
      this.tableLayoutPanel1.Controls.Add(this.dgvFields, 0, 7);
      this.tableLayoutPanel1.Controls.Add(this.label1, 0, 6);
      this.tableLayoutPanel1.Controls.Add(this.lblUnits, 0, 1);
      this.tableLayoutPanel1.Controls.Add(this.cbUnits, 0, 2);
      this.tableLayoutPanel1.Controls.Add(this.chkCreateStationColumns, 0, 5);
      this.tableLayoutPanel1.Controls.Add(this.lblDecreasingStationValues, 0, 3);
      this.tableLayoutPanel1.Controls.Add(this.txtDecreasingStationValues, 0, 4);
      this.tableLayoutPanel1.Name = "tableLayoutPanel1";
      //
      // StationingFieldsControl
      //
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.tableLayoutPanel1);
      this.Name = "StationingFieldsControl";
      ((System.ComponentModel.ISupportInitialize)(this.dgvFields)).EndInit();
      this.tableLayoutPanel1.ResumeLayout(false);
      this.tableLayoutPanel1.PerformLayout();
      this.ResumeLayout(false);
    }

    #endregion

    private System.Windows.Forms.CheckBox chkSupportStationing;
    private System.Windows.Forms.Label lblUnits;
    private System.Windows.Forms.ComboBox cbUnits;
    private System.Windows.Forms.Label lblDecreasingStationValues;
    private System.Windows.Forms.TextBox txtDecreasingStationValues;
    private System.Windows.Forms.CheckBox chkCreateStationColumns;
    private System.Windows.Forms.DataGridView dgvFields;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnFieldName;
    private System.Windows.Forms.DataGridViewComboBoxColumn columnMapTo;
    private System.Windows.Forms.DataGridViewTextBoxColumn DescriptionField;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
  }
}
